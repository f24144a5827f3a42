/*
 * Reads inspector tasks for paged lists and issues new task numbers. BuildString composes the SQL
 * over vwTaskTaltator from a date range, inspector ids and extra search text. GetAllWithPaging
 * counts the matches first and loads a page only when the count is positive. GetNextNumber derives
 * the next six-digit number from the view.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.DAL.Common;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace IS.DaldeNia.DAL.NSI
{
    public class TaskWebDAO : AbstractDAO<TaskTaltator>
    {
        public TaskWebDAO(UnitOfWorkBase unitOfWork)
            : base(unitOfWork)
        {

        }

        /// <summary>
        /// Built from DbSet directly rather than the base view, and loads each task's status and
        /// inspector.
        /// </summary>
        protected override IQueryable<TaskTaltator> DbSetView
        {
            get { return DbSet.Include(x => x.TaskTaltatorStatus).Include(x => x.Inspector); }
        }

        protected string BuildString(long inspector_Id, DateTime? startDate, DateTime? endDate, string search, List<long> delegatedInspectorsIds)
        {
            // A missing start falls back to DateHelper.TaltatorBeginDate and a missing end to now.
            // Both are widened to whole days so the BETWEEN test covers the full boundary days.
            startDate = DateHelper.StartOfDay(startDate ?? DateHelper.TaltatorBeginDate);
            endDate = DateHelper.EndOfDay(endDate ?? DateTime.Now);
            var query = "SELECT * FROM vwTaskTaltator where Date BETWEEN {0} AND {1}";
            var inspectorIds = delegatedInspectorsIds ?? new List<long>();
            // The inspector's own id is always added to any delegated ids, and a null list is
            // treated as empty. For example, inspector 7 with delegated 3 and 5 gives "3, 5, 7". A
            // task matches when either its inspector or its responsible inspector is in that set.
            inspectorIds.Add(inspector_Id);
            var ids = string.Join(", ", inspectorIds);
            query = query + " AND (Inspector_Id IN (" + ids + ") OR InspectorResponsible_Id IN (" + ids + ")) ";
            // The search text is appended as raw SQL after the id condition, so it must start with
            // its own connector, such as AND.
            if (!string.IsNullOrWhiteSpace(search))
                query += search;
            // The {0} and {1} placeholders are passed to BuildQueryString together with the two
            // dates.
            return _unitOfWork.BuildQueryString(query, startDate, endDate);
        }

        public List<TaskTaltatorView> GetAllWithPaging(long inspector_Id, DateTime? startDate, DateTime? endDate, int page, int limit, string sort, string search, List<long> delegatedInspectorsIds, out int count)
        {
            var query = BuildString(inspector_Id, startDate, endDate, search, delegatedInspectorsIds);
            // The built query is wrapped as a subquery to count matches. When the count is zero,
            // the page query is skipped and an empty list is returned.
            count = _unitOfWork.ExecuteQuery<int>("SELECT COUNT(*) FROM (" + query + ") t").First();
            if (count > 0)
                return _unitOfWork.ExecuteQuery<TaskTaltatorView>(GetPaging(query, page, limit, sort)).ToList();
            return new List<TaskTaltatorView>();
        }

        public string GetNextNumber()
        {
            // Only numbers that are exactly six characters long and numeric take part in the
            // maximum.
            var maxNumber = _unitOfWork.ExecuteQuery<string>("SELECT Max(Number) FROM vwTaskTaltator Where Number IS NOT NULL AND ISNUMERIC(Number) = 1 AND LEN(NUMBER) = 6").First();
            if (maxNumber == null)
                return "000001";
            // For example, a maximum of "000041" gives 41 + 1 = 42, padded to "000042". With no
            // numbered rows, numbering starts at "000001".
            return (Convert.ToInt32(maxNumber) + 1).ToString().PadLeft(6, '0');
        }
    }
}
