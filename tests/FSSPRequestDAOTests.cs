/*
 * Checks the FSSP request DAOs: the request register with paging, views, identity, file names and
 * deletes; request items with their replies, filters and grouping; the matching of debtors to
 * persons with their cars, licences and decision notes; and reply cars read with their owners.
 * Seed builds a new inspectorate with two debtors and one live car, then sets the static Current
 * inspector, inspectorate and IsMain, and later reads are checked against these values. Requests
 * are saved as object graphs. Separate units of work are opened where a test must read back what
 * was committed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI.FSSP;
using IS.DaldeNia.Core.Data.UTM;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;
using static IS.DaldeNia.DAL.NSI.Tests.MarkData;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class FSSPRequestDAOTests
    {
        /// <summary>
        /// Seeded ids and entities passed from Seed to the tests.
        /// </summary>
        private class Data
        {
            public long Insp; public string Region; public Inspector Inspector; public PhysicalPerson A, B; public Car Car;
        }

        // In a new inspectorate: debtor A (a valid INN) with a car in leasing, an archived car and
        // an expired licence, and debtor B (no INN, no cars) born ten years later.
        private static Data Seed(UnitOfWork uow)
        {
            // AddRegion returns the region and, through the out argument, the id of its new
            // inspectorate.
            var region = PersonDAOTests.AddRegion(uow, out var insp);
            var d = new Data { Insp = insp, Region = region.Name, Inspector = Save(uow, new Inspector { Inspectorate_Id = insp }) };
            // NameForFssp is the full name in upper case with its spaces removed, so "Ab Cd"
            // becomes "ABCD".
            Func<string, int, PhysicalPerson> person = (inn, year) => PersonDAOTests.Save(uow, PersonDAOTests.Physical(region, TestDatabase.Unique("Должник"), null, insp),
                x => { x.Inn = inn; x.BirthDate = new DateTime(year, 1, 2); x.NameForFssp = x.Fullname.ToUpper().Replace(" ", ""); });
            d.A = person("500100732259", 1980);
            d.B = person(null, 1990);
            var inspectorate = uow.DbSet<Inspectorate>().Find(insp);
            var mark = Mark(uow, CarName(uow, Group(uow, MarkGroupConsts.Tractor), inspectorate), inspectorate);
            MarkGroupDAO.RefreshStaticList();
            // These car fields come back in replies: WorkNumber as ZalodNumber, and SvrSerie
            // followed by SvrNumber padded to six digits as Svr, giving "АВ000042".
            d.Car = Save(uow, new Car { Mark_Id = mark.Id, Inspectorate_Id = insp, Person_Id = d.A.Id, WorkNumber = TestDatabase.Unique("З"), EngineNumber = "Д1", SvrSerie = "АВ", SvrNumber = 42 });
            // The archived car is not counted: GetPersonCarCount gives 1 for A.
            Save(uow, new Car { Mark_Id = mark.Id, Inspectorate_Id = insp, Person_Id = d.A.Id, IsArchive = true });
            Save(uow, new Leasing { Car = d.Car, LeasingCompany = new LeasingCompany { Address = "Лизинг" } });
            // Two checkups are saved; the reply car shows only the later one, on the 15th.
            foreach (var day in new[] { 15, 10 })
                Save(uow, new Checkup { Car_Id = d.Car.Id, CheckupDate = new DateTime(2024, 3, day) });
            // The licence ended in 2020, yet a UTM request still returns it for A.
            Save(uow, new Utm { Person_Id = d.A.Id, Serie = "АА", Number = 123, IssueDate = new DateTime(2010, 1, 1), EndDate = new DateTime(2020, 1, 1), Category = "B" });
            // These statics stay set after Seed returns; GetById is later checked against
            // Current.Inspectorate_Id.
            Current.IsMain = false;
            Current.Inspectorate_Id = insp;
            Current.Inspector_Id = d.Inspector.Id;
            return d;
        }

        /// <summary>
        /// A request item dated today and marked as a physical person, with a unique NumIsp and the
        /// key "k" unless another is given.
        /// </summary>
        private static FSSPRequestItem Item(FSSPRequest request, string name, string inn = null, DateTime? birth = null, string key = "k")
        {
            return new FSSPRequestItem { FSSPRequest = request, Name = name, INN = inn, BirthDate = birth, PersonKey = key, RequestDate = DateTime.Today, IsFiz = true, NumIsp = TestDatabase.Unique("ИП") };
        }

        [Fact]
        public void RegisterListsPagesReadsAndDeletesRequests()
        {
            var d = new DateTime(2031, 2, 3);
            FSSPRequest plain, utm, other;
            using (var uow = TestDatabase.Open())
            {
                var data = Seed(uow);
                // This large Identity is the value GetMaxIdentity must report later.
                plain = new FSSPRequest { Inspector = data.Inspector, Identity = 2000000000, DateOfRequest = d.AddDays(1), FileName = "запрос.xml" };
                var item = Item(plain, "Должник");
                plain.FSSPRequestItem = new List<FSSPRequestItem> { item };
                plain.FSSPReply = new FSSPReply { FSSPReplyItem = new List<FSSPReplyItem> { new FSSPReplyItem { FSSPRequestItem = item } } };
                Save(uow, plain);
                utm = Save(uow, new FSSPRequest { Inspector = data.Inspector, DateOfRequest = d, IsRequestByUtm = true });
                // A request from an inspector of another inspectorate, which the inspectorate
                // lists must leave out.
                other = Save(uow, new FSSPRequest { Inspector = Save(uow, new Inspector { Inspectorate_Id = Inspectorate(uow).Id }) });

                var dao = new FSSPRequestDAO(uow);
                // Only the two requests of the seeded inspectorate are listed, the UTM one first.
                Assert.Equal(new[] { utm.Id, plain.Id }, dao.GetAllView(data.Insp).Select(x => x.Id));
                // Rows whose ids are in the last list come back with IsChecked set. The false
                // second argument keeps the UTM request out, so the count is 1.
                var page = dao.GetAllWithPaging(data.Insp, false, 0, 10, null, "Identity", out int count, null, null, new List<long> { plain.Id });
                Assert.True(page.Single().IsChecked);
                Assert.Equal(1, count);
                // No file name contains the search text, so the page is empty and the count drops
                // to 0.
                Assert.Empty(dao.GetAllWithPaging(data.Insp, true, 0, 10, "DateOfRequest:true", null, out count, SearchBy("FileName", "нет"), null, null));
                Assert.Equal(0, count);
                var view = dao.GetViewById(plain.Id);
                // The view counts the one request item and the one reply item.
                Assert.Equal(new[] { 1, 1 }, new[] { view.ItemCount, view.ReplyItemCount });
                var viewDao = new FSSPRequestViewNewDAO(uow);
                // IsRequestsByUtm splits the view rows: when set, only the UTM request comes back;
                // when unset, only the plain one.
                Assert.Equal(utm.Id, viewDao.Get(new FSSPRequestQueryParam { inspectorate_Id = data.Insp, IsRequestsByUtm = true }).Single().Id);
                Assert.Equal(plain.Id, viewDao.Get(new FSSPRequestQueryParam { inspectorate_Id = data.Insp }).Single().Id);
                Assert.Equal(2000000000, dao.GetMaxIdentity());
                Assert.Equal("запрос.xml", dao.GetFileNameFsspRequest(plain.Id));
                // Without a stored file name, the name is "fsspRequest_" followed by the request
                // id.
                Assert.Equal("fsspRequest_" + utm.Id, dao.GetFileNameFsspRequest(utm.Id));
                // The transaction is disposed without a commit, so Entity Framework rolls the
                // table wipe back; it exists only to read GetMaxIdentity on empty tables. The
                // reply and item tables are emptied before FSSPRequestSet.
                using (uow._context.Database.BeginTransaction())
                {
                    foreach (var table in new[] { "FSSPReplyCar", "FSSPReplyUtm", "FSSPReplyItem", "FSSPReply", "FSSPRequestItemCar", "FSSPRequestItem", "FSSPRequest" })
                        uow.ExecuteCommand("DELETE FROM " + table + "Set");
                    // With no requests left, the maximum identity is 0.
                    Assert.Equal(0, dao.GetMaxIdentity());
                }
            }
            using (var uow = TestDatabase.Open())
            {
                var dao = new FSSPRequestDAO(uow);
                // GetById loads the inspector with its inspectorate, the items, and the reply with
                // its items.
                var graph = dao.GetById(plain.Id);
                Assert.Equal(Current.Inspectorate_Id, graph.Inspector.Inspectorate.Id);
                // The reply item points at the very item instance in the request's list, not at a
                // second copy.
                Assert.Same(graph.FSSPRequestItem.Single(), graph.FSSPReply.FSSPReplyItem.Single().FSSPRequestItem);
                // A request without a reply gets a null FSSPReply.
                Assert.Null(dao.GetByIds(new List<long> { plain.Id, utm.Id }).Single(x => x.Id == utm.Id).FSSPReply);
                // Three delete paths are used: through a view, through a stub holding only the id,
                // and through loaded entities. None takes effect before SaveChanges.
                dao.Delete(dao.GetViewById(plain.Id));
                dao.DeleteEntity(new FSSPRequest { Id = utm.Id });
                dao.DeleteEntities(dao.GetByIds(new List<long> { other.Id }));
                uow.SaveChanges();
            }
            using (var uow = TestDatabase.Open())
            {
                Assert.Empty(uow.DbSet<FSSPRequest>().Where(x => x.Id == plain.Id || x.Id == utm.Id || x.Id == other.Id));
                // Deleting the plain request also removed its reply.
                Assert.Null(uow.DbSet<FSSPReply>().Find(plain.FSSPReply.Id));
            }
        }

        [Fact]
        public void ItemsAreListedWithTheirRepliesFilteredAndGrouped()
        {
            using (var uow = TestDatabase.Open())
            {
                var data = Seed(uow);
                var request = new FSSPRequest { Inspector = data.Inspector };
                // Found on INN, with a reply and a car.
                var found = Item(request, "Есть", key: "k1");
                found.IsFindedOnINN = true;
                found.FSSPReplyItem = new FSSPReplyItem { Name = "Ответ" };
                found.FSSPRequestItemCar = new List<FSSPRequestItemCar> { new FSSPRequestItemCar { ChassisNumber = "Р1" } };
                // Same key as found, but dated a day earlier.
                var missing = Item(request, "Нет", key: "k1");
                missing.RequestDate = DateTime.Today.AddDays(-1);
                // Edited by the user, without a reply.
                var edited = Item(request, "Правка", key: "k2");
                edited.IsEditingByUser = true;
                request.FSSPRequestItem = new List<FSSPRequestItem> { found, missing, edited };
                Save(uow, request);
                var utm = new FSSPRequest { IsRequestByUtm = true };
                var utmItem = Item(utm, "УТМ");
                // The UTM reply has a number and an issue date but no end date.
                utmItem.FSSPReplyItem = new FSSPReplyItem { FSSPReplyUtm = new FSSPReplyUtm { UtmNumber = 123, UtmIssueDate = new DateTime(2020, 3, 4) } };
                utm.FSSPRequestItem = new List<FSSPRequestItem> { utmItem };
                Save(uow, utm);

                var dao = new FSSPRequestItemDAO(uow);
                var rows = dao.Get(new FSSPRequestView { Id = request.Id });
                // Rows come back as missing, found, edited, and only found carries a reply name.
                Assert.Equal(new[] { missing.Id, found.Id, edited.Id }, rows.Select(x => x.Id));
                Assert.Equal(new[] { null, "Ответ", null }, rows.Select(x => x.NameReply));
                var utmRow = dao.Get(new FSSPRequestView { Id = utm.Id, IsRequestByUtm = true }).Single();
                // The UTM number is padded to six digits, the issue date is written
                // day.month.year, and a missing end date becomes an empty string.
                Assert.Equal(new[] { "000123", "04.03.2020", "" }, new[] { utmRow.UtmNumberReply, utmRow.UtmIssueDateReply, utmRow.UtmEndDateReply });

                Assert.Equal(3, dao.Get(request.Id, false).Count);
                // With the flag set, only items without a reply are returned.
                Assert.Equal(new[] { missing.Id, edited.Id }, Ids(dao.Get(request.Id, true), x => x.Id));
                // The last three flags select the groups named full, part and none; an item can
                // fall into more than one group, as edited shows.
                Func<bool, bool, bool, long[]> filter = (full, part, none) => Ids(dao.Get(request.Id, false, out int n, 0, 10, null, null, null, full, part, none), x => x.Id);
                Assert.Equal(new[] { found.Id }, filter(true, false, false));
                Assert.Equal(new[] { edited.Id }, filter(false, true, false));
                Assert.Equal(new[] { missing.Id, edited.Id }, filter(false, false, true));
                // All three groups are requested with a search for names containing е. Нет
                // matches, Есть matches despite its capital letter, and Правка does not. Name:true
                // sorts descending, so Нет comes before Есть.
                var page = dao.Get(request.Id, false, out int count, 0, 10, "Name:true", SearchBy("Name", "е"), null, true, true, true);
                Assert.Equal(new[] { missing.Id, found.Id }, page.Select(x => x.Id));
                // The count follows the search filter.
                Assert.Equal(2, count);
                // GetWithItems with the flag set returns the same two items that have no reply.
                Assert.Equal(2, dao.GetWithItems(request.Id, true).Count);
                // Without the flag, the reply item is loaded with each request item.
                Assert.Equal("Ответ", dao.GetWithItems(request.Id, false).Single(x => x.Id == found.Id).FSSPReplyItem.Name);
                Assert.Equal(request.Id, dao.GetByIdWithItems(found.Id).FSSPRequest.Id);
                Assert.Equal("Р1", new FSSPRequestItemCarDAO(uow).GetById(found.FSSPRequestItemCar.Single().Id).ChassisNumber);
            }
        }

        [Fact]
        public void DebtorsAreMatchedAndGetTheirCarsLicencesAndDecisionNotes()
        {
            using (var uow = TestDatabase.Open())
            {
                var d = Seed(uow);
                var dao = new FSSPRequestItemDAO(uow);
                var plain = new FSSPRequest();
                // Runs the matcher and keeps only the person id of each reply item; the two flags
                // are passed to FindReplyItems as dropWithoutCar and full.
                Func<FSSPRequestItem, bool, bool, List<long?>> find = (i, dropWithoutCar, full) => dao.FindReplyItems(i, dropWithoutCar, full, uow).Select(x => x.Person_Id).ToList();

                // A's name with an INN that differs from A's in the last digit finds nobody.
                Assert.Empty(find(Item(plain, d.A.Fullname, "500100732250"), false, false));
                // B's name and birth date with A's INN find A alone, so the INN decides over the
                // name.
                var byInn = dao.FindReplyItems(Item(plain, d.B.Fullname, d.A.Inn, d.B.BirthDate), false, true, uow).Single();
                Assert.Equal(d.A.Id, byInn.Person_Id);
                var car = byInn.FSSPReplyCar.Single();
                // Svr joins the series with the padded number, LeasingAddress is the leasing
                // company's address, ZalodNumber is WorkNumber, and Checkup holds only the later
                // of the two dates, after a comma.
                Assert.Equal(new[] { "АВ000042", "Лизинг", d.Car.WorkNumber, ",15.03.2024" }, new[] { car.Svr, car.LeasingAddress, car.ZalodNumber, car.Checkup });
                Assert.Equal(new[] { 22, 2 }, new[] { car.MachineKind.Value, car.Type });
                // Without an INN, B is found by name and birth date.
                Assert.Equal(new long?[] { d.B.Id }, find(Item(plain, d.B.Fullname, null, d.B.BirthDate), false, true));
                // B has no cars, so dropping people without a car leaves nothing.
                Assert.Empty(find(Item(plain, d.B.Fullname, null, d.B.BirthDate), true, true));
                // With full set, a birth date that is not B's finds nobody.
                Assert.Empty(find(Item(plain, d.B.Fullname, null, d.A.BirthDate), false, true));
                // With full unset, the birth date is not compared and B is found by name.
                Assert.Equal(new long?[] { d.B.Id }, find(Item(plain, d.B.Fullname, null, d.A.BirthDate), false, false));
                Assert.Empty(find(Item(plain, "Нет"), false, false));
                // With the extra last argument set, A is returned for the INN even though the name
                // matches no one.
                Assert.Contains(d.A.Id, dao.FindReplyItems(Item(plain, "Нет", d.A.Inn), false, true, uow, null, true).Select(x => x.Person_Id));

                var single = Item(plain, d.B.Fullname, d.A.Inn);
                // FindReplyItem returns the match and also stores it on the item, whose reply car
                // is read next.
                Assert.Equal(d.A.Id, dao.FindReplyItem(single, false, true, uow).Person_Id);
                Assert.Equal(d.Car.WorkNumber, single.FSSPReplyItem.FSSPReplyCar.Single().ZalodNumber);
                // Without a birth date and with full set, B is not matched and null comes back.
                Assert.Null(dao.FindReplyItem(Item(plain, d.B.Fullname), false, true, uow));
                Assert.Equal(d.B.Id, dao.FindReplyItem(Item(plain, d.B.Fullname), false, false, uow).Person_Id);

                // For a UTM request, the match carries a licence reply built from A's licence that
                // is not yet saved, so its id is 0.
                var utm = dao.FindReplyItems(Item(new FSSPRequest { IsRequestByUtm = true }, d.A.Fullname, d.A.Inn), false, true, uow).Single();
                Assert.Equal(new object[] { 0L, "АА", 123, "B" }, new object[] { utm.FSSPReplyUtm.Id, utm.FSSPReplyUtm.UtmSerie, utm.FSSPReplyUtm.UtmNumber, utm.FSSPReplyUtm.Category });
                // With true, the licence reply is removed from the item.
                dao.AddUtmOnFSSPReplyItem(utm, true);
                Assert.Null(utm.FSSPReplyUtm);

                var decision = new FSSPRequest { IsRequestByDecision = true };
                // Builds a restriction decision item for A with the given cars and returns its
                // single match.
                Func<FSSPRequestItemCar[], FSSPReplyItem> decide = cars =>
                {
                    var i = Item(decision, d.A.Fullname, d.A.Inn);
                    i.RequestByDecisionType_Id = RequestByDecisionTypeConsts.Restriction;
                    i.FSSPRequestItemCar = cars.ToList();
                    return dao.FindReplyItems(i, false, true, uow).Single();
                };
                Func<FSSPRequestItemCar> known = () => new FSSPRequestItemCar { ChassisNumber = d.Car.WorkNumber };
                // One car is given by chassis number and one by engine number, both the seeded
                // car's. The note is Completed, and the first car links to the seeded car.
                var all = decide(new[] { known(), new FSSPRequestItemCar { EngineNumber = "Д1" } });
                Assert.Equal(DecisionNoteTypeConsts.Completed, all.DecisionNoteType_Id);
                Assert.Equal(d.Car.Id, all.FSSPRequestItem.FSSPRequestItemCar.First().FSSPReplyCar.Car_Id);
                // One unmatched car makes the note PartCompleted, and the comment names that car
                // by name and chassis number.
                var some = decide(new[] { known(), new FSSPRequestItemCar { Name = "Каток", ChassisNumber = "нет" } });
                Assert.Equal(DecisionNoteTypeConsts.PartCompleted, some.DecisionNoteType_Id);
                Assert.Contains("Каток, зав.номер = нет", some.DecisionNoteComment);
                // No matching car gives NotCompleted.
                var none = decide(new[] { new FSSPRequestItemCar { EngineNumber = "нет" } });
                Assert.Equal(DecisionNoteTypeConsts.NotCompleted, none.DecisionNoteType_Id);

                // Counts go by INN when one is given, otherwise by name; an unknown name gives
                // null, not 0.
                Assert.Equal(new int?[] { 1, 1, null }, new[] { dao.GetPersonCount("x", d.A.Inn), dao.GetPersonCount(d.B.Fullname, null), dao.GetPersonCount("Нет", null) });
                Assert.Equal(new DateTime?[] { d.A.BirthDate, d.B.BirthDate, null }, new[] { dao.GetPersonBirthdate(d.A.Id), dao.GetPersonBirthdate(d.B.Fullname, null), dao.GetPersonBirthdate("Нет", null) });
                // By id, A has one car because the archived one is left out; B has none.
                Assert.Equal(new[] { 1, 0 }, new[] { dao.GetPersonCarCount(d.A.Id), dao.GetPersonCarCount(d.B.Id) });
                // A known person without cars gives 0; an unknown name gives null.
                Assert.Equal(new int?[] { 1, 1, 0, null }, new[] { dao.GetPersonCarCount(null, d.A.Inn), dao.GetPersonCarCount(d.A.Fullname, null), dao.GetPersonCarCount(d.B.Fullname, null), dao.GetPersonCarCount("Нет", null) });
            }
        }

        [Fact]
        public void ReplyCarsAndLicenceAreReadWithTheOwnerAndTheReplyDeleted()
        {
            Data d;
            FSSPRequestItem item;
            FSSPReply reply;
            long carId;
            using (var uow = TestDatabase.Open())
            {
                d = Seed(uow);
                var request = new FSSPRequest { Inspector = d.Inspector };
                item = Item(request, d.A.Fullname, d.A.Inn);
                request.FSSPRequestItem = new List<FSSPRequestItem> { item };
                Save(uow, request);
                // Matching before the reply exists fills the reply item with A's car.
                var found = new FSSPRequestItemDAO(uow).FindReplyItem(item, false, true, uow);
                found.FSSPReplyUtm = new FSSPReplyUtm { UtmNumber = 7 };
                // The reply is attached to the saved request and holds the matched item, so
                // SaveChanges writes both together with the licence reply.
                request.FSSPReply = reply = new FSSPReply { FSSPReplyItem = new List<FSSPReplyItem> { found } };
                uow.SaveChanges();
            }
            using (var uow = TestDatabase.Open())
            {
                var dao = new FSSPReplyCarDAO(uow);
                // The reply car is reached through the request item id; an id of -1 finds none.
                var car = dao.Get(item.Id).Single();
                carId = car.Id;
                Assert.Equal(d.Car.WorkNumber, car.ZalodNumber);
                Assert.Empty(dao.Get(-1));
                Assert.Equal(item.Id, dao.GetByIdWithReplyItem(car.Id).FSSPReplyItem.FSSPRequestItem.Id);
                var requestItem = new FSSPRequestItemDAO(uow).GetByIdWithItems(item.Id);
                // GetWithOwner adds the owner's name, INN and address, which for A is the region
                // name.
                var owned = dao.GetWithOwner(requestItem).Single();
                Assert.Equal(new[] { d.A.Fullname, d.A.Inn, d.Region }, new[] { owned.OwnerName, owned.INN, owned.Address });
                // With the reply cars tracked, they are read from the unit of work.
                Assert.Equal(car.Id, dao.Get(item.Id).Single().Id);
                // Limiting the paging to A's person id keeps the car.
                Assert.Equal(car.Id, dao.GetWithOwnerWithPaging(requestItem, 0, 10, null, null, null, out int count, new List<long> { d.A.Id }, false).Single().Id);
                // With no person list and the last flag set, nothing is returned and the count is
                // 0.
                Assert.Empty(dao.GetWithOwnerWithPaging(requestItem, 0, 10, null, null, null, out count, null, true));
                Assert.Equal(0, count);
                Assert.Equal(7, new FSSPReplyItemDAO(uow).GetReplyUtmByRequestItem(item).UtmNumber);
                // FindReplyItem also fills Address with the owner's region name.
                Assert.Equal(d.Region, new FSSPRequestItemDAO(uow).FindReplyItem(Item(new FSSPRequest(), d.A.Fullname, d.A.Inn), false, true, uow).Address);
            }
            // Tracked cars whose reply item or request item is not loaded are passed over.
            using (var uow = TestDatabase.Open())
            {
                uow.DbSet<FSSPReplyCar>().Find(carId);
                var dao = new FSSPReplyCarDAO(uow);
                Assert.Empty(dao.GetWithOwner(item));
                Assert.Empty(dao.Get(item.Id));
            }
            using (var uow = new UnitOfWork(true))
            {
                // Deleting the reply by id also removes its reply items and their reply cars.
                new FSSPReplyDAO(uow).Delete(reply.Id);
                uow.SaveChanges();
                Assert.Empty(uow.DbSet<FSSPReplyItem>().Where(x => x.FSSPRequestItem.Id == item.Id));
                Assert.Empty(new FSSPReplyCarDAO(uow).Get(item.Id));
                Assert.Null(uow.DbSet<FSSPReply>().Find(reply.Id));
            }
        }
    }
}
