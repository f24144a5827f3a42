/*
 * Checks the statistics behind the analytical panel for March 2024. It covers the cache rows of
 * AnalyticalPanelDAO, the stored AnalyticalData rows, and the counts both DAOs compute over cars,
 * operations, checkups, licences, violations, payments and prescriptions. Each test builds its own
 * inspectorates, owners and marks through MarkData and the Owner helper. It then asserts exact
 * counts for inspectorate a and looks up b's row among all inspectorates. Rows dated in February
 * or April sit beside the March rows, and the counts leave them out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.UTM;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using Xunit;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class AnalyticalPanelDAOTests
    {
        /// <summary>
        /// March 2024 is the period for every count; Start and End are both midnight dates.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 3, 1), End = new DateTime(2024, 3, 31);

        private static DateTime March(int day) => new DateTime(2024, 3, day);

        /// <summary>
        /// Gives each owner a new region, the inspectorate and an optional activity type, then
        /// saves it. The car test passes activity 6 for its two legal persons.
        /// </summary>
        private static Person Owner(UnitOfWork uow, Person person, Inspectorate inspectorate, long? activity = null)
        {
            person.Region_Id = MarkData.Save(uow, new Region { Name = TestDatabase.Unique("Регион") }).Id;
            person.Inspectorate_Id = inspectorate.Id;
            person.ActivityType_Id = activity;
            return MarkData.Save(uow, person);
        }

        [Fact]
        public void PanelCacheAndStoredDataAreSavedAndRead()
        {
            using (var uow = TestDatabase.Open())
            {
                var dao = new AnalyticalPanelDAO(uow);
                string section = TestDatabase.Unique("Раздел"), type = TestDatabase.Unique("Тип");
                // Two cache rows share a section but differ in TypeOfValue, so the section query
                // returns both and the type query returns one.
                dao.Save(new List<DataForAnalyticalPanel>
                {
                    new DataForAnalyticalPanel { Section = section, TypeOfValue = type, Value = "10" },
                    new DataForAnalyticalPanel { Section = section, TypeOfValue = "Другой", Value = "20" }
                });
                Assert.Equal(new[] { "10", "20" }, dao.GetCacheDataByCategory(section).Select(x => x.Value).OrderBy(x => x));
                Assert.Equal("10", dao.GetCacheDataByTypeOfValue(type).Single().Value);
                // DeleteAll clears the cache, after which the section query is empty.
                dao.DeleteAll();
                Assert.Empty(dao.GetCacheDataByCategory(section));

                var inspectorate = MarkData.Inspectorate(uow);
                // Each Data value is written as Type/PeriodType, so the results show which row
                // matched.
                foreach (var x in new[] { (1, 2), (3, 2), (1, 1) })
                    MarkData.Save(uow, new AnalyticalData { Type = x.Item1, PeriodType = (byte)x.Item2, Inspectorate_Id = inspectorate.Id, Data = x.Item1 + "/" + x.Item2 });
                var data = new AnalyticalDataDAO(uow);
                // Type 3 with period 2 exists, while type 3 with period 1 does not and gives null.
                // Period 2 alone matches the rows of types 1 and 3.
                Assert.Equal("3/2", data.GetByTypeAndPeriodAndInspectorateId(3, 2, inspectorate.Id).Data);
                Assert.Null(data.GetByTypeAndPeriodAndInspectorateId(3, 1, inspectorate.Id));
                Assert.Equal(new[] { "1/2", "3/2" }, data.GetByTypeAndPeriodAndInspectorateId(2, inspectorate.Id).Select(x => x.Data).OrderBy(x => x));
            }
        }

        [Fact]
        public void CarStatisticsCountCarsOperationsAndCheckupsOfThePeriod()
        {
            using (var uow = TestDatabase.Open())
            {
                // Adds activity types until the one with Id 6 exists, at most six times, because
                // the legal owners below use Id 6.
                for (var i = 0; i < 6 && uow.DbSet<ActivityType>().Find(6L) == null; i++)
                    MarkData.Save(uow, new ActivityType { Name = "Вид" });
                Inspectorate a = MarkData.Inspectorate(uow), b = MarkData.Inspectorate(uow);
                var tractor = MarkData.Mark(uow, MarkData.CarName(uow, MarkData.Group(uow, MarkGroupConsts.Tractor), a), a);
                // The trailer's model name sits two levels below its machine group.
                var trailerGroup = MarkData.Group(uow, MarkData.Group(uow, MarkGroupConsts.Trailer, false).Id, true, 3);
                var trailer = MarkData.Mark(uow, MarkData.CarName(uow, trailerGroup, a), a);
                Person physical = Owner(uow, new PhysicalPerson { Surname = "Иванов" }, a), juridical = Owner(uow, new JuridicalPerson { Name = "Колхоз" }, a, 6),
                    farm = Owner(uow, new JuridicalPerson { Name = "Совхоз" }, a, 6);

                // Every car gets one operation with deregistration reason 3. It is type 8 on the
                // registration date unless another type and date are passed.
                Car AddCar(Inspectorate insp, Mark mark, Person owner, int year, DateTime registered, bool archive = false,
                    int operationType = 8, DateTime? operationDate = null, string discardSvr = null)
                {
                    var car = MarkData.Save(uow, new Car { Inspectorate_Id = insp.Id, Mark_Id = mark.Id, Person_Id = owner.Id, IssueYear = year, RegistrationDate = registered, IsArchive = archive });
                    MarkData.Save(uow, new Operation { Car_Id = car.Id, OperationType_Id = operationType, OperationDate = operationDate ?? registered, DiscardSvr = discardSvr, DeregistrationReason_Id = 3 });
                    return car;
                }
                // Inspectorate a gets 2010 tractors registered on 5 March, 7 March and 5 April,
                // and a 2015 trailer of 6 March with a DiscardSvr. It also gets two archived cars
                // whose type-14 operations fall on 15 March and 10 February. Inspectorate b gets
                // one tractor of 8 March.
                var first = AddCar(a, tractor, juridical, 2010, March(5));
                AddCar(a, trailer, farm, 2015, March(6), discardSvr: "АА123456");
                var third = AddCar(a, tractor, physical, 2010, March(7));
                AddCar(a, tractor, physical, 2010, new DateTime(2024, 4, 5));
                AddCar(a, tractor, physical, 2000, new DateTime(2020, 1, 1), true, 14, March(15));
                AddCar(a, trailer, physical, 2001, new DateTime(2020, 1, 1), true, 14, new DateTime(2024, 2, 10));
                AddCar(b, tractor, physical, 2012, March(8));
                // The first car has two checkups in March; the third car's checkup on 2 April
                // falls after End.
                foreach (var x in new[] { (first, March(20)), (first, March(21)), (third, new DateTime(2024, 4, 2)) })
                    MarkData.Save(uow, new Checkup { Car_Id = x.Item1.Id, CheckupDate = x.Item2 });

                var dao = new AnalyticalPanelDAO(uow);
                var groups = dao.GetAccountingCarsAndOwnersByGroups(a.Id, End).OrderBy(x => x.PersonGroup_Id).ToList();
                // Physical persons own one counted car, the tractor of 7 March, because the April
                // car is after End and the others are archived. Each legal person owns one car
                // with activity 6, and the two come back as separate rows.
                Assert.Equal(new[] { "1  1", "2 6 1", "2 6 1" }, groups.Select(x => x.PersonGroup_Id + " " + x.ActivityType_Id + " " + x.TotalCount));
                var apk = dao.GetCarsAndEnterprisesInApk(a.Id, End).Single();
                // The first car and the trailer belong to activity-6 owners, 2 of the 3 counted
                // cars. Both enterprises have activity 6.
                Assert.Equal(new[] { 2, 3, 2, 2 }, new[] { apk.CarsApkCount, apk.TotalCarsCount, apk.EnterprisesApkCount, apk.EnterprisesTotalCount });
                // A null inspectorate takes every inspectorate.
                Assert.Equal(1, dao.GetAccountingCarsAndOwnersByGroups(null, End).Single(x => x.Inspectorate_Id == b.Id).TotalCount);

                var regs = dao.GetRegistrationByGroups(Start, End);
                var old = dao.GetRegistrationOldByGroups(Start, End).Single(x => x.Inspectorate_Id == a.Id);
                var current = regs.Single(x => x.Inspectorate_Id == a.Id);
                // Current March registrations in a are the two tractors. The trailer of 6 March,
                // which has a DiscardSvr, is counted only among the old registrations.
                Assert.Equal(new[] { 2, 0, 0 }, new[] { current.TractorCount, current.TrailerCount, current.OtherCount });
                Assert.Equal(new[] { 0, 1, 0 }, new[] { old.TractorCount, old.TrailerCount, old.OtherCount });
                Assert.Equal(1, regs.Single(x => x.Inspectorate_Id == b.Id).TractorCount);
                // An inspectorate with no such registrations is listed with zeros.
                Assert.Equal(0, dao.GetRegistrationOldByGroups(Start, End).Single(x => x.Inspectorate_Id == b.Id).TractorCount);
                // End minus 30 days is 1 March, so b's tractor of 8 March drops out, yet b keeps a
                // row with zero.
                Assert.Equal(0, dao.GetRegistrationByGroups(Start, End.AddDays(-30)).Single(x => x.Inspectorate_Id == b.Id).TractorCount);

                // Only the archived tractor's type-14 operation of 15 March is in the period. The
                // type-8 operations also carry reason 3 but are not counted, and the February one
                // is too early.
                var deregistered = dao.GetDeregistrationInformation(a.Id, Start, End).Single();
                Assert.Equal("3 2000 1", deregistered.DeregistrationReason_Id + " " + deregistered.IssueYear + " " + deregistered.CarCount);
                // Issue years leave out the archived cars and the April car. Group 2 has two
                // tractors of 2010, and group 3 has the trailer of 2015.
                Assert.Equal(new[] { "2 2010 2", "3 2015 1" }, dao.GetIssueYearsByGroups(a.Id, End).OrderBy(x => x.MarkGroup_Id).Select(x => x.MarkGroup_Id + " " + x.IssueYear + " " + x.CarCount));
                // The two March checkups of the first car give one row.
                Assert.Single(dao.GetChekupsDetailed(a.Id, Start, End));

                var data = new AnalyticalDataDAO(uow);
                var byGroup = data.GetDataOnCarByGroup(Start, End, a.Id).Single();
                // Unlike GetRegistrationByGroups, this query counts the trailer of 6 March.
                Assert.Equal(new[] { 2, 1, 0 }, new[] { byGroup.TractorCount, byGroup.TrailerCount, byGroup.AgriculturalCount });
                var plan = data.GetDataCheckupExecutionPlan(Start, End, a.Id).Single();
                // The first car is the only car checked in March, and its two checkups give a
                // CheckupCount of 1.
                Assert.Equal(new[] { 3, 1 }, new[] { plan.PlanCount, plan.CheckupCount });
                // Rows outside the period are not counted.
                var month = data.GetDataCarRegistrationAndDeregistration(a.Id, Start, End).Single();
                // March has three registrations in a (the first car, the trailer and the third
                // car) and one deregistration, the archived tractor of 15 March.
                Assert.Equal(new[] { 2024, 3, 3, 1 }, new[] { month.Year, month.Month, month.RegistrationCount, month.DeregistrationCount });
            }
        }

        [Fact]
        public void PersonStatisticsCountLicencesViolationsPaymentsAndPrescriptionsOfThePeriod()
        {
            using (var uow = TestDatabase.Open())
            {
                Inspectorate a = MarkData.Inspectorate(uow), b = MarkData.Inspectorate(uow);
                Person p = Owner(uow, new PhysicalPerson { Surname = "Петров" }, a), r = Owner(uow, new PhysicalPerson { Surname = "Сидоров" }, a),
                    j = Owner(uow, new JuridicalPerson { Name = "Завод" }, a), q = Owner(uow, new PhysicalPerson { Surname = "Орлов" }, b);

                // p holds a March licence and one valid until 2030. r's licence ended in 2015, and
                // q's belongs to b.
                foreach (var x in new (Person, Inspectorate, DateTime, DateTime?)[] { (p, a, March(5), null), (p, a, new DateTime(2019, 1, 1), new DateTime(2030, 1, 1)),
                    (r, a, new DateTime(2010, 1, 1), new DateTime(2015, 1, 1)), (q, b, March(10), null) })
                    MarkData.Save(uow, new Utm { Person_Id = x.Item1.Id, Inspectorate_Id = x.Item2.Id, IssueDate = x.Item3, EndDate = x.Item4 });
                var dao = new AnalyticalPanelDAO(uow);
                var drivers = dao.GetDriversInfoDetailed(End);
                // At End, p counts once despite two licences and r not at all, so each
                // inspectorate has one driver.
                Assert.Equal(new[] { 1, 1 }, new[] { drivers.Single(x => x.Inspectorate_Id == a.Id).DriverCount, drivers.Single(x => x.Inspectorate_Id == b.Id).DriverCount });
                // Only p's licence of 5 March was issued in the period.
                Assert.Equal(1, dao.GetIssuedUtmCount(a.Id, Start, End).Single().CertificateCount);
                Assert.Equal(2, dao.GetIssuedUtmCount(null, Start, End).Count(x => x.Inspectorate_Id == a.Id || x.Inspectorate_Id == b.Id));

                // These rows set only a person, and q's rows are counted under b. For type 1 and
                // 8.22, p and r are two offenders with 500 + 300 + 200 = 1000, since p's April
                // fine falls outside March.
                foreach (var x in new[] { (p, 1, "8.22", ProtocolSolutionConsts.ConsideredInIGTN, 500, March(10)), (p, 1, "8.22", ProtocolSolutionConsts.ConsideredInIGTN, 300, March(12)),
                    (r, 1, "8.22", ProtocolSolutionConsts.ConsideredInIGTN, 200, March(15)), (j, 2, "ч.1 ст.19.5", ProtocolSolutionConsts.SubmittedToCourt, 10000, March(20)),
                    (p, 1, "8.22", ProtocolSolutionConsts.ConsideredInIGTN, 700, new DateTime(2024, 4, 10)), (q, 1, "8.22", ProtocolSolutionConsts.ConsideredInIGTN, 100, March(11)),
                    (j, 2, "ч.1 ст.19.5", ProtocolSolutionConsts.ConsideredInIGTN, 50, March(20)) })
                    MarkData.Save(uow, new AdministrativeViolation { Person_Id = x.Item1.Id, TypePerson_Id = x.Item2, ArticleViolations = x.Item3, ProtocolSolution_Id = x.Item4, Sum = x.Item5, ViolationDate = x.Item6 });
                // In call order; the combination (2, "ч.1 ст.19.5", considered) is not asked for.
                Assert.Equal(new[] { "1 8.22 1 2 1000", "2 ч.1 ст.19.5 2 1 10000" }, dao.GetOffendersAndSums(a.Id, Start, End)
                    .Select(x => $"{x.TypePerson_Id} {x.ArticleViolations} {x.ProtocolSolution_Id} {x.OffenderCount} {x.Sum:0}"));
                // With a null inspectorate, b gets its own row holding q's 100.
                Assert.Equal(100, dao.GetOffendersAndSums(null, Start, End).Single(x => x.Inspectorate_Id == b.Id).Sum);
                var violations = new AnalyticalDataDAO(uow).GetDataAdministrativeViolation(a.Id, Start, End).Single();
                // All five March violations of a count here, including the 50 of the combination
                // left out of the sums above.
                Assert.Equal(new[] { 2024, 3, 5 }, new[] { violations.Year, violations.Month, violations.ViolationCount });

                // Each payment hangs on an operation of the given type and date. q's payment
                // belongs to b, and p's April one falls after End.
                foreach (var x in new[] { (p, 8, March(5), 1000), (p, 8, March(5), 500), (j, 14, March(6), 300), (p, 8, new DateTime(2024, 4, 10), 200), (q, 8, March(5), 900) })
                {
                    var operation = MarkData.Save(uow, new Operation { Person_Id = x.Item1.Id, OperationType_Id = x.Item2, OperationDate = x.Item3 });
                    MarkData.Save(uow, new PaymentDocument { Person_Id = x.Item1.Id, Operation_Id = operation.Id, Sum = x.Item4 });
                }
                // Type 8 gives p's two March payments, 1000 + 500 = 1500, and type 14 gives j's
                // 300.
                Assert.Equal(new[] { "8 2 1500", "14 1 300" }, dao.GetPaymentsByOperations(a.Id, Start, End).OrderBy(x => x.OperationType_Id)
                    .Select(x => $"{x.OperationType_Id} {x.PaymentCount} {x.Sum:0}"));

                foreach (var x in new[] { (p, March(10)), (j, March(11)), (p, new DateTime(2024, 4, 1)), (q, March(10)) })
                    MarkData.Save(uow, new AdministrativePrescription { Person_Id = x.Item1.Id, PrescriptionDate = x.Item2 });
                // p on 10 March and j on 11 March fall in the period for a; p's April prescription
                // does not.
                Assert.Equal(2, dao.GetPrescriptionsInformation(a.Id, Start, End).Single().PrescriptionCount);
                Assert.Equal(1, dao.GetPrescriptionsInformation(null, Start, End).Single(x => x.Inspectorate_Id == b.Id).PrescriptionCount);
            }
        }
    }
}
