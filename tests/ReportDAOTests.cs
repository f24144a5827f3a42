/*
 * Tests the report DAOs against the shared test database: report files, report templates with
 * their cells and files, registers (reporting periods of a template), per-inspectorate access, and
 * the cell values that inspectorates submit. Add saves each row at once so its generated Id can be
 * used by the rows that follow, and Register builds a register from a period and a month start.
 * Template files go through SMEV exchange; SendFile's ref path argument receives the reference
 * that is later stored and read back. One test runs SendWithoutExchange in a separate AppDomain
 * whose configuration has no exchange settings, to get the "not configured" errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;

#pragma warning disable 618

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class ReportDAOTests
    {
        /// <summary>
        /// SaveChanges runs on every call, so the returned entity already carries its
        /// database-generated Id.
        /// </summary>
        private static T Add<T>(DAL.Common.UnitOfWork uow, T entity) where T : class
        {
            uow.DbSet<T>().Add(entity);
            uow.SaveChanges();
            return entity;
        }

        /// <summary>
        /// The period is stored as its int value, and BeginDate is the first day of the given
        /// month. ReportDelivered stays null unless passed.
        /// </summary>
        private static ReportRegister Register(DAL.Common.UnitOfWork uow, long templateId, ReportPeriod period, int year, int month, bool? delivered = null)
        {
            return Add(uow, new ReportRegister { ReportTemplate_Id = templateId, PeriodType = (int)period, BeginDate = new DateTime(year, month, 1), ReportDelivered = delivered });
        }

        // Runs in a domain whose configuration names no exchange folder.
        private static void SendWithoutExchange()
        {
            // No unit of work is needed because only SendFile is called here.
            var dao = new ReportTemplateDAO(null);
            string error, path = "form.xlsx";
            // Both SendFile overloads are run, and each result and error plus the final path are
            // joined into one string so the test can compare everything at once. A path that is
            // still "form.xlsx" shows it was not replaced after the failure.
            var result = dao.SendFile(ref path, out error) + error + "|" + dao.SendFile(new byte[] { 1 }, ref path, out error) + error + "|" + path;
            // The callback runs in the other domain, so its result is returned through that
            // domain's data slot and read by the caller with GetData.
            AppDomain.CurrentDomain.SetData("result", result);
        }

        [Fact]
        public void ReportFilesAreFoundByUserAndByInspector()
        {
            using (var uow = TestDatabase.Open())
            {
                var inspector = Add(uow, new Inspector());
                string one = TestDatabase.Unique("u"), two = TestDatabase.Unique("u");
                Add(uow, new Report { IdReportForUser = one, NameFile = "a", DateReport = DateTime.Now });
                Add(uow, new Report { IdReportForUser = two, NameFile = "b", DateReport = DateTime.Now });
                Add(uow, new Report { IdReportForUser = two, NameFile = "c", DateReport = DateTime.Now });
                // Names d0 to d5 are dated now minus 0.5, 1.5, … 5.5 days, so newest-first order
                // equals the list order.
                var names = Enumerable.Range(0, 6).Select(day => "d" + day).ToList();
                foreach (var name in names)
                    Add(uow, new Report { Inspector_Id = inspector.Id, NameFile = name, DateReport = DateTime.Now.AddDays(-names.IndexOf(name) - 0.5) });
                var dao = new ReportDAO(uow);

                Assert.Equal("a", dao.GetByIdForUser(one).NameFile);
                Assert.Equal("c", dao.GetByIdForUserAndName(two, "c").NameFile);
                Assert.Equal(2, dao.GetListByIdForUser(two).Count);
                // The expected order shows that GetByInspectorId returns the newest reports first.
                Assert.Equal(names, dao.GetByInspectorId(inspector.Id).Select(x => x.NameFile));
                Assert.Equal(names.Take(5), dao.GetByInspectorIdTake5(inspector.Id).Select(x => x.NameFile));
                // Only d0 (0.5 days old) and d1 (1.5 days old) fall within the last 2 days. d2 is
                // 2.5 days old.
                Assert.Equal(names.Take(2), dao.GetInLastDaysByInspectorId(inspector.Id, 2).Select(x => x.NameFile));
            }
        }

        [Fact]
        public void TemplateCellsAndFilesAreSavedAndFilesGoThroughTheExchange()
        {
            // A local file with known bytes, used to check that the exchange returns exactly what
            // was sent.
            var local = Path.Combine(Path.GetTempPath(), TestDatabase.Unique("template") + ".xlsx");
            File.WriteAllBytes(local, new byte[] { 1, 2, 3 });
            using (var uow = TestDatabase.Open())
            {
                var template = Add(uow, new ReportTemplate());
                var dao = new ReportTemplateDAO(uow);
                string error, path = local, second = "form.docx";
                // After the call, path holds the value stored below as FilePath for template type
                // 1 and later read back by GetReportTemplatePath.
                Assert.True(dao.SendFile(ref path, out error));
                Assert.True(dao.SendFile(new byte[] { 4, 5 }, ref second, out error));
                // The reference that replaces the name keeps the .docx extension.
                Assert.EndsWith(".docx", second);

                // SaveExcel and SaveFile take a list to add and a list to remove. This call only
                // adds.
                dao.SaveExcel(Enumerable.Range(0, 2).Select(x => new ReportTemplateExcel { ReportTemplate_Id = template.Id }).ToList(), new List<ReportTemplateExcel>());
                dao.SaveFile(new List<ReportTemplateFile> { new ReportTemplateFile { ReportTemplate_Id = template.Id, TemplateType = 1, FilePath = path },
                    new ReportTemplateFile { ReportTemplate_Id = template.Id, TemplateType = 2, FilePath = second } }, new List<ReportTemplateFile>());
                // The test commits here explicitly before reading through other DAOs.
                uow.SaveChanges();
                var reports = new ReportInspectorateDAO(uow);
                // Five readers over cells and files of one template must each see the two rows
                // just saved.
                Assert.Equal(new[] { 2, 2, 2, 2, 2 }, new[] { new ReportTemplateExcelDAO(uow).GetByTemplateId(template.Id).Count, reports.GetReportTemplateExcels(template.Id).Count,
                    new ReportRegisterDAO(uow).GetTemplateExcel(template.Id).Count, new ReportTemplateFileDAO(uow).GetByTemplateId(template.Id).Count, reports.GetReportTemplateFiles(template.Id).Count });

                var stream = new MemoryStream();
                string extension;
                // Type 1 is the .xlsx file sent first, so the stream receives bytes 1, 2, 3 and
                // the extension comes back as ".xlsx".
                Assert.True(new ReportRegisterDAO(uow).GetReportTemplatePath(template.Id, 1, stream, out error, out extension));
                Assert.Equal(new byte[] { 1, 2, 3 }, stream.ToArray());
                Assert.Equal(".xlsx", extension);

                // The second list removes one of the two cells, leaving one.
                dao.SaveExcel(new List<ReportTemplateExcel>(), dao.GetExcels(template.Id).Take(1).ToList());
                // Removing the type 2 file leaves only the type 1 file.
                dao.SaveFile(new List<ReportTemplateFile>(), dao.GetFiles(template.Id).Where(x => x.TemplateType == 2).ToList());
                uow.SaveChanges();
                Assert.Single(dao.GetExcels(template.Id));
                Assert.Equal(1, dao.GetFiles(template.Id).Single().TemplateType);
            }
            File.Delete(local);
        }

        [Fact]
        public void UnknownReferenceOrUnconfiguredExchangeGivesFalseAndTheError()
        {
            using (var uow = TestDatabase.Open())
            {
                var template = Add(uow, new ReportTemplate());
                // This FilePath is not a reference the exchange knows, so fetching it must fail.
                Add(uow, new ReportTemplateFile { ReportTemplate_Id = template.Id, TemplateType = 1, FilePath = "missing.xlsx" });
                string error, extension;
                var stream = new MemoryStream();
                Assert.False(new ReportRegisterDAO(uow).GetReportTemplatePath(template.Id, 1, stream, out error, out extension));
                // The error names the reference that could not be fetched.
                Assert.Contains("missing.xlsx", error);
                Assert.False(new ReportInspectorateDAO(uow).ReciveFile("missing.xlsx", out error, stream));
                Assert.NotEmpty(error);
                // A failed fetch leaves the stream empty.
                Assert.Equal(0, stream.Length);
            }
            // The new domain shares the test binaries through ApplicationBase but reads
            // "none.config", which has no exchange settings.
            var domain = AppDomain.CreateDomain("no exchange", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = "none.config" });
            try
            {
                domain.DoCallBack(SendWithoutExchange);
                // Both overloads return False with the "SMEV not configured" message, and the path
                // is left as "form.xlsx".
                Assert.Equal("FalseСМЭВ сервис не настроен|FalseСМЭВ сервис не настроен|form.xlsx", domain.GetData("result"));
            }
            finally
            {
                // Unloading in finally drops the extra domain even when the assertion fails.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void RegistersTellUseAndDeliveryOfTemplates()
        {
            using (var uow = TestDatabase.Open())
            {
                // There are three cases: open has a delivered register, closed has an undelivered
                // one, and unused has none.
                var open = Add(uow, new ReportTemplate { AccessForUsers = true });
                var closed = Add(uow, new ReportTemplate { AccessForUsers = false });
                var unused = Add(uow, new ReportTemplate());
                Register(uow, open.Id, ReportPeriod.Month, 2024, 1, true);
                Register(uow, closed.Id, ReportPeriod.Month, 2024, 1);
                var templates = new ReportTemplateDAO(uow);
                var registers = new ReportRegisterDAO(uow);

                var accessible = templates.GetAccessibleReportTemplates().Select(x => x.Id).ToList();
                Assert.Contains(open.Id, accessible);
                Assert.DoesNotContain(closed.Id, accessible);
                Assert.Contains(open.Id, registers.GetReportTemplates().Select(x => x.Id));
                var all = new[] { open, closed, unused };
                // GetReportRegister and IsReportExist are true for any template with a register,
                // whether or not it was delivered.
                Assert.Equal(new[] { true, true, false }, all.Select(x => templates.GetReportRegister(x.Id)));
                Assert.Equal(new[] { true, true, false }, all.Select(x => registers.IsReportExist(x.Id)));
                // The state and "was passed" checks are true only for a template whose register
                // has ReportDelivered = true.
                Assert.Equal(new[] { true, false, false }, all.Select(x => templates.GetReportRegisterState(x.Id)));
                Assert.Equal(new[] { true, false, false }, all.Select(x => registers.IsReportWasPassed(x.Id)));
            }
        }

        [Fact]
        public void PeriodsUsedByOtherEntriesOfTheTemplateAreListedButNotItsOwn()
        {
            using (var uow = TestDatabase.Open())
            {
                var template = Add(uow, new ReportTemplate());
                // Registers are March and May 2024, June 2023, a quarter starting April 2024, and
                // a year 2024. The 2023 month must never show up for 2024.
                Register(uow, template.Id, ReportPeriod.Month, 2024, 3);
                var may = Register(uow, template.Id, ReportPeriod.Month, 2024, 5);
                Register(uow, template.Id, ReportPeriod.Month, 2023, 6);
                var quarter = Register(uow, template.Id, ReportPeriod.Quarter, 2024, 4);
                var year = Register(uow, template.Id, ReportPeriod.Year, 2024, 1);
                var dao = new ReportRegisterDAO(uow);

                // Excluding the May entry being edited leaves only March.
                Assert.Equal(new[] { 3 }, dao.GetCollectionUsedMonths(2024, template.Id, may.Id));
                // Id 0 matches no entry, so nothing is excluded and both 2024 months are returned.
                Assert.Equal(new[] { 3, 5 }, dao.GetCollectionUsedMonths(2024, template.Id, 0).OrderBy(x => x));
                Assert.Equal(new[] { 4 }, dao.GetCollectionUsedQuarters(2024, template.Id, 0));
                // The only quarter is the excluded one, so nothing is in use.
                Assert.Empty(dao.GetCollectionUsedQuarters(2024, template.Id, quarter.Id));
                Assert.True(dao.GetYearReportExist(2024, template.Id, 0));
                // Excluding the year entry itself means no other 2024 year report exists.
                Assert.False(dao.GetYearReportExist(2024, template.Id, year.Id));
            }
        }

        [Fact]
        public void AccessIsGrantedAndWithdrawingRemovesTheRow()
        {
            // Current.Inspectorate_Id is shared state that this test changes, so its value is kept
            // and restored at the end.
            var inspectorateId = Current.Inspectorate_Id;
            using (var uow = TestDatabase.Open())
            {
                var inspectorate = Add(uow, new Inspectorate { Name = TestDatabase.Unique("И") });
                var register = Register(uow, Add(uow, new ReportTemplate()).Id, ReportPeriod.Year, 2024, 1);
                var dao = new ReportRegisterDAO(uow);
                var access = new ReportRegisterAccessDAO(uow);
                Current.Inspectorate_Id = inspectorate.Id;
                Assert.Contains(inspectorate.Id, dao.GetAllInspectorates().Select(x => x.Id));

                // true grants access by adding a row for the register and inspectorate.
                dao.SaveInspectoratesAccess(new ReportRegisterAccess { ReportRegister_Id = register.Id, Inspectorate_Id = inspectorate.Id }, true);
                uow.SaveChanges();
                Assert.True(access.IsAccessToReportExist(register.Id, inspectorate.Id));
                Assert.True(new ReportInspectorateDAO(uow).GetAccessState(register.Id));

                // Passing the row read back with false removes it, and both access checks then
                // turn false.
                dao.SaveInspectoratesAccess(dao.GetInspectoratesWithAcess(register.Id).Single(), false);
                uow.SaveChanges();
                Assert.False(access.IsAccessToReportExist(register.Id, inspectorate.Id));
                Assert.False(new ReportInspectorateDAO(uow).GetAccessState(register.Id));
            }
            Current.Inspectorate_Id = inspectorateId;
        }

        [Fact]
        public void InspectorateReportsCellsAndSumsAreRead()
        {
            using (var uow = TestDatabase.Open())
            {
                var one = Add(uow, new Inspectorate { Name = TestDatabase.Unique("И") });
                var two = Add(uow, new Inspectorate { Name = TestDatabase.Unique("И") });
                var template = Add(uow, new ReportTemplate());
                var cell = Add(uow, new ReportTemplateExcel { ReportTemplate_Id = template.Id });
                // There are three monthly registers (January to March 2024) and a year register
                // with no reports.
                var months = Enumerable.Range(1, 3).Select(m => Register(uow, template.Id, ReportPeriod.Month, 2024, m)).ToList();
                var empty = Register(uow, template.Id, ReportPeriod.Year, 2024, 1);
                var dao = new ReportInspectorateDAO(uow);
                var reports = new List<ReportInspectorate>();
                // Values 1, 2, 4 and 8 are powers of two, so every sum below shows exactly which
                // reports it covered: inspectorate one has 1 in January, 2 in February and 4 in
                // March, and inspectorate two has 8 in February.
                foreach (var r in new[] { new { M = 0, I = one, V = 1 }, new { M = 1, I = one, V = 2 }, new { M = 2, I = one, V = 4 }, new { M = 1, I = two, V = 8 } })
                {
                    var report = Add(uow, new ReportInspectorate { ReportRegister_Id = months[r.M].Id, Inspectorate_Id = r.I.Id });
                    dao.SaveReportExcel(new List<ReportInspectorateExcel> { new ReportInspectorateExcel { ReportInspectorate_Id = report.Id, ReportTemplateExcel_Id = cell.Id, Value = r.V } });
                    reports.Add(report);
                }
                uow.SaveChanges();
                var february = months[1].Id;
                var cells = new ReportInspectorateExcelDAO(uow);
                var registers = new ReportRegisterDAO(uow);
                Func<IEnumerable<ReportInspectorateExcel>, decimal?> sum = x => x.Sum(c => c.Value);

                // February holds one's 2 and two's 8, which gives 10.
                Assert.Equal(10, dao.Get(new ReportInspectorateQueryParam { ReportRegister_Id = february }).Sum(x => sum(x.ReportInspectorateExcel)));
                Assert.Equal(2, dao.GetReportInspectorateByReportRegisterId(february).Count);
                // The year register has no inspectorate reports.
                Assert.Equal(new[] { true, false }, new[] { february, empty.Id }.Select(dao.IsReportExist));
                // Inspectorate two reported only in February.
                Assert.Equal(new[] { true, false }, new[] { february, months[0].Id }.Select(x => dao.IsReportForInspectorateExist(x, two.Id)));
                Assert.Equal(new[] { true, false }, new[] { february, months[0].Id }.Select(x => registers.GetReportInspectorateExist(x, two.Id)));
                Assert.Equal(new[] { true, false }, new[] { february, empty.Id }.Select(registers.GetReportInspectorate));
                // reports[1] is inspectorate one's February report, worth 2.
                Assert.Equal(2, sum(dao.GetReportInspectorateExcels(reports[1].Id)));
                Assert.Equal(2, sum(cells.GetByReportInspectorateId(reports[1].Id)));
                Assert.Equal(10, sum(cells.GetByReportRegisterId(february)));
                Assert.Equal(10, sum(registers.GetInspectorateExcels(february)));
                Assert.Contains(two.Name, registers.GetInspectorateExcels(february).Select(x => x.ReportInspectorate.Inspectorate.Name));

                // All offices from January, or one office from month on without the report edited.
                Assert.Equal(11, sum(cells.GetReportInspectorateExcelsSum(template.Id, new DateTime(2024, 2, 10))));
                // January and February from both inspectorates give 1 + 2 + 8 = 11. March begins
                // after 10 February and is left out.
                Assert.Equal(11, sum(registers.GetReportInspectorateExcelsSum(template.Id, new DateTime(2024, 2, 10))));
                // For inspectorate one from month 1 to 1 March, excluding reports[2] (March, 4),
                // the sum is 1 + 2 = 3.
                Assert.Equal(3, sum(cells.GetReportInspectorateExcelsSum(one.Id, template.Id, reports[2].Id, 1, new DateTime(2024, 3, 1))));
                // For inspectorate one from month 2, excluding reports[0] (January, 1), the sum is
                // 2 + 4 = 6.
                Assert.Equal(6, sum(dao.GetReportInspectorateExcelsSum(one.Id, template.Id, reports[0].Id, 2, new DateTime(2024, 3, 1))));

                string error;
                // A REPLY file is sent directly through the exchange helper, and the reference it
                // returns must come back through ReciveFile with the same byte.
                var reply = new SMEVFileTransferHelper().SendFile(new byte[] { 7 }, "file", ".xlsx", null, EnumFileModelType.REPLY, out error);
                var stream = new MemoryStream();
                Assert.True(dao.ReciveFile(reply, out error, stream));
                Assert.Equal(new byte[] { 7 }, stream.ToArray());
            }
        }
    }
}
