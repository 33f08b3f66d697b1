/*
 * Looks up a named connection string in the application's configuration file and returns its text,
 * or null when no entry has that name.
 */
using System.Configuration;

namespace MyLibrary
{
    public static class ConfigExt
    {
        /// <summary>
        /// 取得組態檔(Web.config、App.config)中指定名稱的連線字串。
        /// </summary>
        /// <param name="pName">連線字串名稱。</param>
        /// <returns>回傳連線字串，找不到時為 null。</returns>
        public static string GetConnectionString(string pName)
        {
            var setting = ConfigurationManager.ConnectionStrings[pName];
            return setting != null ? setting.ConnectionString : null;
        }
    }
}
