<%@ Page Language="C#" Inherits="Core.BaseForm.basePage" %>
<%@ Import Namespace="Core.Repository" %>
<%@ Import Namespace="Dapper" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.Linq" %>
<script runat="server">
    public class Person
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class PersonRepository : GenericADORepository<Person>
    {
        public PersonRepository()
            : base(null, "Mono.Data.Sqlite")
        {
            Connection.Execute("CREATE TABLE IF NOT EXISTS Person (Id INTEGER PRIMARY KEY, Name TEXT)");
        }

        protected override string SelectSQL() { return "SELECT * FROM Person WHERE Id = @Id"; }
        protected override string SelectAnySQL(string pSELECT, string pWHERE, string pORDER) { return "SELECT * FROM Person ORDER BY Id"; }
        protected override string InsertSQL() { return "INSERT INTO Person (Id, Name) VALUES (@Id, @Name)"; }
        protected override string DeleteSQL(string pWHERE) { return "DELETE FROM Person WHERE Id = @Id"; }
        protected override string UpdateSQL(string pSET, string pWHERE) { return "UPDATE Person SET Name = @Name WHERE Id = @Id"; }
    }

    protected List<Person> People;

    protected void Page_Load(object sender, EventArgs e)
    {
        using (var repository = new PersonRepository())
        {
            if (FormStatus == PageFormStatus.New && QueryString.ContainsKey("id") && QueryString.ContainsKey("name"))
            {
                try
                {
                    repository.InsertData(new Person { Id = int.Parse(QueryString["id"]), Name = QueryString["name"] });
                }
                catch (Exception ex)
                {
                    ShowErrorMsg("新增", ex);
                }
            }
            People = repository.SelectAnyData().ToList();
        }
    }
</script>
<html>
<body>
<p>FormStatus: <%= FormStatus %></p>
<ul>
<% foreach (var person in People) { %>  <li><%= person.Id %> <%= Server.HtmlEncode(person.Name) %></li>
<% } %></ul>
</body>
</html>
