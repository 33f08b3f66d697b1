/*
 * Writes a replayable SQL script log and fills SqlCommand parameters from a model's public
 * properties. WriteSqlLog builds one block per model (or one with no model) through GetOutputSql,
 * then appends the text to a file through WriteFile. Each block holds a timestamp, the connection
 * string with any password removed, DECLARE/SET lines from GetSqlParasDeclare, the SQL itself and
 * a GO line. SetParameters uses the same "@" plus property-name convention, so the logged
 * variables line up with the command's parameters.
 */
using Dapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Text;
using System.Web;

namespace Core.Helper
{
    public static class SqlHelper
    {
        /// <summary>
        /// 將 SQL 執行的 SQL 字串，隨著 IDbConnection 的 Extensions 方法，
        /// 組合出可執行 SQL 的 Complete Script，寫入指定檔案
        /// </summary>
        /// <param name="pConn">資料庫連線</param>
        /// <param name="pSql">SQL 字串</param>
        /// <param name="pDataModels">Model 物件</param>
        /// <param name="pFilePath">log檔路徑(網站專案使用相對路徑)</param>
        public static void WriteSqlLog(this IDbConnection pConn, string pSql, dynamic pDataModels = null, string pFilePath = null)
        {
            // Null or empty SQL throws before any config lookup or file access.
            if (string.IsNullOrEmpty(pSql))
            {
                throw new ArgumentNullException(nameof(pSql));
            }
            // Only a null path falls back to the "SQLLogFile" app setting; an explicit empty path,
            // or a missing setting, skips logging entirely.
            if (pFilePath == null)
            {
                pFilePath = ConfigurationManager.AppSettings["SQLLogFile"];
            }
            if (!string.IsNullOrEmpty(pFilePath))
            {
                var executeSql = string.Empty;
                // A collection yields one block per item, all joined and written in a single
                // append; any other object, including null, yields exactly one block.
                if (pDataModels is IEnumerable)
                {
                    foreach (var item in pDataModels)
                    {
                        executeSql += GetOutputSql(pConn, pSql, item);
                    }
                }
                else
                {
                    executeSql += GetOutputSql(pConn, pSql, pDataModels);
                }

                WriteFile(pFilePath, executeSql);
            }
        }

        private static string GetOutputSql(IDbConnection pConn, string pSql, dynamic pDataModel = null)
        {
            var sb = new StringBuilder();

            sb.AppendLine(string.Format("-- 執行時間：{0} ", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff")));
            // 連線字串中的密碼不寫入 log
            var connectionString = new DbConnectionStringBuilder { ConnectionString = pConn.ConnectionString };
            // The single "|" is deliberate so both keys are removed even when the first exists; if
            // neither was present the original string is logged as given.
            var hasPassword = connectionString.Remove("Password") | connectionString.Remove("Pwd");
            sb.AppendLine(string.Format("-- 連線字串：{0} ", hasPassword ? connectionString.ConnectionString : pConn.ConnectionString));
            sb.AppendLine();

            // Without a model no DECLARE section is written, so the SQL must not reference
            // parameters for the block to replay.
            if (null != pDataModel)
            {
                sb.AppendLine(GetSqlParasDeclare(pDataModel));
            }

            sb.AppendLine();
            sb.AppendLine(pSql);
            // GO separates batches in SQL Server tools, so repeated DECLAREs of the same variable
            // in later blocks do not collide when the log is run.
            sb.AppendLine("GO");
            sb.AppendLine("-- ==============================================================================================================================");
            sb.AppendLine();
            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// 取得 SQL 或是 Store Procedure 使用到的參數宣告
        /// </summary>
        /// <param name="pDataModel">傳遞的 Model 物件</param>
        /// <returns></returns>
        private static string GetSqlParasDeclare(dynamic pDataModel)
        {
            // 如果是 null 就丟例外
            if (null == pDataModel)
            {
                throw new ArgumentNullException(nameof(pDataModel));
            }

            var sb = new StringBuilder();

            // 依類型決定輸出參數內容
            foreach (var prop in pDataModel.GetType().GetProperties())
            {
                var paraName = prop.Name;
                // Every public instance property becomes a variable, whether or not the SQL uses
                // it.
                var paraValue = prop.GetValue(pDataModel, null);

                var paraType = prop.PropertyType;

                var sqlDataType = "NVARCHAR(1000)";

                // Numbers are written unquoted through their ToString; a null int? gives "SET @Id
                // = NULL;" and 5 gives "SET @Id = 5;".
                if (paraType == typeof(int) || paraType == typeof(int?))
                {
                    // 數值輸出處理
                    if (paraValue == null)
                    {
                        paraValue = "NULL";
                    }

                    sqlDataType = "INT";
                }
                else if (paraType == typeof(decimal) || paraType == typeof(decimal?))
                {
                    // 數值輸出處理
                    if (paraValue == null)
                    {
                        paraValue = "NULL";
                    }

                    // Decimals are declared MONEY to match the SqlMoney null used in
                    // SetParameters.
                    sqlDataType = "MONEY";
                }
                else if (paraType == typeof(DateTime) || paraType == typeof(DateTime?))
                {
                    // 時間輸出處理
                    if (paraValue == null)
                    {
                        paraValue = "NULL";
                    }
                    else
                    {
                        var para_Transed = default(DateTime);

                        // The value goes through ToString and back through TryParse; if parsing
                        // fails, DateTime.MinValue is written. The declared type stays
                        // NVARCHAR(1000) and only the value is quoted.
                        DateTime.TryParse(paraValue.ToString(), out para_Transed);
                        paraValue = string.Format("'{0}'", para_Transed.ToString("yyyy/MM/dd HH:mm:ss.fff"));
                    }
                }
                else
                {
                    // 字串輸出處理
                    if (paraValue == null)
                    {
                        paraValue = "NULL";
                    }
                    else
                    {
                        sqlDataType = "NVARCHAR(1000)";
                        // Single quotes are doubled so the literal stays valid, e.g. O'Neil
                        // becomes N'O''Neil'; bool, enum and other types also land here as text.
                        paraValue = string.Format("N'{0}'", paraValue.ToString().Replace("'", "''"));
                    }
                }

                sb.AppendLine(string.Format("DECLARE @{0} AS {1};", paraName, sqlDataType));
                sb.AppendLine(string.Format("SET @{0} = {1};", paraName, paraValue));
            }

            return sb.ToString();
        }

        /// <summary>
        /// 寫入檔案
        /// </summary>
        /// <param name="pFilePath"></param>
        /// <param name="pContent"></param>
        private static void WriteFile(string pFilePath, string pContent)
        {
            var filePath = pFilePath;
            if (HttpContext.Current != null)
            {
                // Inside a web request the path is treated as site-relative and mapped to a
                // physical path; elsewhere it is used as given.
                filePath = HttpContext.Current.Server.MapPath(pFilePath);
            }

            if (!string.IsNullOrEmpty(filePath))
            {
                if (File.Exists(filePath))
                {
                    var fileInfo = new FileInfo(filePath);
                    // 1024 * 5000 = 5,120,000 bytes; a larger log is deleted, so the append below
                    // starts a fresh file rather than growing without bound.
                    if (fileInfo.Length > (1024 * 5000))
                    {
                        fileInfo.Delete();
                    }
                }

                File.AppendAllText(filePath, pContent);
            }
        }

        /// <summary>
        /// 依 Model 設定 SqlCommand 參數
        /// </summary>
        /// <param name="pCmd">SqlCommand</param>
        /// <param name="pDataModel">傳入Model</param>
        public static void SetParameters(SqlCommand pCmd,dynamic pDataModel)
        {
            if (pCmd != null && pDataModel != null)
            {
                // Clearing first lets the same command be reused with a different model without
                // duplicate-name errors.
                pCmd.Parameters.Clear();
                foreach (dynamic prop in pDataModel.GetType().GetProperties())
                {
                    string paraName = prop.Name;
                    dynamic paraValue = prop.GetValue(pDataModel, null);
                    Type paraType = prop.PropertyType;

                    // A null decimal? is sent as SqlMoney.Null so it keeps a money type; every
                    // other null is sent as DBNull.Value.
                    if (paraType == typeof(decimal?) && paraValue == null)
                    {
                        pCmd.Parameters.AddWithValue("@" + paraName, SqlMoney.Null);
                    }
                    else
                    {
                        pCmd.Parameters.AddWithValue("@" + paraName, (object)paraValue ?? DBNull.Value);
                    }
                }
            }
        }
    }
}
