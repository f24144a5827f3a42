/*
 * Integration tests that build one fresh inspectorate with persons and cars, then check what
 * PersonViewWebDAO, PersonViewDAO and several car report DAOs return for it. Each test opens its
 * own unit of work from TestDatabase and calls Seed, so the expected ids, counts and field values
 * all trace back to that one seed. The group-change test opens a second unit of work to read back
 * what the first one saved. One test sets Current.Inspectorate before querying the web DAO and
 * clears it at the end.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.UTM;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.NSI.CarReferences;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class PersonViewDAOTests
    {
        /// <summary>
        /// Keeps the seeded entities so that tests can use their ids and generated values after
        /// SaveChanges.
        /// </summary>
        private class Data
        {
            /// <summary>
            /// Old and Phys share one Number, because Phys is created with Old.Number, so lookups
            /// by person number return both versions.
            /// </summary>
            public Inspectorate Insp; public PhysicalPerson Old, Phys; public JuridicalPerson Jur;
            public Mark Mark; public Car Car; public ActivityType Activity;
        }

        // In a new inspectorate: a physical person in two versions (the old one inactive) with a
        // registered car, an archived one and one without a check-up, and a juridical person.
        private static Data Seed(UnitOfWork uow)
        {
            var d = new Data { Insp = MarkData.Inspectorate(uow), Activity = new ActivityType { Name = TestDatabase.Unique("Вид") } };
            var region = uow.DbSet<Region>().Add(new Region { Name = "Регион" });
            var type = new PhysicalPersonType { Name = "ФЛ" };
            // The document type code is drawn at random from 1000 up to int.MaxValue - 1;
            // GetPersonByIdentityDocument later searches by this code together with the number.
            var passport = new IdentityDocumentType { Name = "Паспорт", Code = new Random().Next(1000, int.MaxValue) };
            // Substring(7) takes the surname from its eighth character on. That tail becomes the
            // passport number suffix, the OKATO code and Phys's INN, so these values change along
            // with the surname.
            var surname = TestDatabase.Unique("Сидоров");
            // Fills the fields that both physical versions share. Name is copied from Fullname as
            // it stands when this action runs.
            Action<PhysicalPerson> set = x =>
            {
                x.Name = x.Fullname; x.NameForFssp = surname; x.Middlename = "Петрович"; x.PhysicalPersonType = type; x.City = "Город"; x.ActivityType = d.Activity;
                x.IdentityDocumentType = passport; x.IdentityDocumentNumber = "45 10 " + surname.Substring(7); x.OkatoCode = surname.Substring(7);
            };
            // Old is saved first, inactive and with no number, so that its assigned Number can be
            // handed to Phys as a second version.
            d.Old = PersonDAOTests.Save(uow, PersonDAOTests.Physical(region, surname, null, d.Insp.Id), x => { set(x); x.IsActive = false; });
            d.Phys = PersonDAOTests.Save(uow, PersonDAOTests.Physical(region, surname, d.Old.Number, d.Insp.Id), x => { set(x); x.Version = 1; x.Inn = surname.Substring(7); });
            d.Jur = PersonDAOTests.Save(uow, PersonDAOTests.Juridical(region, TestDatabase.Unique("ООО \"Нива-")), x =>
            {
                // Juridical takes no inspectorate id, so the inspectorate is set here along with
                // unique INN and OGRN values.
                x.Inspectorate_Id = d.Insp.Id; x.Inn = TestDatabase.Unique("50"); x.Ogrn = TestDatabase.Unique("10");
            });
            // Builds a group, a car name and a mark, all in the seeded inspectorate; the car
            // reports later find the car name and the mark.
            d.Mark = MarkData.Mark(uow, MarkData.CarName(uow, MarkData.Group(uow), d.Insp), d.Insp);
            d.Car = MarkData.Car(uow, d.Mark, d.Insp);
            d.Car.SvrSerie = "АВ"; d.Car.SvrNumber = 123;
            // Three cars of the mark exist in the end: d.Car, an archived car and a car flagged
            // HasNoCheckup. This seed gives RegisteredCarCount 2 and ArchivedCarCount 1.
            MarkData.Car(uow, d.Mark, d.Insp).IsArchive = true;
            MarkData.Car(uow, d.Mark, d.Insp).HasNoCheckup = true;
            // DbSet.Local includes entities that are added but not yet saved. Filtering it by
            // Mark_Id hands all three cars to Phys, not to Old.
            foreach (var car in uow.DbSet<Car>().Local.Where(x => x.Mark_Id == d.Mark.Id))
                car.Person_Id = d.Phys.Id;
            // A single SaveChanges writes the owner, the SVR and the archive and check-up flags of
            // the cars.
            uow.SaveChanges();
            return d;
        }

        [Fact]
        public void RegisterGridFiltersPagesAndTotals()
        {
            using (var uow = TestDatabase.Open())
            {
                var d = Seed(uow);
                Current.Inspectorate = d.Insp;
                var dao = new PersonViewWebDAO(uow);
                // Only Phys comes back: the inactive Old and the juridical person are left out,
                // and the car counts come from the three seeded cars.
                var rows = dao.GetWithPaging(true, true, false, null, null, null, null, d.Insp.Id, 0, 10, "Name", out int count);
                Assert.Equal(d.Phys.Id, rows.Single().Id);
                Assert.Equal(2, rows[0].RegisteredCarCount);
                Assert.Equal(1, rows[0].ArchivedCarCount);
                // A search by the juridical person's OGRN returns that person alone.
                Assert.Equal(d.Jur.Id, dao.GetWithPaging(false, null, null, null, null, d.Jur.Ogrn, null, d.Insp.Id, 0, 10, "Name", out count).Single().Id);

                // Each of the three query types, 0 to 2, finds the juridical person by its INN.
                for (var queryType = 0; queryType < 3; queryType++)
                    Assert.Equal(d.Jur.Id, dao.GetWithPaging(true, 2, null, d.Jur.Inn, null, null, d.Insp.Id, queryType, 0, 10, "Name", out count, null).Single().Id);
                // Page index 1 with a page size of 1, sorted by Version: two persons match, so
                // count is 2, and the single row on this page is Phys. Old.Id is in the passed
                // list, but Phys's row still reports IsChecked false.
                rows = dao.GetWithPaging(false, 1, d.Activity.Id, null, null, d.Phys.Surname, d.Insp.Id, 1, 1, 1, "Version", out count, new List<long> { d.Old.Id });
                Assert.Equal(2, count);
                Assert.Equal(d.Phys.Id, rows.Single().Id);
                Assert.False(rows[0].IsChecked);

                // The new person comes first, before the page; the totals leave it out.
                rows = dao.GetWithPaging(true, null, null, null, null, null, d.Insp.Id, 2, 0, 10, "Name", out ITotalCounter total, null, d.Phys.Id);
                Assert.Equal(new[] { d.Phys.Id, d.Jur.Id }, rows.Select(x => x.Id));
                Assert.Equal(1, total.Count);
                // The total comes back as ITotalCounter and is cast to PersonTotalCounter to read
                // the car count. That count is 0 because Phys, the only owner of cars, is kept out
                // of the totals.
                Assert.Equal(0, ((PersonTotalCounter)total).RegisteredCarCount);

                // A name that matches nothing gives an empty page and a total of 0.
                Assert.Empty(dao.GetWithPaging(false, null, null, null, null, "нет такого", null, 0, 0, 10, "Name", out count, null));
                Assert.Equal(0, count);

                // Besides returning two rows, this call writes a LogSelect row whose Parameters
                // hold the inspectorate id, as the next assertion checks.
                Assert.Equal(2, dao.Get(true, d.Insp.Id).Count);
                Assert.Contains(uow.DbSet<LogSelect>(), x => x.Parameters == "Инспекция: " + d.Insp.Id);
                Assert.Contains(dao.GetAll(), x => x.Id == d.Jur.Id);
                Assert.Contains(dao.GetAllLight(), x => x.Id == d.Old.Id);
                // All three seeded persons come back, the inactive Old among them.
                Assert.Equal(3, dao.GetAllByInspectorate(d.Insp.Id).Count);
                Current.Inspectorate = null;
            }
        }

        [Fact]
        public void PickersOfferThePersonsAsked()
        {
            using (var uow = TestDatabase.Open())
            {
                var d = Seed(uow);
                var dao = new PersonViewWebDAO(uow);
                // The surname matches both versions, so a page size of 1 gives one row while count
                // reports 2.
                Assert.Single(dao.GetForSelectWithPaging(1, d.Phys.Surname, d.Insp.Id, 0, 1, "Name", out int count));
                Assert.Equal(2, count);
                // The ids go in as strings. With the name part "Нива", only the juridical person
                // is returned.
                Assert.Equal(d.Jur.Id, dao.GetForSelectFSSPWithPaging(null, "Нива", null, 0, 10, "Name", out count, new List<string> { d.Jur.Id.ToString(), d.Phys.Id.ToString() }, true).Single().Id);
                Assert.Equal(3, dao.GetForSelectFSSPWithPaging(null, null, d.Insp.Id, 0, 10, "Name", out count, null, false).Count);

                // The boolean flags choose the person kinds: one picks Phys by surname, another
                // picks Jur, and with all of them false the result is empty with a count of 0.
                Assert.Equal(d.Phys.Id, dao.GetAllForSelectePersonWithPaging(false, true, false, false, d.Insp.Id, "Сидоров", 0, 10, "Name", out count).Single().Id);
                Assert.Equal(d.Jur.Id, dao.GetAllForSelectePersonWithPaging(false, false, true, false, d.Insp.Id, null, 0, 10, "Name", out count).Single().Id);
                Assert.Empty(dao.GetAllForSelectePersonWithPaging(false, false, false, false, d.Insp.Id, null, 0, 10, "Name", out count));
                Assert.Equal(0, count);
                Assert.Equal(2, dao.GetAllForSelectedPerson(false, true, true, true, d.Insp.Id).Count);
                Assert.Equal(2, dao.GetForPresentment(d.Insp.Id).Count);
                Assert.Contains(dao.GetForPresentment(null), x => x.Id == d.Jur.Id);
            }
        }

        [Fact]
        public void OnePersonIsReadFromEachView()
        {
            using (var uow = TestDatabase.Open())
            {
                var d = Seed(uow);
                var charge = MarkData.Save(uow, new GISGMPCharge { Person_Id = d.Phys.Id });
                var payment = MarkData.Save(uow, new GISGMPPayment());
                var operation = MarkData.Save(uow, new Operation { Person_Id = d.Jur.Id, OperationDate = DateTime.Today });
                var dao = new PersonViewWebDAO(uow);

                // The address joins the region name and the city with a comma and a space.
                Assert.Equal("Регион, Город", dao.GetById(d.Phys.Id).Address);
                Assert.Equal("ФЛ", dao.GetById(d.Phys.Id, 0).PersonGroupName);
                Assert.Equal(d.Insp.Code, dao.GetById(d.Jur.Id, 2).InspectorateCode);
                Assert.Equal("Регион", dao.GetByIdForOperationPersonForm(d.Phys.Id).Region);
                Assert.Equal(d.Jur.Ogrn, dao.GetByIdForOperationPersonFormLightView(d.Jur.Id).Ogrn);
                Assert.Equal("ЮЛ", dao.GetForGuardControl(d.Jur.Id).PersonGroupName);
                Assert.Equal("Паспорт", dao.GetByIdFromPersonCommon(d.Phys.Id).IdentityDocument);
                // Seed sets no birth date, so the value checked here comes from
                // PersonDAOTests.Physical.
                Assert.Equal(new DateTime(1980, 1, 2), dao.GetCommonByIdFromPersonCommon(d.Phys.Id).BirthDate);
                Assert.Equal(2, dao.GetByPersonNumber(d.Phys.Number).Count);
                Assert.Equal(d.Phys.Id, dao.GetByPersonNumberFromPersonCommon(d.Phys.Number).Id);
                // Group 1 stands for the physical person and group 2 for the juridical one, the
                // same numbering used in the group-change test.
                Assert.Equal(new[] { 1, 2 }, new[] { dao.GetPersonGroup(d.Phys.Id), dao.GetPersonGroup(d.Jur.Id) });
                Assert.Equal(d.Phys.Id, dao.Get(new GISGMPChargeView { Id = charge.Id }).Id);
                // The payment has no person, so no person is found for it.
                Assert.Null(dao.Get(new GISGMPPaymentView { Id = payment.Id }));
                Assert.Equal(d.Phys.Id, dao.GetPersonIdByCar_Id(d.Car.Id, d.Insp.Id));
                var serie = TestDatabase.Unique("С");
                MarkData.Save(uow, new Utm { Person_Id = d.Phys.Id, Serie = serie, Number = 123, IssueDate = DateTime.Today });
                // The certificate text is the series, a space and the number padded to six digits:
                // 123 becomes "000123". "000000" matches no certificate.
                Assert.Equal(d.Phys.Id, dao.GetPersonByCertificate(serie + " 000123").Id);
                Assert.Null(dao.GetPersonByCertificate(serie + " 000000"));
                Assert.Equal(d.Jur.Id, dao.GetPersonByOperationId(operation.Id).Id);
            }
        }

        [Fact]
        public void DuplicatesAreFoundByNameDocumentInnAndNormalizedName()
        {
            using (var uow = TestDatabase.Open())
            {
                var d = Seed(uow);
                var dao = new PersonViewDAO(uow);
                var birth = new DateTime(1980, 1, 2);
                Assert.Equal(d.Phys.Id, dao.GetPersonByFIOAndBirthdate("Иван", d.Phys.Surname, birth, null, d.Insp.Id).Single().Id);
                // The same name and birth date under inspectorate -1 find no one.
                Assert.Empty(dao.GetPersonByFIOAndBirthdate("Иван", d.Phys.Surname, birth, null, -1));
                Assert.Equal(d.Phys.Id, dao.GetPersonByFIOAndBirthdateAllInspectorates(null, null, null, d.Phys.Inn).Single().Id);
                // The all-inspectorates search finds Phys by its INN alone, and also by first
                // name, surname, middle name and birth date.
                Assert.Single(dao.GetPersonByFIOAndBirthdateAllInspectorates("Иван", d.Phys.Surname, "Петрович", birth));

                Assert.Equal(d.Phys.Id, dao.GetPersonByIdentityDocument(d.Phys.IdentityDocumentType.Code.Value, d.Phys.IdentityDocumentNumber, d.Insp.Id).Single().Id);
                Assert.Single(dao.GetPersonByIdentityDocumentAllInspectorates(d.Phys.IdentityDocumentType.Code.Value, d.Phys.IdentityDocumentNumber.Replace(" ", "")));
                Assert.Equal(d.Jur.Id, dao.GetPersonByINN(d.Jur.Inn, d.Insp.Id).Single().Id);
                Assert.Single(dao.GetPersonByINNAllInspectorates(d.Jur.Inn));

                // Removes spaces, quotes and hyphens and upper-cases the rest, so the prefix ООО
                // "Нива- becomes ОООНИВА followed by the rest of the name in upper case.
                var normalized = d.Jur.Name.Replace(" ", "").Replace("\"", "").Replace("-", "").ToUpper();
                Assert.Equal(d.Jur.Id, dao.GetFoundPerson(normalized).Single().Id);
            }
        }

        [Fact]
        public void PersonGroupIsChangedOnlyWithoutBlockingRecords()
        {
            // These values are copied out so that the second unit of work can read the same rows
            // again.
            long physId, jurId;
            string nameForFssp;
            using (var uow = TestDatabase.Open())
            {
                var d = Seed(uow);
                physId = d.Phys.Id;
                jurId = d.Jur.Id;
                nameForFssp = d.Phys.NameForFssp;
                var dao = new PersonViewDAO(uow);
                // Each factory makes a record that should block the change to juridical. Two of
                // them point to Old rather than Phys and still block the change for Phys. The
                // factory runs twice in the loop, once to get the type and once for the record
                // that is added.
                var blocking = new Func<object>[]
                {
                    () => new CommonCertificateOperation { Person_Id = d.Old.Id, DateIssued = DateTime.Today },
                    () => new EducationDocument { PhysicalPerson_Id = d.Phys.Id },
                    () => new AdministrativeViolation { Person_Id = d.Phys.Id },
                    () => new Presentment { OfficialPerson_Id = d.Phys.Id },
                    () => new AdministrativePrescription { Person_Id = d.Old.Id },
                };
                foreach (var make in blocking)
                {
                    var record = uow._context.Set(make().GetType()).Add(make());
                    uow.SaveChanges();
                    Assert.Throws<ApplicationException>(() => dao.ChangePersonGroup(d.Phys.Id, true));
                    // Each record is removed and saved before the next one, so every blocking kind
                    // is tested on its own.
                    uow._context.Set(record.GetType()).Remove(record);
                    uow.SaveChanges();
                }
                // This violation stays in place; it only stops the juridical person from being
                // turned into a physical one.
                MarkData.Save(uow, new AdministrativeViolation { Person_Id = d.Jur.Id });
                Assert.Throws<ApplicationException>(() => dao.ChangePersonGroup(d.Jur.Id, false));
                Assert.Equal(1, dao.GetPersonGroup(d.Phys.Id));
                // With every blocking record removed, the change succeeds.
                Assert.True(dao.ChangePersonGroup(d.Phys.Id, true));
            }
            // A new unit of work, together with AsNoTracking, makes the reads come from the
            // database instead of from entities the first unit of work still tracks.
            using (var uow = TestDatabase.Open())
            {
                var dao = new PersonViewDAO(uow);
                // Every version that shares the number now reports the juridical group.
                Assert.All(dao.GetByPersonNumber(dao.GetById(physId).Number.Value), x => Assert.Equal("ЮЛ", x.PersonGroupName));
                // After the change, the row with the same id reads as a JuridicalPerson and keeps
                // NameForFssp.
                Assert.Equal(nameForFssp, uow.DbSet<JuridicalPerson>().AsNoTracking().Single(x => x.Id == physId).NameForFssp);
                dao.ChangePersonNumberVersion(physId, 9000000 + physId, 3, false);
                dao.ChangePersonCarStatistics(physId);
                var changed = dao.GetById(physId);
                Assert.Equal(new object[] { 9000000 + physId, 3, false }, new object[] { changed.Number, changed.Version, changed.IsActive });
                // Changing the row back to physical returns group 1 and keeps NameForFssp again.
                Assert.True(dao.ChangePersonGroup(physId, false));
                Assert.Equal(1, dao.GetPersonGroup(physId));
                Assert.Equal(nameForFssp, uow.DbSet<PhysicalPerson>().AsNoTracking().Single(x => x.Id == physId).NameForFssp);

                dao.DeleteAndCommit(changed);
                // After deletion, no person is found under the changed number.
                Assert.Empty(dao.GetByPersonNumber(changed.Number.Value));
            }
        }

        [Fact]
        public void SummaryCountsThePersonsCarsOnTheDate()
        {
            using (var uow = TestDatabase.Open())
            {
                var d = Seed(uow);
                var dao = new PersonViewDAO(uow);
                var summary = dao.GetSummury(d.Phys.Number, DateTime.Today);
                // The summary for the person number on today's date expects 2 cars in total, 1
                // with a check-up and 2 without a GRZ.
                Assert.Equal(new[] { 2, 1, 2 }, new[] { summary.Count, summary.WithCheckup, summary.WithoutGRZ });
                Assert.Equal(2, dao.GetSummuryPayment(d.Phys.Number, DateTime.Today).Count);
                // A date two days back gives no cars.
                Assert.Equal(0, dao.GetSummury(d.Phys.Number, DateTime.Today.AddDays(-2)).Count);
                // The juridical person owns no cars, and its duty residue is 0.
                Assert.Equal(0, dao.GetSummuryPayment(d.Jur.Number, DateTime.Today).DutyResidue);
            }
        }

        [Fact]
        public void CarReportsCountRegisteredCars()
        {
            using (var uow = TestDatabase.Open())
            {
                var d = Seed(uow);
                var okato = d.Phys.OkatoCode;
                // The OKATO code filter uses Phys's OkatoCode, which is the tail of the surname
                // set in Seed.
                var row = new CarByOkatoPhysicalReportDAO(uow).GetReport(d.Insp.Id, DateTime.Today, okato).First();
                Assert.Equal(new[] { d.Phys.Name, "Регион, Город", okato }, new[] { row.PersonName, row.Address, row.OkatoCode });
                // Without an inspectorate the report gives two rows for this OKATO code, one of
                // them with the SVR "АВ 123".
                var rows = new CarByOkatoPhysicalReportDAO(uow).GetReport(null, DateTime.Today, okato);
                Assert.Equal(2, rows.Count);
                Assert.Contains(rows, x => x.Svr == "АВ 123");
                Assert.Single(new CarByOkatoWithFailedCheckupReportDAO(uow).GetReport(d.Insp.Id, null, DateTime.Today, okato));
                Assert.Single(new CarByOkatoWithFailedCheckupReportDAO(uow).GetReport(null, null, DateTime.Today, okato));

                var carName = uow.DbSet<CarName>().Find(d.Mark.CarName_Id).Name;
                // Filtered by the physical group "ФЛ" and the seeded activity name, the car name
                // counts 2 cars.
                Assert.Equal(2, new CarNameReportDAO(uow).GetReport(d.Insp.Id, DateTime.Today, "ФЛ", d.Activity.Name).Single().Count);
                Assert.Contains(new CarNameReportDAO(uow).GetReport(null, DateTime.Today, null, null), x => x.CarName == carName && x.Count == 2);
                // The juridical group "ЮЛ" owns no cars in this seed, so the report is empty.
                Assert.Empty(new CarNameReportDAO(uow).GetReport(d.Insp.Id, DateTime.Today, "ЮЛ", null));
                var mark = new MarkReportDAO(uow);
                Assert.Equal(d.Mark.Name, mark.GetReport(d.Insp.Id, DateTime.Today, "ФЛ", null).Single().Mark);
                Assert.Contains(mark.GetReport(null, DateTime.Today, null, d.Activity.Name), x => x.Mark == d.Mark.Name);
                // The list of person types includes "ЮЛ", the group name used in the group-change
                // test.
                Assert.Contains("ЮЛ", mark.GetPersonTypeList());
            }
        }
    }
}
