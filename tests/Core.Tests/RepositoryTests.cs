/*
 * Exercises the generic repository against a SQLite file and the SQL log it writes. ItemRepository
 * supplies the SQL text for each operation, and the tests call the base CRUD methods, checking
 * affected-row counts and the rows read back. Other tests read sql.log for the script each call
 * appends, or check SqlHelper.SetParameters on a bare SqlCommand.
 */
using Core.Helper;
using Core.Repository;
using Dapper;
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// Row model whose property names match the table columns and the @-parameter names in the SQL
    /// below.
    /// </summary>
    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public decimal? Price { get; set; }
        public DateTime? Made { get; set; }
    }

    public class ItemRepository : GenericADORepository<Item>
    {
        /// <summary>
        /// The log test expects a null connection string to end up as Data Source=core-tests.db.
        /// </summary>
        public ItemRepository(string pConnectionString = null)
            : base(pConnectionString, "Mono.Data.Sqlite")
        {
            // Creates the table on first use, so a freshly deleted database file works; IF NOT
            // EXISTS lets a second repository open the same file.
            Connection.Execute("CREATE TABLE IF NOT EXISTS Item (Id INTEGER PRIMARY KEY, Name TEXT, Price NUMERIC, Made DATETIME)");
        }

        protected override string SelectSQL()
        {
            return "SELECT * FROM Item WHERE Id = @Id";
        }

        protected override string SelectAnySQL(string pSELECT, string pWHERE, string pORDER)
        {
            // A null or empty SELECT falls back to all columns; WHERE and ORDER are appended
            // verbatim, even when empty.
            return (string.IsNullOrEmpty(pSELECT) ? "SELECT * FROM Item" : pSELECT) + " " + pWHERE + " " + pORDER;
        }

        protected override string InsertSQL()
        {
            return "INSERT INTO Item (Id, Name, Price, Made) VALUES (@Id, @Name, @Price, @Made)";
        }

        protected override string DeleteSQL(string pWHERE)
        {
            // A null WHERE deletes the row with the model's Id.
            return "DELETE FROM Item " + (pWHERE ?? "WHERE Id = @Id");
        }

        protected override string UpdateSQL(string pSET, string pWHERE)
        {
            // With null SET and WHERE, only Name and Price of the row with the model's Id change;
            // Made is not written.
            return "UPDATE Item " + (pSET ?? "SET Name = @Name, Price = @Price") + " " + (pWHERE ?? "WHERE Id = @Id");
        }
    }

    /// <summary>
    /// 資料庫檔案與 SQL log 檔案共用，測試依序執行。
    /// </summary>
    public class RepositoryTests
    {
        private static ItemRepository NewRepository()
        {
            // All tests share these files, so both are deleted first to keep earlier rows and log
            // text out.
            File.Delete("core-tests.db");
            File.Delete("sql.log");
            return new ItemRepository();
        }

        [Fact]
        public void RepositoryRunsEveryCrudCall()
        {
            using (var repository = NewRepository())
            {
                Assert.Equal(1, repository.InsertData(new Item { Id = 1, Name = "a", Price = 1m }));
                // Inserting a sequence is expected to return the total rows affected: 3 for ids 2
                // to 4.
                Assert.Equal(3, repository.InsertData(new[] { 2, 3, 4 }.Select(id => new Item { Id = id, Name = "n" + id, Price = id })));
                Assert.Equal("n3", repository.SelectData(new Item { Id = 3 }).Single().Name);
                var found = repository.SelectAnyData("SELECT Id, Name FROM Item", "WHERE Price >= @Min", "ORDER BY Id DESC", new { Min = 2 }).ToList();
                Assert.Equal(new[] { 4, 3, 2 }, found.Select(item => item.Id));
                // The custom SELECT leaves out Price, so mapped items keep null.
                Assert.Null(found[0].Price);

                Assert.Equal(1, repository.UpdateData(new Item { Id = 1, Name = "b", Price = 9.5m }));
                // Price is null here, so ids 2 and 3 lose their prices until the next line sets
                // both to 7 by Name.
                Assert.Equal(2, repository.UpdateData(new[] { new Item { Id = 2, Name = "c" }, new Item { Id = 3, Name = "c" } }));
                Assert.Equal(2, repository.UpdateAnyData("SET Price = @Price", "WHERE Name = @Name", new { Price = 7, Name = "c" }));
                Assert.Equal(new[] { "1:b:9.5", "2:c:7", "3:c:7", "4:n4:4" },
                    repository.SelectAnyData(pORDER: "ORDER BY Id").Select(item => item.Id + ":" + item.Name + ":" + item.Price));

                Assert.Equal(1, repository.DeleteData(new Item { Id = 1 }));
                // Id 9 does not exist, so only one of the two deletes counts.
                Assert.Equal(1, repository.DeleteData(new[] { new Item { Id = 2 }, new Item { Id = 9 } }));
                // Id 2 is already gone, so only id 3 still has Name "c".
                Assert.Equal(1, repository.DeleteAnyData("WHERE Name = @Name", new { Name = "c" }));
                Assert.Equal(new[] { 4 }, repository.SelectAnyData().Select(item => item.Id));
            }
        }

        [Fact]
        public void RepositoryCallsAppendTheSqlScriptToTheLog()
        {
            using (var repository = NewRepository())
            {
                repository.InsertData(new Item { Id = 1, Name = "O'Neil", Price = 12.5m, Made = new DateTime(2026, 12, 10, 8, 30, 0) });
                repository.InsertData(new[] { new Item { Id = 2 }, new Item { Id = 3 } });
                // Logs from a plain SqlConnection without running a query; the expected log line
                // keeps only the lower-cased server and user id.
                new SqlConnection("Server=db;User ID=sa;Password=secret").WriteSqlLog("SELECT 1");
            }
            File.Delete("other.db");
            using (var repository = new ItemRepository("Data Source=other.db"))
            {
                repository.SelectData(new Item { Id = 1 });
            }
            var log = File.ReadAllText("sql.log");
            Assert.Contains("-- 連線字串：Data Source=core-tests.db", log);
            // Each parameter is expected declared with a SQL Server type: the quote is doubled,
            // the decimal maps to MONEY and the date becomes a formatted string.
            Assert.Contains(("DECLARE @Id AS INT;\r\nSET @Id = 1;\r\nDECLARE @Name AS NVARCHAR(1000);\r\nSET @Name = N'O''Neil';\r\n"
                + "DECLARE @Price AS MONEY;\r\nSET @Price = 12.5;\r\nDECLARE @Made AS NVARCHAR(1000);\r\nSET @Made = '2026/12/10 08:30:00.000';\r\n")
                .Replace("\r\n", Environment.NewLine), log);
            Assert.Contains("SET @Id = 3;" + Environment.NewLine + "DECLARE @Name AS NVARCHAR(1000);" + Environment.NewLine + "SET @Name = NULL;", log);
            Assert.Contains("-- 連線字串：server=db;user id=sa ", log);
            Assert.Contains("-- 連線字串：Data Source=other.db ", log);
            // Three INSERTs: one for the single item and one for each item of the two-item batch.
            Assert.Equal(3, log.Split(new[] { "INSERT INTO Item" }, StringSplitOptions.None).Length - 1);
            // Five GO separators: three inserts, the direct log call and the select on other.db.
            Assert.Equal(5, log.Split(new[] { Environment.NewLine + "GO" + Environment.NewLine }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void SqlLogRejectsEmptySqlAndStartsAnewOver5000KB()
        {
            using (var repository = NewRepository())
            {
                // An empty script is expected to throw ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => repository.Connection.WriteSqlLog(""));
                // One byte over 1024 × 5000 pushes the log past the limit, so the next call is
                // expected to start a new file.
                File.WriteAllText("sql.log", new string('x', 1024 * 5000 + 1));
                repository.SelectData(new Item { Id = 1 });
            }
            Assert.StartsWith("-- 執行時間：", File.ReadAllText("sql.log"));
        }

        [Fact]
        public void SetParametersReplacesCommandParametersByModel()
        {
            var command = new SqlCommand();
            command.Parameters.AddWithValue("@Old", 1);
            SqlHelper.SetParameters(command, new Item { Id = 5, Name = "a" });
            // The existing @Old is expected to be removed, then one parameter added per Item
            // property in declaration order.
            Assert.Equal(new[] { "@Id", "@Name", "@Price", "@Made" }, command.Parameters.Cast<SqlParameter>().Select(item => item.ParameterName));
            Assert.Equal(5, command.Parameters["@Id"].Value);
            // A null decimal is expected as SqlMoney.Null, while a null DateTime becomes
            // DBNull.Value.
            Assert.Equal(SqlMoney.Null, command.Parameters["@Price"].Value);
            Assert.Equal(DBNull.Value, command.Parameters["@Made"].Value);
        }
    }
}
