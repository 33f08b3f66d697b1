/*
 * Declares the entity-level data contract: select, insert, delete and update, each taking one
 * entity or a collection. Writes return an int, and implementations must be disposable.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Interface
{
    public interface IRepository<TEntity> : IDisposable where TEntity : class
    {
        #region Public Methods

        /// <summary>
        /// In the ADO implementation, the entity's properties supply the query parameters.
        /// </summary>
        IQueryable<TEntity> SelectData(TEntity pDataModel);

        int InsertData(TEntity pDataModel);

        int InsertData(IEnumerable<TEntity> pDataModels);

        int DeleteData(TEntity pDataModel);

        int DeleteData(IEnumerable<TEntity> pDataModels);

        int UpdateData(TEntity pDataModel);

        int UpdateData(IEnumerable<TEntity> pDataModels);

        #endregion
    }
}
