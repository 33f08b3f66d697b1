/*
 * Declares the same five abstract SQL-text builders as GenericADORepository but holds no
 * connection or entity type and runs nothing, so subclasses only produce SQL strings.
 */
namespace Core.Repository
{
    public abstract class GenericADORepository2
    {
        #region Protected Methods

        protected abstract string SelectSQL();

        protected abstract string SelectAnySQL(string pSELECT, string pWHERE, string pORDER);

        protected abstract string InsertSQL();

        protected abstract string DeleteSQL(string pWHERE);

        protected abstract string UpdateSQL(string pSET, string pWHERE);

        #endregion
    }
}
