/*
 * Checks the engine model DAOs against the test database: listing by inspectorate with flags for
 * inactive and cross-inspectorate models, paging, web search and deactivation, adding models to a
 * mark without duplicates, and the mark-to-model links with one default among them. Tests build
 * fresh rows with unique names through the MarkData helpers and read them back through the DAOs.
 * The distinct-add test points the static Current.Inspectorate_Id at its own inspectorate for the
 * static calls, and puts the old value back before asserting.
 */
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;
using static IS.DaldeNia.DAL.NSI.Tests.MarkData;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class EngineModelDAOTests
    {
        /// <summary>
        /// Saves a model at 55 kW; a null name becomes a unique one, so repeated runs on one
        /// database do not collide.
        /// </summary>
        static EngineModel Engine(UnitOfWork uow, Inspectorate insp, string name = null, bool isActive = true)
        {
            return Save(uow, new EngineModel { Name = name ?? TestDatabase.Unique("Д-"), Inspectorate_Id = insp.Id, IsActive = isActive, EnginePowerKW = 55 });
        }

        [Fact]
        public void EngineModelsAreListedPagedAndDeactivated()
        {
            using (var uow = TestDatabase.Open())
            {
                var insp = Inspectorate(uow);
                // All three models of the test inspectorate share this prefix, so the web search
                // below can pick out exactly them.
                var prefix = TestDatabase.Unique("Д");
                var a = Engine(uow, insp, prefix + "А");
                var b = Engine(uow, insp, prefix + "Б");
                var off = Engine(uow, insp, prefix + "В", false);
                // This model belongs to the inspectorate from Inspectorate(uow, 0). The asserts
                // show it is absent from the test inspectorate's own lists, and present when
                // GetActive's third flag is true or when Get has a null inspectorate with its
                // second flag true.
                var central = Engine(uow, Inspectorate(uow, 0));
                var dao = new EngineModelDAO(uow);

                // Get and GetAll include the inactive model; GetActive with these flags does not.
                Assert.Equal(new[] { a.Id, b.Id, off.Id }, Ids(dao.Get(insp, false, false), x => x.Id));
                Assert.Equal(new[] { a.Id, b.Id, off.Id }, Ids(dao.GetAll(insp.RegionCode, insp.Code), x => x.Id));
                Assert.Equal(new[] { a.Id, b.Id }, Ids(dao.GetActive(insp, true, false), x => x.Id));
                Assert.Contains(central.Id, dao.GetActive(insp, false, true).Select(x => x.Id));
                Assert.Contains(central.Id, dao.Get(null, true, false).Select(x => x.Id));

                int count;
                // With ids rising in save order, Id DESC gives off, b, a. Skipping one row with a
                // page size of one leaves b, while count still reports all three rows of the
                // inspectorate.
                var page = dao.GetWithPaging(insp.Id, 1, 1, "Id DESC", out count);
                Assert.Equal(3, count);
                Assert.Equal(b.Id, page.Single().Id);
                // A null inspectorate id makes the count cover every engine model row.
                dao.GetWithPaging(null, 0, 1, "Id DESC", out count);
                Assert.Equal(uow.DbSet<EngineModel>().Count(), count);

                // Searching names that contain the prefix, sorted by name descending, gives b then
                // a; the inactive model is not returned with these flags.
                var web = new EngineModelWebDAO(uow).GetAll("Name DESC", "Name", SearchBy("Name", prefix), SearchType("Name", "cn"), insp, false, false);
                Assert.Equal(new[] { b.Id, a.Id }, web.Select(x => x.Id));

                // The deactivation is committed at once, so GetActive on the same unit of work no
                // longer returns a.
                dao.DeactivateAndCommit(a.Id);
                Assert.Equal(new[] { b.Id }, dao.GetActive(insp, false, false).Select(x => x.Id));
            }
        }

        [Fact]
        public void AddMarkEngineModelDistinctReusesAnActiveModelOfTheInspectorate()
        {
            var inspectorateId = Current.Inspectorate_Id;
            using (var uow = TestDatabase.Open())
            {
                var insp = Inspectorate(uow);
                var mark = Mark(uow, CarName(uow, Group(uow), insp), insp);
                var name = TestDatabase.Unique("Д-");
                var existing = Engine(uow, insp, name);
                Engine(uow, insp, name + "1", false);
                // The static calls below run with Current pointing at the test inspectorate.
                Current.Inspectorate_Id = insp.Id;
                EngineModelDAO.AddMarkEngineModelDistinct(mark.Id, name, null, null, null);
                // Repeating a name adds no second link, as the count of two below shows.
                EngineModelDAO.AddMarkEngineModelDistinct(mark.Id, name, null, null, null);
                // Only an inactive model carries this name, so a new model is made with the three
                // given values instead of reusing the 55 kW one.
                EngineModelDAO.AddMarkEngineModelDistinct(mark.Id, name + "1", 10, 13.6m, 2.5m);
                // A blank name adds no link.
                EngineModelDAO.AddMarkEngineModelDistinct(mark.Id, " ", 10, null, null);
                Current.Inspectorate_Id = inspectorateId;

                var links = new MarkEngineModelDAO(uow).Get(mark).OrderBy(x => x.Id).ToList();
                Assert.Equal(2, links.Count);
                Assert.Equal(existing.Id, links[0].EngineModel_Id);
                Assert.Equal(new[] { 10m, 13.6m, 2.5m }, new[] { links[1].EngineModel.EnginePowerKW.Value, links[1].EngineModel.EnginePowerLS.Value, links[1].EngineModel.EngineVolume.Value });
                // Links made this way are never marked as default.
                Assert.DoesNotContain(links, x => x.IsDefault);
            }
        }

        [Fact]
        public void MarkEngineModelLinksAreUniqueWithOneDefault()
        {
            // Ids are copied out so the second unit of work can check what was committed.
            long markId, defaultId, otherId;
            using (var uow = TestDatabase.Open())
            {
                var insp = Inspectorate(uow);
                var mark = Mark(uow, CarName(uow, Group(uow), insp), insp);
                var first = Engine(uow, insp);
                var off = Engine(uow, insp, null, false);
                var dao = new MarkEngineModelDAO(uow);
                var a = dao.Add(new MarkEngineModel { Mark_Id = mark.Id, EngineModel_Id = first.Id });
                var b = dao.Add(new MarkEngineModel { Mark_Id = mark.Id, EngineModel_Id = Engine(uow, insp).Id });
                var c = dao.Add(new MarkEngineModel { Mark_Id = mark.Id, EngineModel_Id = off.Id });
                uow.SaveChanges();
                // After the save, adding an existing mark and model pair returns null instead of a
                // new link.
                Assert.Null(dao.Add(new MarkEngineModel { Mark_Id = mark.Id, EngineModel_Id = first.Id }));
                Assert.True(dao.Exists(mark, first));

                // Get by mark leaves out c, whose model is inactive, while GetByEngineModel and
                // GetAll still count it.
                Assert.Equal(new[] { a.Id, b.Id }, Ids(dao.Get(mark), x => x.Id));
                Assert.Equal(new[] { c.Id }, dao.GetByEngineModel(off).Select(x => x.Id));
                Assert.Equal(3, dao.GetAll(insp.RegionCode, insp.Code).Count);
                var request = Save(uow, new AddMarkRequest { Mark_Id = mark.Id });
                Assert.Equal(new[] { a.Id, b.Id }, Ids(dao.Get(request), x => x.Id));

                // Setting b as default after a leaves only b marked, as the fresh unit of work
                // confirms.
                dao.SetDefault(a, mark);
                uow.SaveChanges();
                dao.SetDefault(b, mark);
                uow.SaveChanges();
                markId = mark.Id;
                defaultId = b.Id;
                otherId = a.Id;
            }
            using (var uow = TestDatabase.Open())
            {
                Assert.Equal(new[] { defaultId }, uow.DbSet<MarkEngineModel>().Where(x => x.Mark_Id == markId && x.IsDefault).Select(x => x.Id));
                // Filtering on IsDefault equal to false returns a alone; c stays out, as in Get by
                // mark.
                var web = new MarkEngineModelWebDAO(uow).Get(new Mark { Id = markId }, SearchBy("IsDefault", "false"), SearchType("IsDefault", "eq"), null, "Id DESC");
                Assert.Equal(otherId, web.Single().Id);
            }
        }
    }
}
