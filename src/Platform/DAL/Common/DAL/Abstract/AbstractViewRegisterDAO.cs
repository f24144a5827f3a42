using System;
using System.Collections.Generic;
using System.Linq;

namespace IS.DaldeNia.Platform.DAL.Common.DAL.Abstract
{
    /// <summary>
    /// Base DAO of a register read from the view viewName, bounded by the date column
    /// dateFilterName.
    /// </summary>
    public abstract class AbstractViewRegisterDAO<T> : AbstractDAO<T> where T : class
    {
        protected AbstractViewRegisterDAO(UnitOfWorkBase unitOfWork)
            : base(unitOfWork)
        {
        }

        protected abstract string viewName { get; }

        protected abstract string dateFilterName { get; }

        /// <summary>
        /// One page of the rows whose date lies between startDate and endDate, and their total.
        /// </summary>
        public virtual List<T> GetWithPaging(DateTime startDate, DateTime endDate, int start, int limit, string sort, out int count)
        {
            var sql = "SELECT * FROM " + viewName + " WHERE " + dateFilterName + " BETWEEN {0} AND {1}";
            count = _unitOfWork.ExecuteQuery<int>("SELECT COUNT(*) FROM (" + sql + ") t", startDate, endDate).First();
            return _unitOfWork.ExecuteQuery<T>(GetPaging(sql, start, limit, sort), startDate, endDate);
        }
    }
}
