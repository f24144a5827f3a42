/*
 * Checks BusinessCalendarWebDAO on calendar rows in 2031 and 2032. It covers the days of a month
 * with their day type, the count when only a year is given, the list of years, the non-working
 * days and the lookup of one day by date.
 */
using System;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI;
using Xunit;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class BusinessCalendarWebDAOTests
    {
        [Fact]
        public void CalendarGivesTheDaysOfAMonthItsYearsAndItsNonWorkingDays()
        {
            using (var uow = TestDatabase.Open())
            {
                var dayTypes = uow.DbSet<DayType>();
                // Adds day types one at a time until there are at least two, because the days read
                // back by Get are checked to come with a DayType.
                while (dayTypes.Count() < 2)
                {
                    dayTypes.Add(new DayType { Name = "Тип" });
                    uow.SaveChanges();
                }
                var calendar = uow.DbSet<BusinessCalendar>();
                // Adds two March days, one April day and one day of 2032; two of them are
                // non-working.
                calendar.Add(new BusinessCalendar { Date = new DateTime(2031, 3, 8), DayTypeId = (long)DayTypeEnum.WorkStart });
                calendar.Add(new BusinessCalendar { Date = new DateTime(2031, 3, 9), DayTypeId = (long)DayTypeEnum.NotWork });
                calendar.Add(new BusinessCalendar { Date = new DateTime(2031, 4, 1), DayTypeId = (long)DayTypeEnum.NotWork });
                calendar.Add(new BusinessCalendar { Date = new DateTime(2032, 1, 1), DayTypeId = (long)DayTypeEnum.WorkStart });
                uow.SaveChanges();

                var dao = new BusinessCalendarWebDAO(uow);
                var march = dao.Get(new BusinessCalendarQueryParam { Month = 3, Year = 2031 });
                // Month 3 and year 2031 select the 8th and the 9th, not the April or 2032 rows.
                Assert.Equal(new[] { 8, 9 }, march.Select(x => x.Date.Value.Day).OrderBy(x => x));
                Assert.All(march, x => Assert.NotNull(x.DayType));
                // Without a month the filter lets the whole calendar through.
                Assert.Equal(dao.GetAll().Count, dao.Count(new BusinessCalendarQueryParam { Year = 2031 }));

                var years = dao.GetYears();
                Assert.Contains(2031, years);
                Assert.Contains(2032, years);
                // Each year appears once, although 2031 has three rows.
                Assert.Equal(years.Distinct().Count(), years.Count);

                // Only the non-working rows of 9 March and 1 April pass, since the years are cut
                // above 2030 to leave out other rows.
                Assert.Equal(new[] { new DateTime(2031, 3, 9), new DateTime(2031, 4, 1) },
                    dao.GetAllNotWorkDays().Where(x => x.Date.Value.Year > 2030).Select(x => x.Date.Value).OrderBy(x => x));
                // The time 15:30 is ignored, and the row of 9 March is found with the day type the
                // test checks as 2.
                Assert.Equal(2, dao.GEtDay(new DateTime(2031, 3, 9, 15, 30, 0)).DayTypeId);
            }
        }
    }
}
