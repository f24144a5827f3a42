/*
 * Exercises AccidentDAO against a test database opened per test. Each test builds an inspectorate
 * and accidents through two helpers, then reads them back through the register number, the
 * filtered register, the grid queries and the chart counts. Both helpers call SaveChanges before
 * returning, so ids are set before the DAO is queried. Checks with a null inspectorate use
 * Contains or at-least counts, because other rows in the database pass those filters too.
 */
using System;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.Core.Data;
using Xunit;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class AccidentDAOTests
    {
        /// <summary>
        /// Adds and saves the inspectorate at once, so its Id is ready for the accidents and
        /// filters that follow.
        /// </summary>
        private static Inspectorate AddInspectorate(DAL.Common.UnitOfWork uow)
        {
            var inspectorate = uow.DbSet<Inspectorate>().Add(new Inspectorate { Name = TestDatabase.Unique("Инспекция") });
            uow.SaveChanges();
            return inspectorate;
        }

        /// <summary>
        /// Adds the accident through AccidentDAO.Add, not the raw set. Each accident gets a new
        /// harm type named "Лёгкий", which the register test later checks comes back loaded. The
        /// accident type is optional and stays null unless passed.
        /// </summary>
        private static Accident AddAccident(DAL.Common.UnitOfWork uow, Inspectorate inspectorate, DateTime date, long number, AccidentType type = null)
        {
            var accident = new AccidentDAO(uow).Add(new Accident
            {
                Inspectorate = inspectorate,
                Date = date,
                Number = number,
                AccidentType = type,
                AccidentHarmHealthType = new AccidentHarmHealthType { Name = "Лёгкий" }
            });
            uow.SaveChanges();
            return accident;
        }

        [Fact]
        public void EmptyRegisterGivesNumberZeroThenTheLargestNumber()
        {
            using (var uow = TestDatabase.Open())
            {
                var dao = new AccidentDAO(uow);
                // GetMaxNumber returns 0 only when the table is empty, so every accident row is
                // deleted first. Afterwards the numbers 7 and 12 give a maximum of 12.
                uow.ExecuteCommand("DELETE FROM AccidentSet");
                Assert.Equal(0, dao.GetMaxNumber());
                var inspectorate = AddInspectorate(uow);
                AddAccident(uow, inspectorate, new DateTime(2025, 1, 1), 7);
                AddAccident(uow, inspectorate, new DateTime(2025, 1, 2), 12);
                Assert.Equal(12, dao.GetMaxNumber());
            }
        }

        [Fact]
        public void RegisterIsFilteredByInspectorateDatesAndType()
        {
            using (var uow = TestDatabase.Open())
            {
                var inspectorate = AddInspectorate(uow);
                var type = new AccidentType { Name = "Опрокидывание" };
                var morning = AddAccident(uow, inspectorate, new DateTime(2025, 5, 10, 8, 0, 0), 1, type);
                var evening = AddAccident(uow, inspectorate, new DateTime(2025, 5, 20, 23, 0, 0), 2);
                var dao = new AccidentDAO(uow);

                // The end date takes in the whole of that day.
                var found = dao.GetByParameters(inspectorate.Id, new DateTime(2025, 5, 10, 12, 0, 0), new DateTime(2025, 5, 20), null);
                // The start of 10 May at 12:00 still lets in the accident at 8:00 that day, so the
                // time of the start is dropped too. Both accidents come back, each with its harm
                // type loaded.
                Assert.Equal(new[] { morning.Id, evening.Id }, found.Select(x => x.Id).OrderBy(x => x));
                Assert.All(found, x => Assert.NotNull(x.AccidentHarmHealthType));

                // Only the morning accident has the type, so filtering by type.Id returns it
                // alone. A start of 21 May is past both accidents and returns nothing.
                Assert.Equal(new[] { morning.Id }, dao.GetByParameters(inspectorate.Id, null, null, type.Id).Select(x => x.Id));
                Assert.Empty(dao.GetByParameters(inspectorate.Id, new DateTime(2025, 5, 21), null, null));
                // A null inspectorate lets every inspectorate through.
                Assert.Contains(dao.GetByParameters(null, null, new DateTime(2025, 5, 10), null), x => x.Id == morning.Id);

                // A missing start falls back to the beginning of the register.
                var old = AddAccident(uow, inspectorate, DateHelper.TaltatorBeginDate.AddDays(-1), 3);
                // The accident one day before DateHelper.TaltatorBeginDate is left out when no
                // start is given. It comes back once its own date is passed as the start.
                Assert.DoesNotContain(dao.GetByParameters(inspectorate.Id, null, null, null), x => x.Id == old.Id);
                Assert.Contains(dao.GetByParameters(inspectorate.Id, old.Date, null, null), x => x.Id == old.Id);
            }
        }

        [Fact]
        public void GridAndInspectorateListGoThroughTheBaseQueries()
        {
            using (var uow = TestDatabase.Open())
            {
                var inspectorate = AddInspectorate(uow);
                var first = AddAccident(uow, inspectorate, new DateTime(2025, 6, 1), 1);
                var second = AddAccident(uow, inspectorate, new DateTime(2025, 6, 2), 2);
                var dao = new AccidentDAO(uow);
                // Only inspectorate_Id is set on the query parameter, so the two accidents of this
                // inspectorate are the whole result.
                var param = new AccidentQueryParam { inspectorate_Id = inspectorate.Id };

                Assert.Equal(2, dao.Count(param));
                Assert.Equal(new[] { first.Id, second.Id }, dao.Get(param).Select(x => x.Id).OrderBy(x => x));
                // Fetch with 1 and 10 returns a single row out of two, which fits skipping one row
                // and taking up to ten.
                Assert.Single(dao.Fetch(param, 1, 10));
                Assert.All(dao.Get(param), x => Assert.Equal(inspectorate.Name, x.Inspectorate.Name));
                Assert.Equal(2, dao.GetAllForInspectorate(inspectorate.Id).Count);
                // A null inspectorate returns the whole register, which holds at least these two
                // rows.
                Assert.True(dao.GetAllForInspectorate(null).Count >= 2);
            }
        }

        [Fact]
        public void ChartsCountAccidentsByInspectorateMonthAndYear()
        {
            using (var uow = TestDatabase.Open())
            {
                var inspectorate = AddInspectorate(uow);
                // Two accidents fall on 3 February 2029 and one on 15 July, and every count below
                // is traced from these three rows.
                AddAccident(uow, inspectorate, new DateTime(2029, 2, 3, 10, 0, 0), 1);
                AddAccident(uow, inspectorate, new DateTime(2029, 2, 3, 18, 0, 0), 2);
                AddAccident(uow, inspectorate, new DateTime(2029, 7, 15), 3);
                var dao = new AccidentDAO(uow);

                // The range 1 January to 1 March takes the two February accidents. With both dates
                // null, all three are counted, in one row named after the inspectorate.
                var byInspectorate = dao.GetAccidentsDataByInspectorate(inspectorate.Id, new DateTime(2029, 1, 1), new DateTime(2029, 3, 1));
                Assert.Equal(inspectorate.Name, byInspectorate.Single().Name);
                Assert.Equal(2, byInspectorate.Single().Count);
                Assert.Equal(3, dao.GetAccidentsDataByInspectorate(inspectorate.Id, null, null).Single().Count);

                // For one month the rows are grouped by day, so 3 February gives a single row
                // named "3" with a count of 2.
                var byMonth = dao.GetAccidentsDataByMonth(inspectorate.Id, 2, 2029);
                Assert.Equal("3", byMonth.Single().Name);
                Assert.Equal(2, byMonth.Single().Count);

                // For a year the rows are grouped by month and named by the month number as text,
                // so they are sorted by its integer value: February 2, July 1.
                var byYear = dao.GetAccidentsDataByYear(inspectorate.Id, 2029).OrderBy(x => int.Parse(x.Name)).ToList();
                Assert.Equal(new[] { "2", "7" }, byYear.Select(x => x.Name));
                Assert.Equal(new[] { 2, 1 }, byYear.Select(x => x.Count));
                // With a null inspectorate, the 2029 total is at least the three accidents added
                // here.
                Assert.True(dao.GetAccidentsDataByYear(null, 2029).Sum(x => x.Count) >= 3);
            }
        }
    }
}
