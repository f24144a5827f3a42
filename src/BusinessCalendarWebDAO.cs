/*
 * Reads business-calendar days through the shared DAO base, with each day's type loaded. List
 * queries can be narrowed to one month of one year. Other lookups return the years present, one
 * day by date, and the days marked as not working.
 */
using IS.DaldeNia.Core.Data;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.DAL.Common;
using System;
using System.Globalization;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.DAL.NSI
{
    /// <summary>
    /// Бизнес-календарь
    /// </summary>
    public class BusinessCalendarWebDAO : AbstractDAO<BusinessCalendar>, IBusinessCalendarWebDAO
    {
        public BusinessCalendarWebDAO(UnitOfWorkBase unitOfWork)
            : base(unitOfWork)
        {

        }

        /// <summary>
        /// Reads built on this view, including the month filter and GetAllNotWorkDays, get DayType
        /// eagerly loaded.
        /// </summary>
        protected override IQueryable<BusinessCalendar> DbSetView
        {
            get { return base.DbSetView.Include(x => x.DayType); }
        }



        protected override IQueryable<BusinessCalendar> GetAllQueryMain(BaseQueryParam param)
        {
            if (param is BusinessCalendarQueryParam)
            {
                var calendarParam = (BusinessCalendarQueryParam)param;
                // Month and Year must both be set; if either is missing, the query falls through
                // to the unfiltered view. Matching rows are loaded into a list and wrapped again,
                // so any later operators run in memory rather than in SQL.
                if (calendarParam.Month != null && calendarParam.Year != null)
                {
                    var cultureInfo = CultureInfo.CreateSpecificCulture("ru-RU");
                    return DbSetView.Where(x => x.Date.Value.Year == calendarParam.Year && x.Date.Value.Month == calendarParam.Month).AsEnumerable().ToList().AsQueryable();
                }

            }
            return DbSetView;
        }

        public List<int> GetYears()
        {
                // Only the Date column is read from the database; the year is taken in memory. The
                // years are not sorted and come back in the order they first appear.
                return DbSet.Select(x => x.Date).AsEnumerable().Select(p => p.Value.Year).Distinct().ToList();        
        }

        public BusinessCalendar GEtDay(DateTime date)
        {
            // The date is passed through StartOfDay before the equality test, so the incoming
            // value is normalized before it is matched against Date. If no row matches, the result
            // is null.
            date = date.StartOfDay();
            return DbSet.FirstOrDefault(x => x.Date == date);
        }

        public List<BusinessCalendar> GetAllNotWorkDays()
        {
            // The enum member is cast to long to match the DayTypeId column type.
            return DbSetView.Where(x => x.DayTypeId == (long)DayTypeEnum.NotWork).ToList();
        }
    }
}
