using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

using System.Data.Entity;

namespace IS.DaldeNia.DAL.NSI
{
    /// <summary>
    /// DAO для работы с таблицей MoverType (тип движителя)
    /// </summary>
    public class MoverTypeDAO : AbstractDAO<MoverType>
    {
        #region .ctor

        /// <summary>
        /// No members of its own: everything comes from AbstractDAO&lt;MoverType&gt; over the given
        /// unit of work.
        /// </summary>
        public MoverTypeDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        #endregion
    }
}
