/*
 * Runs a test page through the real ASP.NET pipeline in its own application domain and checks the
 * raw response text. Host.Get builds a worker request for Test.aspx with a query string, hands it
 * to HttpRuntime and waits for it to end. The page acts on the "do" value in OnLoad and renders
 * its state as one bracketed line. Host keeps the last Set-Cookie value and sends it back, so
 * calls on one Host share a session.
 */
using Core.BaseForm;
using ShareFunc;
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Threading;
using System.Web.SessionState;
using System.Web.UI;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// 測試用頁面：依 query string 的 do 執行 basePage 的動作，並輸出頁面狀態。
    /// </summary>
    public class TestPage : basePage, IRequiresSessionState
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // With no "do" key, GetValue yields null, no case runs and the page only renders its
            // state.
            switch (QueryString.GetValue("do", false))
            {
                case "set":
                    DefYear = 115; UserName = "Amy"; UserNo = 7; UnitNo = "U1";
                    SearchValue["k"] = "v";
                    break;
                case "back":
                    PageCloseAndBack("it's done");
                    break;
                case "refresh":
                    PageCloseAndRefresh("it's done", "btnQuery");
                    break;
                case "error":
                    ShowErrorMsg("新增", new Exception("outer", new Exception("inner 'x'")));
                    break;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Output layout is [FormStatus|query pairs|DefYear,UserName,UserNo,UnitNo|search
            // pairs]; after "set", an empty query ends with |115,Amy,7,U1|k=v].
            writer.Write("[{0}|{1}|{2},{3},{4},{5}|{6}]", FormStatus, string.Join("&", QueryString.Select(item => item.Key + "=" + item.Value)),
                DefYear, UserName, UserNo, UnitNo, string.Join("&", SearchValue.Select(item => item.Key + "=" + item.Value)));
        }
    }

    /// <summary>
    /// 在 ASP.NET AppDomain 中經由 HttpRuntime 執行請求，同一個 Host 的請求帶著同一個 session cookie。
    /// </summary>
    public class Host : MarshalByRefObject
    {
        private string _Cookie;

        private class Request : SimpleWorkerRequest
        {
            private readonly Host _Host;
            public readonly ManualResetEvent Ended = new ManualResetEvent(false);

            public Request(Host pHost, string pQuery, TextWriter pWriter)
                : base("Test.aspx", pQuery, pWriter)
            {
                _Host = pHost;
            }

            public override string GetKnownRequestHeader(int index)
            {
                // Answers the Cookie request header with the stored cookie, which is null until a
                // response has set one.
                return index == HeaderCookie ? _Host._Cookie : base.GetKnownRequestHeader(index);
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                // Sends known headers down the name-based path, so Set-Cookie is caught however
                // the runtime emits it.
                SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
            }

            public override void SendUnknownResponseHeader(string name, string value)
            {
                // Keeps only the name=value part before the first semicolon; every other header is
                // dropped.
                if (name == "Set-Cookie") _Host._Cookie = value.Split(';')[0];
            }

            public override void EndOfRequest()
            {
                base.EndOfRequest();
                // Get waits on this event, so it reads the writer only after the runtime has ended
                // the request.
                Ended.Set();
            }
        }

        public string Get(string pQuery)
        {
            var writer = new StringWriter();
            var request = new Request(this, pQuery, writer);
            HttpRuntime.ProcessRequest(request);
            request.Ended.WaitOne();
            return writer.ToString();
        }

        public static Host Create()
        {
            // Builds the host in a new ASP.NET application domain rooted at the test output
            // directory; the returned object is a remoting proxy, hence MarshalByRefObject.
            return (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", AppDomain.CurrentDomain.BaseDirectory);
        }
    }

    public class PageTests
    {
        [Fact]
        public void FormStatusComesFromQueryStringInAnyCase()
        {
            var host = Host.Create();
            Assert.StartsWith("[Edit|formStatus=edit&id=3|", host.Get("formStatus=edit&id=3"));
            // An empty formStatus falls back to New, while the pair still shows with an empty
            // value.
            Assert.StartsWith("[New|formStatus=|", host.Get("formStatus="));
            Assert.StartsWith("[New||", host.Get(""));
            // A bare "flag" key without "=" is expected to be left out of the rendered pairs.
            Assert.StartsWith("[Edit|formStatus=edit|", host.Get("flag&formStatus=edit"));
        }

        [Fact]
        public void PageStateCarriesToTheNextRequestOfTheSession()
        {
            var host = Host.Create();
            Assert.EndsWith("|0,,0,|]", host.Get(""));
            host.Get("do=set");
            Assert.EndsWith("|115,Amy,7,U1|k=v]", host.Get(""));
            // A new Host has no cookie, so it gets a fresh session and default state.
            Assert.EndsWith("|0,,0,|]", Host.Create().Get(""));
        }

        [Fact]
        public void DialogCloseAnswersWithScriptAndEndsTheResponse()
        {
            var host = Host.Create();
            Assert.Equal("<script type='text/javascript'>parent.closeDlg('it\\u0027s done');</script>", host.Get("do=back"));
            Assert.Equal("<script type='text/javascript'>parent.closeDlgAndRefresh('it\\u0027s done', 'btnQuery');</script>", host.Get("do=refresh"));
        }

        [Fact]
        public void ErrorAlertShowsInnerExceptionMessage()
        {
            var response = Host.Create().Get("do=error");
            // Only the inner exception's message is expected, after the operation prefix and an
            // encoded newline.
            Assert.StartsWith("<script type='text/javascript'>alert('資料新增發生錯誤！" + HttpUtility.JavaScriptStringEncode(Environment.NewLine) + "inner \\u0027x\\u0027');</script>", response);
        }
    }
}
