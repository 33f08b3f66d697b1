using System.Data;
using System.Linq;

namespace Core.Interface
{
    /// <summary>
    /// Adds clause-level variants on top of IRepository; each one returns affected rows or mapped
    /// entities.
    /// </summary>
    public interface IAdoRepository<TEntity> : IRepository<TEntity> where TEntity : class
    {
        #region Properties

        /// <summary>
        /// 取得或設定與 SQL database 的連線狀態。
        /// </summary>
        IDbConnection Connection { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// 提供 SelectAnyData(string pSELECT,string pWHERE,string pORDER,object pParameters) 方法的替代方案。
        /// </summary>
        /// <param name="pSELECT">欲自訂 SELECT 條件必須包含 SELECT 關鍵字本身，預設為 null。</param>
        /// <param name="pWHERE">欲自訂 WHERE 條件必須包含 WHERE 關鍵字本身，預設為 null。</param>
        /// <param name="pORDER">欲自訂 ORDER BY 條件必須包含 ORDER BY 兩個關鍵字本身，預設為 null。</param>
        /// <param name="pParameters">資料參數值。</param>
        /// <returns>傳回使用者自訂之結果。</returns>
        IQueryable<TEntity> SelectAnyData(string pSELECT = "", string pWHERE = "", string pORDER = "", object pParameters = null);

        /// <summary>
        /// pWHERE must include the WHERE keyword itself; values come from pParameters.
        /// </summary>
        int DeleteAnyData(string pWHERE = "", object pParameters = null);

        /// <summary>
        /// pSET and pWHERE each carry their own keyword.
        /// </summary>
        int UpdateAnyData(string pSET = "", string pWHERE = "", object pParameters = null);

        #endregion
    }
}
