using System.Collections.Generic;
using System.Linq;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// Base DAO of a register: rows read by raw SQL from a view.
    /// </summary>
    public abstract class AbstractRegisterDAO<T> where T : class
    {
        protected readonly UnitOfWorkBase _unitOfWork;

        protected AbstractRegisterDAO(UnitOfWorkBase unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        protected abstract string registerName { get; }

        protected abstract string viewName { get; }

        protected abstract string orderBy { get; }

        public virtual List<T> GetAll()
        {
            return _unitOfWork.ExecuteQuery<T>("SELECT * FROM " + viewName + " ORDER BY " + orderBy);
        }

        public virtual T GetById(long id)
        {
            return _unitOfWork.ExecuteQuery<T>("SELECT * FROM " + viewName + " WHERE Id = {0}", id).SingleOrDefault();
        }

        /// <summary>
        /// Wraps a query for one page: rows start + 1 to start + limit in the given order (Id
        /// breaks ties), numbered in the column _pagenumber.
        /// </summary>
        protected string GetPagingWithIndex(string sql, int start, int limit, string sort)
        {
            return string.Format("select * from (select row_number() over(order by {3}, Id) as _pagenumber, t.* from ({0}) t) q where _pagenumber between {1} and {2} order by _pagenumber", sql, start + 1, start + limit, sort);
        }
    }
}
