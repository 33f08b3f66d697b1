using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Core.Helper;
using MyLibrary;
using Dapper;
using Core.Interface;

namespace Core.Repository
{
    /// <summary>
    /// 提供對資料庫存取資料操作的通用型方法(ADO.NET)。
    /// </summary>
    /// <typeparam name="TEntity">資料實體。</typeparam>
    public abstract class GenericADORepository<TEntity> : IAdoRepository<TEntity> where TEntity : class
    {
        #region Properties

        /// <summary>
        /// The setter does not dispose a previous connection. Only the connection held at Dispose
        /// time is closed.
        /// </summary>
        private IDbConnection _Connection;
        /// <summary>
        /// 取得或設定與 SQL database 的連線狀態。
        /// </summary>
        public IDbConnection Connection
        {
            get
            {
                return _Connection;
            }
            set
            {
                _Connection = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the GenericADORepository<typeparamref name="TEntity"/> class using the given connect string and provider name.
        /// </summary>
        /// <param name="pConnectionString">A string used to open a SQL Server database.</param>
        /// <param name="pProviderName">The invariant name of the provider factory to retrieve.</param>
        public GenericADORepository(string pConnectionString, string pProviderName)
        {
            // Only null falls back to the "SqlDbConnStr" setting. An empty string is kept and
            // fails later, when the connection opens.
            pConnectionString = pConnectionString ?? ConfigExt.GetConnectionString("SqlDbConnStr");

            // GetFactory throws ArgumentException when pProviderName is not a registered invariant
            // name.
            var dbFactory = DbProviderFactories.GetFactory(pProviderName);
            // The connection is left closed. Dapper opens a closed connection for each call and
            // closes it again afterwards.
            var dbConnection = dbFactory.CreateConnection();
            dbConnection.ConnectionString = pConnectionString;
            Connection = dbConnection;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// 提供 SelectData(TEntity pDataModel) 方法的替代方案。
        /// </summary>
        /// <param name="pDataModel">資料實體。</param>
        /// <returns>回傳影響記錄之資料實體。</returns>
        public IQueryable<TEntity> SelectData(TEntity pDataModel)
        {
            #region SQL

            // The subclass supplies the statement. Its parameter names must match property names
            // on TEntity, because Dapper binds them from pDataModel.
            var strSQL = SelectSQL();

            #endregion

            #region 寫入 log 檔

            // Logging runs before execution, so statements that go on to fail are still logged.
            SqlHelper.WriteSqlLog(Connection, strSQL, pDataModel);

            #endregion

            // Query buffers all rows by default. AsQueryable only wraps that list, so later
            // filtering runs in memory, not in SQL.
            var result = Connection.Query<TEntity>(strSQL, pDataModel).AsQueryable();
            return result;
        }

        /// <summary>
        /// 提供 SelectAnyData(string pSELECT,string pWHERE,string pORDER,object pParameters) 方法的替代方案。
        /// </summary>
        /// <param name="pSELECT">欲自訂 SELECT 條件必須包含 SELECT 關鍵字本身，預設為 null。</param>
        /// <param name="pWHERE">欲自訂 WHERE 條件必須包含 WHERE 關鍵字本身，預設為 null。</param>
        /// <param name="pORDER">欲自訂 ORDER BY 條件必須包含 ORDER BY 兩個關鍵字本身，預設為 null。</param>
        /// <param name="pParameters">資料參數值。</param>
        /// <returns>傳回使用者自訂之結果。</returns>
        public IQueryable<TEntity> SelectAnyData(string pSELECT = "", string pWHERE = "", string pORDER = "", object pParameters = null)
        {
            #region SQL

            var strSQL = SelectAnySQL(pSELECT, pWHERE, pORDER);

            #endregion

            #region 寫入 log 檔

            SqlHelper.WriteSqlLog(Connection, strSQL, pParameters);

            #endregion

            // The static call is equivalent to the Connection.Query extension. A null pParameters
            // sends no parameters.
            IEnumerable<TEntity> result = SqlMapper.Query<TEntity>(Connection, strSQL, pParameters);
            return result.AsQueryable();
        }

        /// <summary>
        /// 提供 InsertData(TEntity pDataModel) 方法的替代方案。
        /// </summary>
        /// <param name="pDataModel">資料實體。</param>
        /// <returns>回傳影響記錄筆數。</returns>
        public int InsertData(TEntity pDataModel)
        {
            #region SQL

            var strSQL = InsertSQL();

            #endregion

            #region 寫入 log 檔

            SqlHelper.WriteSqlLog(Connection, strSQL, pDataModel);

            #endregion

            var result = Connection.Execute(strSQL, pDataModel);
            return result;
        }

        /// <summary>
        /// 提供 InsertData(IEnumerable<TEntity> pDataModels) 方法的替代方案。
        /// </summary>
        /// <param name="pDataModels">資料實體。</param>
        /// <returns>回傳影響記錄筆數。</returns>
        public int InsertData(IEnumerable<TEntity> pDataModels)
        {
            #region SQL

            var strSQL = InsertSQL();

            #endregion

            #region 寫入 log 檔

            SqlHelper.WriteSqlLog(Connection, strSQL, pDataModels);

            #endregion

            // Given an IEnumerable, Dapper runs the statement once per element and sums the
            // counts, for example 3 models each updating 1 row gives 3. An empty collection runs
            // nothing and returns 0. No transaction is used, so rows done before a failure stay
            // done.
            var result = Connection.Execute(strSQL, pDataModels);
            return result;
        }

        /// <summary>
        /// 提供 DeleteData(TEntity pDataModel) 方法的替代方案。
        /// </summary>
        /// <param name="pDataModel">資料實體。</param>
        /// <returns>回傳影響記錄筆數。</returns>
        public int DeleteData(TEntity pDataModel)
        {
            #region SQL

            // Null asks the subclass for its default key-based delete. The key values are taken
            // from pDataModel.
            var strSQL = DeleteSQL(null);

            #endregion

            #region 寫入 log 檔

            SqlHelper.WriteSqlLog(Connection, strSQL, pDataModel);

            #endregion

            var result = Connection.Execute(strSQL, pDataModel);
            return result;
        }

        /// <summary>
        /// 刪除符合「物件鍵值」的集合記錄。
        /// </summary>
        /// <param name="pDataModels">資料實體集合。</param>
        /// <returns>回傳影響記錄筆數。</returns>
        public int DeleteData(IEnumerable<TEntity> pDataModels)
        {
            #region SQL

            var strSQL = DeleteSQL(null);

            #endregion

            #region 寫入 log 檔

            SqlHelper.WriteSqlLog(Connection, strSQL, pDataModels);

            #endregion

            var result = Connection.Execute(strSQL, pDataModels);
            return result;
        }

        /// <summary>
        /// 刪除符合 pWHERE 參數的記錄。
        /// </summary>
        /// <param name="pWHERE">欲自訂 WHERE 條件必須包含 WHERE 關鍵字本身，預設為 null。</param>
        /// <param name="pParameters">參數名稱和值的物件實例。</param>
        /// <returns>回傳影響記錄筆數。</returns>
        public int DeleteAnyData(string pWHERE = "", object pParameters = null)
        {
            #region SQL

            // pWHERE is handed on unchanged. How "" differs from null is up to the subclass.
            var strSQL = DeleteSQL(pWHERE);

            #endregion

            #region 寫入 log 檔

            SqlHelper.WriteSqlLog(Connection, strSQL, pParameters);

            #endregion

            int result = SqlMapper.Execute(Connection, strSQL, pParameters);
            return result;
        }

        /// <summary>
        /// 提供 UpdateData<TEntity>(TEntity pDataModel) 方法的替代方案。
        /// </summary>
        /// <param name="pDataModel">資料實體。</param>
        /// <returns>回傳影響記錄筆數。</returns>
        public int UpdateData(TEntity pDataModel)
        {
            #region SQL

            // Null for both clauses selects the subclass's default update. SET and key values are
            // bound from pDataModel.
            var strSQL = UpdateSQL(null, null);

            #endregion

            #region 寫入 log 檔

            SqlHelper.WriteSqlLog(Connection, strSQL, pDataModel);

            #endregion

            var result = Connection.Execute(strSQL, pDataModel);
            return result;
        }

        /// <summary>
        /// 提供 UpdateData(IEnumerable<TEntity> pDataModels) 方法的替代方案。
        /// </summary>
        /// <param name="pDataModels">資料實體集合。</param>
        /// <returns>回傳影響記錄筆數。</returns>
        public int UpdateData(IEnumerable<TEntity> pDataModels)
        {
            #region SQL

            var strSQL = UpdateSQL(null, null);

            #endregion

            #region 寫入 log 檔

            SqlHelper.WriteSqlLog(Connection, strSQL, pDataModels);

            #endregion

            var result = Connection.Execute(strSQL, pDataModels);
            return result;
        }

        /// <summary>
        /// 提供 UpdateAnyData(string pSET,string pWHERE,object pParameters) 方法的替代方案。
        /// </summary>
        /// <param name="pSET">欲自訂 SET 條件必須包含 SET 關鍵字本身，預設為 null。</param>
        /// <param name="pWHERE">欲自訂 WHERE 條件必須包含 WHERE 關鍵字本身，預設為 null。</param>
        /// <param name="pParameters">參數名稱和值的物件實例。</param>
        /// <returns>回傳影響記錄筆數。</returns>
        public int UpdateAnyData(string pSET = "", string pWHERE = "", object pParameters = null)
        {
            #region SQL

            var strSQL = UpdateSQL(pSET, pWHERE);

            #endregion

            #region 寫入 log 檔

            SqlHelper.WriteSqlLog(Connection, strSQL, pParameters);

            #endregion

            // The statement text is built from caller strings. Only values passed through
            // pParameters are sent as parameters.
            int result = SqlMapper.Execute(Connection, strSQL, pParameters);
            return result;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// 取得欲自訂 SQL 指令。
        /// </summary>
        /// <returns>回傳欲自訂 SQL 指令。</returns>
        protected abstract string SelectSQL();

        /// <summary>
        /// 取得欲自訂 SQL 指令。
        /// </summary>
        /// <param name="pSELECT">欲自訂 SELECT 條件必須包含 SELECT 關鍵字本身，預設為 null。</param>
        /// <param name="pWHERE">欲自訂 WHERE 條件必須包含 WHERE 關鍵字本身，預設為 null。</param>
        /// <param name="pORDER">欲自訂 ORDER BY 條件必須包含 ORDER BY 兩個關鍵字本身，預設為 null。</param>
        /// <returns>回傳欲自訂 SQL 指令。</returns>
        protected abstract string SelectAnySQL(string pSELECT, string pWHERE, string pORDER);

        /// <summary>
        /// 取得欲執行的新增 SQL 指令。
        /// </summary>
        /// <returns>回傳欲執行的新增 SQL 指令。</returns>
        protected abstract string InsertSQL();

        /// <summary>
        /// 取得欲執行的刪除 SQL 指令。
        /// </summary>
        /// <param name="pWHERE">欲自訂 WHERE 條件必須包含 WHERE 關鍵字本身，預設為 null。</param>
        /// <returns>回傳欲執行的刪除 SQL 指令。</returns>
        protected abstract string DeleteSQL(string pWHERE);

        /// <summary>
        /// 取得欲執行的更新 SQL 指令。
        /// </summary>
        /// <param name="pSET">欲自訂 SET 條件必須包含 SET 關鍵字本身，預設為 null。</param>
        /// <param name="pWHERE">欲自訂 WHERE 條件必須包含 WHERE 關鍵字本身，預設為 null。</param>
        /// <returns>回傳欲執行的更新 SQL 指令。</returns>
        protected abstract string UpdateSQL(string pSET, string pWHERE);

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closes the connection to the database.
        /// </summary>
        public void Dispose()
        {
            // Close is allowed on an already closed connection, but Connection must not be null
            // here.
            Connection.Close();
            Connection.Dispose();
        }

        #endregion
    }
}
