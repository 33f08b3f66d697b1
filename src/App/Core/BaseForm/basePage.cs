/*
 * A base ASP.NET Web Forms page that other pages inherit. Its constructor attaches handlers for
 * Init, Load, PreRender and PreRenderComplete, and each handler writes a trace log entry. During
 * Init it makes sure a search dictionary exists in Session, copies the request's query string into
 * a dictionary, and sets the form status from the "formStatus" parameter. Properties wrap
 * ViewState and Session entries for per-user values. Helper methods either write script that
 * closes a parent dialog and ends the response, or show an error alert.
 */
using MyLibrary;
using NLog;
using ShareFunc;
using System;
using System.Collections.Generic;

namespace Core.BaseForm
{
    public class basePage : System.Web.UI.Page
    {
        /// <summary>
        /// Every lifecycle handler below uses this logger to trace its sender and event arguments.
        /// </summary>
        protected Logger gLogger = LogManager.GetCurrentClassLogger();

        #region 旗標

        /// <summary>
        /// Page_Init parses the "formStatus" query value by member name, so renaming a member
        /// changes which URLs map to it.
        /// </summary>
        public enum PageFormStatus
        {
            Normal = 0, New = 1, Edit = 2, Delete = 3, View = 4, DetailNew = 5, DetailEdit = 6
        }

        #endregion

        #region 宣告

        private PageFormStatus _FormStatus;
        private Dictionary<string, string> _QueryString;
        private Model.PageBar _PageBar;

        #endregion

        #region 建構・解構

        /// <summary>
        /// The base constructor body runs before a derived constructor body, so handlers a derived
        /// page attaches in its own constructor fire after these.
        /// </summary>
        public basePage()
            : base()
        {
            // Page 可以攔截的生命週期事件

            // Init, Load, PreRender, PreRenderComplete

            this.Init += new System.EventHandler(this.Page_Init);

            this.Load += new EventHandler(Page_Load);

            this.PreRender += new System.EventHandler(this.Page_PreRender);
            this.PreRenderComplete += new EventHandler(this.Page_PreRenderComplete);
        }

        #endregion

        #region 設定/取得

        public PageFormStatus FormStatus
        {
            get { return _FormStatus; }
            set { _FormStatus = value; }
        }

        public Dictionary<string, string> QueryString
        {
            get { return this._QueryString; }
            set { this._QueryString = value; }
        }

        /// <summary>
        /// Stored in ViewState, so it survives postbacks of this page only. The Session-backed
        /// values below are shared across the whole session.
        /// </summary>
        protected string Mod { get { return ViewState["Mod"] != null ? ViewState["Mod"] as string : null; } set { ViewState["Mod"] = value; } }

        protected short DefYear
        {
            get
            {
                // If the session entry is missing, this falls back to 0, the default passed to
                // DBConvert.
                return DBConvert.ToShort(this.Session["default_Year"], 0);
            }
            set
            {
                this.Session["default_Year"] = value;
            }
        }

        protected string UserName
        {
            get
            {
                // The 'as string' cast yields null whenever the stored object is not a string.
                return this.Session["default_UserName"] != null ? this.Session["default_UserName"] as string : null;
            }
            set
            {
                this.Session["default_UserName"] = value;
            }
        }

        protected short UserNo
        {
            get 
            {
                return DBConvert.ToShort(this.Session["default_UserSysNo"], 0);
            }
            set
            {
                this.Session["default_UserSysNo"] = value;
            }
        }

        protected string UnitNo
        {
            get
            {
                return this.Session["default_UnitNo"] != null ? this.Session["default_UnitNo"] as string : null;
            }
            set
            {
                this.Session["default_UnitNo"] = value;
            }
        }

        #endregion

        #region 外部

        protected Dictionary<string, string> SearchValue
        {
            get
            {
                // Page_Init stores an empty dictionary when this entry is missing, so after Init
                // it is only null if a page sets it to null.
                return this.Session["SearchValue"] != null ? (Dictionary<string, string>)this.Session["SearchValue"] : null;
            }
            set
            {
                this.Session["SearchValue"] = value;
            }
        }

        /// <summary>
        /// A plain field, not kept in ViewState or Session, so it does not survive into the next
        /// request.
        /// </summary>
        protected Model.PageBar PageBar
        {
            get { return _PageBar; }
            set { _PageBar = value; }
        }

        #endregion

        #region 副程式

        #region Dialog動作

        /// <summary>
        /// JavaScriptStringEncode escapes quotes, so msg cannot end the single-quoted literal
        /// early. Response.End stops the rest of the page lifecycle.
        /// </summary>
        protected void PageCloseAndBack(string msg)
        {
            string js = "<script type='text/javascript'>parent.closeDlg('" + System.Web.HttpUtility.JavaScriptStringEncode(msg) + "');</script>";
            Response.Write(js);
            Response.End();
        }

        /// <summary>
        /// Same as PageCloseAndBack, but calls closeDlgAndRefresh with both encoded values.
        /// </summary>
        protected void PageCloseAndRefresh(string msg, string triggerId)
        {
            string js = "<script type='text/javascript'>parent.closeDlgAndRefresh('{0}', '{1}');</script>";
            Response.Write(string.Format(js, System.Web.HttpUtility.JavaScriptStringEncode(msg), System.Web.HttpUtility.JavaScriptStringEncode(triggerId)));
            Response.End();
        }

        #endregion

        #region 錯誤訊息

        /// <summary>
        /// Only one level is unwrapped. If ex has an inner exception, that message replaces the
        /// outer one, and deeper inner exceptions are ignored. For example, type "新增" yields the
        /// prefix "資料新增發生錯誤！".
        /// </summary>
        protected void ShowErrorMsg(string type, Exception ex)
        {
            string exceptionHandler = "資料" + type + "發生錯誤！" + Environment.NewLine;
            if (ex.InnerException != null)
            {
                ex = ex.InnerException;
                exceptionHandler += DBConvert.ToErrorMsg(ex.Message);
            }
            else
            {
                exceptionHandler += DBConvert.ToErrorMsg(ex.Message);
            }
            MyLibrary.JavaScriptExt.Alert(exceptionHandler);
        }

        #endregion

        #endregion

        #region 事件

        private void Page_Init(object sender, System.EventArgs e)
        {
            gLogger.Trace("sender：{0}！" + Environment.NewLine + "e:{1}！", sender.ToString(), e.ToString());

            // 宣告
            if (this.Session["SearchValue"] == null) this.Session["SearchValue"] = new Dictionary<string, string>();

            // 取出query string, 放在列表中
            Uri uri = new Uri(Server.HtmlDecode(Request.Url.ToString()));
            System.Collections.Specialized.NameValueCollection queryStringList = System.Web.HttpUtility.ParseQueryString(uri.Query, System.Text.Encoding.UTF8);
            Dictionary<string, string> queryString = new Dictionary<string, string>(queryStringList.Count);
            foreach (var key in queryStringList.AllKeys)
            {
                // ParseQueryString files a parameter without "=" under a null key, which is
                // skipped here because Dictionary rejects null keys. For a repeated key, Get
                // returns the values joined with commas.
                if (key != null) queryString.Add(key, queryStringList.Get(key));
            }
            this.QueryString = queryString;

            // 現在頁面的狀態
            string pageStatus = this.QueryString.GetValue("formStatus", true);
            // A missing or empty formStatus means New. For example, "?formStatus=Edit" gives Edit.
            pageStatus = string.IsNullOrEmpty(pageStatus) ? PageFormStatus.New.ToString() : pageStatus;
            this.FormStatus = pageStatus.GetEnum<PageFormStatus>(true);
        }

        private void Page_Load(object sender, EventArgs e)
        {
            gLogger.Trace("sender：{0}！" + Environment.NewLine + "e:{1}！", sender.ToString(), e.ToString());

            // Applies to every derived page, so the browser keeps its scroll position after each
            // postback.
            this.MaintainScrollPositionOnPostBack = true;
        }

        private void Page_PreRender(object sender, System.EventArgs e)
        {
            gLogger.Trace("sender：{0}！" + Environment.NewLine + "e:{1}！", sender.ToString(), e.ToString());
        }

        private void Page_PreRenderComplete(object sender, System.EventArgs e)
        {
            gLogger.Trace("sender：{0}！" + Environment.NewLine + "e:{1}！", sender.ToString(), e.ToString());
        }

        #endregion
    }
}
