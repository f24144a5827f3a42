using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Platform.DAL.Common.DAL.Abstract
{
    /// <summary>
    /// Base DAO over the rows of a view: Get runs the query that GetMainQueryString builds.
    /// </summary>
    public abstract class AbstractViewDAO<T> : AbstractDAO<T> where T : class
    {
        protected AbstractViewDAO(UnitOfWorkBase unitOfWork)
            : base(unitOfWork)
        {
        }

        protected abstract string GetMainQueryString(BaseQueryParam param);

        public override List<T> Get(BaseQueryParam param)
        {
            return _unitOfWork.ExecuteQuery<T>(GetMainQueryString(param));
        }
    }
}
