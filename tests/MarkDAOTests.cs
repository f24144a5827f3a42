/*
 * Integration tests for the mark reference DAOs. Each test opens units of work on the shared test
 * database, builds its rows through the MarkData helpers and then checks what MarkDAO, MarkWebDAO
 * and the request status DAOs return. The lookup test runs the same queries twice: first with the
 * centralized-reference option off, then with it on through a newly built MarkDAO, and it switches
 * the option back at the end because that option row is shared by the whole database. The
 * deactivation test writes with one unit of work and reads back with another. It relies on
 * Current.Inspector, set before the write, to be the inspector recorded in the request history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;
using static IS.DaldeNia.DAL.NSI.Tests.MarkData;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class MarkDAOTests
    {
        [Fact]
        public void MarksAreLookedUpByIdNameAndInspectorate()
        {
            // Mark names come from TestDatabase.Unique, so lookups by name, such as GetDistinct
            // expecting a single match, see only the rows made here.
            using (var uow = TestDatabase.Open())
            {
                // A new database keeps a reference per office (option 12 is "0").
                var insp = Inspectorate(uow);
                var carName = CarName(uow, Group(uow), insp);
                var name = TestDatabase.Unique("Марка");
                // Three marks carry the same name: an active and a retired one in the test
                // inspectorate, and one in an inspectorate with code 0 that only the centralized
                // lookups below return.
                var active = Mark(uow, carName, insp, name);
                var retired = Mark(uow, carName, insp, name, false);
                var central = Mark(uow, carName, Inspectorate(uow, 0), name);
                var dao = new MarkDAO(uow);
                Assert.Equal(carName.Name, dao.GetById(active.Id).CarName.Name);
                Assert.Equal(name, dao.GetByMarkName(name, insp.Id).Name);
                Assert.Equal(name, dao.HasMarkByName(name).Name);
                Assert.Equal(insp.Id, dao.GetMarkByNameAndInspectorate(name, insp.Id).Inspectorate_Id);
                Assert.Equal(active.Id, dao.GetActiveMarkByNameAndInspectorate(name, insp.Id).Id);
                // The retired mark is found here while the active one of the same name and
                // inspectorate is found by the call before, so the two lookups split on IsActive.
                Assert.Equal(retired.Id, dao.GetDeactivatedMarkByNameAndInspectorate(name, insp.Id).Id);
                Assert.Equal(carName.Name, dao.GetNameByMark(active.Id));
                // All three marks carry this name, yet GetDistinct lists it once.
                Assert.Single(dao.GetDistinct(), x => x == name);
                // Inactive marks are returned by id too, and an id with no row gives an empty
                // list, not an error.
                Assert.Equal(2, dao.GetMarksByIds(new List<long?> { active.Id, retired.Id }).Count);
                Assert.Empty(dao.GetMarksByIds(new List<long?> { -1 }));
                // Both the active and the retired mark of the inspectorate come back, and the
                // code-0 mark does not; the ids are sorted because order is not under test.
                Assert.Equal(new[] { active.Id, retired.Id }, dao.GetAll(insp.RegionCode, insp.Code).Select(x => x.Id).OrderBy(x => x));

                // With the option centralized, the per-inspectorate name lookup answers with the
                // code-0 mark, and no deactivated mark is found for the test inspectorate.
                SetCentralized(uow, true);
                dao = new MarkDAO(uow);
                Assert.Equal(central.Id, dao.GetMarkByNameAndInspectorate(name, insp.Id).Id);
                Assert.Null(dao.GetDeactivatedMarkByNameAndInspectorate(name, insp.Id));
                // Restores the per-office setting that the other tests expect of the shared option
                // row.
                SetCentralized(uow, false);
            }
        }

        [Fact]
        public void MarkListsForGridsFilterByGroupModelAndInspectorate()
        {
            using (var uow = TestDatabase.Open())
            {
                var insp = Inspectorate(uow);
                var group = Group(uow);
                var carName = CarName(uow, group, insp);
                // The prefixes fix the sort order for paging: under "Mark DESC" the active mark
                // starting with Б comes before the retired one starting with А.
                var active = Mark(uow, carName, insp, "Б" + TestDatabase.Unique(""));
                var retired = Mark(uow, carName, insp, "А" + TestDatabase.Unique(""), false);
                // A third mark under another model name of the same group, so that the query with
                // no model name counts 3.
                Mark(uow, CarName(uow, group, insp), insp);
                // Two cars on the active mark give it CountCars 2, while the retired mark keeps 0.
                Car(uow, active, insp);
                Car(uow, active, insp);
                var dao = new MarkWebDAO(uow);

                // Only the active mark comes back with this flag set; the flag combination below
                // returns both marks of the model name.
                Assert.Equal(new[] { active.Id }, dao.Get(group, carName, insp, true, false, false, false).Select(x => x.Id));
                var all = dao.Get(group, carName, insp, false, false, false, true);
                Assert.Equal(2, all.Count);
                Assert.Equal(group.Name, all[0].MarkGroup);
                Assert.Equal(3, dao.Get(group, null, insp, false, true, false, false).Count);
                Assert.Equal(carName.Name, dao.Get(active.Id).CarName);
                Assert.Equal(2, dao.GetForConcat(active.Id).CountCars);
                Assert.Equal(0, dao.GetByIds(new List<long> { retired.Id }).Single().CountCars);

                int count;
                // The search argument is an SQL condition that begins with AND and narrows the
                // group's marks to the two named ones.
                var search = string.Format("AND (Mark = N'{0}' OR Mark = N'{1}')", active.Name, retired.Name);
                // Page 1 of size 1 under "Mark DESC" holds the second row, the А mark, so pages
                // count from 0, and count reports all 2 matches, not the page size.
                var page = dao.GetWithPaging(group, null, false, true, false, true, insp.Id, 1, 1, "Mark DESC", out count, search);
                Assert.Equal(2, count);
                Assert.Equal(retired.Id, page.Single().Id);
                // A condition matching nothing gives an empty page and sets count to 0.
                Assert.Empty(dao.GetWithPaging(group, null, false, true, false, false, insp.Id, 0, 10, "Mark", out count, "AND Mark = N'нет'"));
                Assert.Equal(0, count);
            }
        }

        [Fact]
        public void DeactivatingAMarkOfARequestWritesTheHistory()
        {
            Mark mark;
            AddMarkRequest request;
            using (var uow = TestDatabase.Open())
            {
                // Deactivation records status type 2, so that type must exist first.
                EnsureStatusTypes(uow);
                var insp = Inspectorate(uow);
                // The history row written on deactivation takes its inspector from this static
                // value, as checked at the end.
                Current.Inspector = Save(uow, new Inspector { Inspectorate_Id = insp.Id });
                mark = Mark(uow, CarName(uow, Group(uow), insp), insp);
                request = Save(uow, new AddMarkRequest { Mark_Id = mark.Id });
                // Linking the request to the mark and saving it makes it an active request of the
                // mark before deactivation.
                mark.AddMarkRequest_Id = request.Id;
                uow.SaveChanges();
                Assert.Single(new AddMarkRequestDAO(uow).GetAllActiveByMark(mark.Id));
            }
            // Deactivation runs in its own unit of work, and the checks use a third one, so they
            // see the committed state, not entities tracked by the first.
            using (var uow = TestDatabase.Open())
                new MarkDAO(uow).DeactivateAndCommit(mark.Id);
            using (var uow = TestDatabase.Open())
            {
                mark = uow.DbSet<Mark>().Find(mark.Id);
                Assert.False(mark.IsActive);
                // Deactivation clears the mark's request link, leaves no active request and writes
                // exactly one history row.
                Assert.Null(mark.AddMarkRequest_Id);
                Assert.Empty(new AddMarkRequestDAO(uow).GetAllActiveByMark(mark.Id));
                var status = new AddMarkRequestStatusDAO(uow).GetAllByRequestId(request.Id).Single();
                Assert.Equal(2, status.AddMarkRequestStatusType_Id);
                Assert.Equal(Current.Inspector.Id, status.Inspector_Id);
            }
        }

        [Fact]
        public void ConcatMarksMovesLinksAndCarsToTheKeptMark()
        {
            using (var uow = TestDatabase.Open())
            {
                var insp = Inspectorate(uow);
                var carName = CarName(uow, Group(uow), insp);
                var main = Mark(uow, carName, insp);
                var slave = Mark(uow, carName, insp);
                var car = Car(uow, slave, insp);
                var engine = Save(uow, new MarkEngineModel { Mark_Id = slave.Id, EngineModel = new EngineModel { Name = "Д-240" } });
                var factory = Save(uow, new MarkOriginFactory { Mark_Id = slave.Id, OriginFactory = new OriginFactory { Name = "МТЗ" } });

                // The list holds both marks, the kept one included; the kept mark stays active
                // while the other is deactivated and its car and engine and factory links move to
                // the kept mark.
                new MarkDAO(uow).ConcatMarks(new List<long> { main.Id, slave.Id }, main.Id);

                // A second unit of work reads the committed rows, not the entities still tracked
                // by uow.
                using (var check = TestDatabase.Open())
                {
                    Assert.Equal(main.Id, check.DbSet<Car>().Find(car.Id).Mark_Id);
                    Assert.Equal(main.Id, check.DbSet<MarkEngineModel>().Find(engine.Id).Mark_Id);
                    Assert.Equal(main.Id, check.DbSet<MarkOriginFactory>().Find(factory.Id).Mark_Id);
                    Assert.False(check.DbSet<Mark>().Find(slave.Id).IsActive);
                    Assert.True(check.DbSet<Mark>().Find(main.Id).IsActive);
                }
            }
        }

        [Fact]
        public void RequestHistoryIsReadOldestFirstAndLastIsTheNewest()
        {
            using (var uow = TestDatabase.Open())
            {
                EnsureStatusTypes(uow);
                var request = Save(uow, new AddMarkRequest());
                var dao = new AddMarkRequestStatusDAO(uow);
                // Statuses are added out of date order (-1, -3, -2 days) with the offset in Note,
                // so the result order must come from AddDate.
                foreach (var days in new[] { -1, -3, -2 })
                    dao.Add(new AddMarkRequestStatus { AddMarkRequest_Id = request.Id, AddMarkRequestStatusType_Id = 1, AddDate = DateTime.Today.AddDays(days), Note = days.ToString() });
                uow.SaveChanges();

                // Oldest first gives -3, -2, -1, and the last status is the newest (-1) whatever
                // the insert order.
                Assert.Equal(new[] { "-3", "-2", "-1" }, dao.GetAllByRequestIdWithStatus(request.Id).Select(x => x.Note));
                Assert.Equal("-1", dao.GetLastStatusOfAddMarkRequest(request.Id).Note);
                Assert.Equal(3, dao.GetAllByRequestId(request.Id).Count);
            }
        }
    }
}
