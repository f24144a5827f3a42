namespace IS.DaldeNia.DAL.NSI
{
    using System.Collections.Generic;
    using System.Linq;

    using IS.DaldeNia.Core.Data.Domain.NSI.CarReferences;
    using IS.DaldeNia.DAL.Common;

    /// <summary>
    /// Adds paged raw-SQL reads over the request view named by viewName.
    /// </summary>
    public class AddMarkRequestViewWebDAO : AddMarkRequestViewDAO
    {
        public AddMarkRequestViewWebDAO(UnitOfWork context)
            : base(context)
        {
        }

        /// <summary>
        /// Получить все записи
        /// </summary>
        /// <param name="start"> с какой записи</param>
        /// <param name="limit"> по какую запись</param>
        /// <param name="sort"> сортировать по полю</param>
        /// <param name="search"> строка поиска </param>
        /// <param name="inspectorateId"> идентификатор инспекции </param>
        /// <param name="count"> Кол-во полученных записей</param>
        public List<AddMarkRequestView> GetWithPaging(
            int start, 
            int limit, 
            string sort, 
            string search, 
            long? inspectorateId, 
            out int count)
        {
            // "WHERE 0 = 0" is always true, so search can be appended the same way with or without
            // an inspectorate. search is appended as-is, so it must begin with its own AND/OR.
            var sql = inspectorateId.HasValue
                          ? "SELECT * FROM " + this.viewName + " WHERE RequestInspectorate = " + inspectorateId
                          : "SELECT * FROM " + this.viewName + " WHERE 0 = 0";
            if (!string.IsNullOrWhiteSpace(search))
            {
                sql += search;
            }

            // With no sort given, the newest status date comes first.
            if (string.IsNullOrWhiteSpace(sort))
            {
                sort = "StatusLastDate DESC";
            }

            //Получение кол-ва записей
            count = _unitOfWork.ExecuteQuery<int>("SELECT COUNT(*) FROM (" + sql + ") t").First();

            // count covers the whole filtered set before paging. Only the page from start with
            // limit rows is returned.
            return _unitOfWork.ExecuteQuery<AddMarkRequestView>(this.GetPagingWithIndex(sql, start, limit, sort)).ToList();
        }

        public override AddMarkRequestView GetById(long id)
        {
            // Reads vwAddMarkRequestActual rather than viewName. Single throws when no row, or
            // more than one row, has this id.
            return this._unitOfWork.ExecuteQuery<AddMarkRequestView>(
                "SELECT * FROM vwAddMarkRequestActual WHERE Id = {0} ", 
                id).Single();
        }
    }
}
