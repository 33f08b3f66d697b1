/*
 * Writes a script block into the current HTTP response that shows a browser alert, encoding the
 * message so quotes cannot end the JavaScript literal.
 */
using System.Web;

namespace MyLibrary
{
    public static class JavaScriptExt
    {
        /// <summary>
        /// 於目前頁面的回應中以瀏覽器 alert 顯示訊息。
        /// </summary>
        /// <param name="pMsg">訊息內容。</param>
        public static void Alert(string pMsg)
        {
            string js = "<script type='text/javascript'>alert('" + HttpUtility.JavaScriptStringEncode(pMsg) + "');</script>";
            HttpContext.Current.Response.Write(js);
        }
    }
}
