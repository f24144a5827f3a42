/*
 * Tests the tax-inspectorate export of machine records from start to finish. Helpers build
 * physical-owner and juridical-owner rows, and a loader preset with inspectorate details and
 * per-row region and mark-group dictionaries. An export wrapper reads back the written XML and the
 * error log. The tests check the file name rules, the windows-1251 XML body, the log or the zipped
 * payload in automatic mode, the database records of sent rows that a later run compares against,
 * the static dictionary builders and the day log. Each loader writes into its own unique temp
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.Core.Data;
using Xunit;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class ImnsLoaderTests
    {
        /// <summary>
        /// Static counter shared by every test in the class; each Physical call with no id, and the
        /// dictionary test, pre-increments it, so each new row gets a fresh id, operation id and
        /// VIN.
        /// </summary>
        private static long _id = 7000000;
        private static readonly DateTime Day = new DateTime(2020, 3, 4);

        /// <summary>
        /// Builds a physical-owner row whose Id, Car_Id, Number and Operation_Id all share one
        /// value. Passing 0 draws the next counter value. Passing an existing id rebuilds the same
        /// machine, so a later export can be compared with an earlier send.
        /// </summary>
        private static CarImnsView Physical(long id = 0)
        {
            id = id == 0 ? ++_id : id;
            return new CarImnsView
            {
                Id = id, Car_Id = id, Number = id, Operation_Id = id, OperationType_Id = 8, CarName = "Трактор", Mark = "МТЗ-82", CarType2018 = "1",
                VIN = "VIN" + id, IssueYear = 2010, EnginePowerLS = 100, EnginePowerKW = 73.5m, CurrentPsm = "ВЕ 123456", CurrentPsmDate = Day,
                IssuedGrz = "1234 АВ 28", GrzIssueDate = Day, IssuedSvr = "СВ 123456", SvrIssueDate = Day, RegistrationDate = Day,
                IsPhysical = true, PersonName = "Петров Пётр Петрович", Surname = "Петров", Firstname = "Пётр", Middlename = "Петрович",
                BirthDate = new DateTime(1980, 1, 2), CitizenshipCode = 643, IdentityDocumentTypeCode = 21, IdentityDocumentNumber = "10 12 345678",
                IdentityDocumentIssueDate = new DateTime(2005, 6, 7), IdentityDocumentIssued = "ОВД", ZipCode = "675000", City = "Благовещенск", Street = "Ленина", HouseNumber = "1"
            };
        }

        /// <summary>
        /// Starts from a physical row and switches it to a juridical owner; the kpp parameter lets
        /// a test pass a value that fails the format check, as the automatic test does with "12".
        /// </summary>
        private static CarImnsView Juridical(string kpp = "280101001", long id = 0)
        {
            var row = Physical(id);
            row.IsPhysical = false;
            row.PersonName = "ООО Ромашка";
            row.Inn = "2801123456";
            row.Kpp = kpp;
            row.Ogrn = "1022800000123";
            return row;
        }

        /// <summary>
        /// inspectorateKPP carries surrounding spaces, and the expected file names show it trimmed.
        /// Both dictionaries are keyed by row Id, so every row passed must have a distinct Id or
        /// ToDictionary throws.
        /// </summary>
        private static ImnsLoader Loader(params CarImnsView[] cars)
        {
            return new ImnsLoader
            {
                carList = cars.ToList(), folder = Path.Combine(Path.GetTempPath(), TestDatabase.Unique("imns")), informationType = "S", isLogTxt = true,
                imns = new Imns { ImnsCode = "2801", ImnsName = "ИФНС по г. Благовещенску" }, inspectorateINN = "2801000001", inspectorateKPP = " 280101001 ",
                inspectorateOGRN = "1022800000001", inspectorateLongPrintName = "Гостехнадзор", inspectorSurname = "Иванов", inspectorFirstname = "Иван",
                inspectorMiddlename = "Иванович", inspectorFullName = "Иванов Иван Иванович", TemplateFolder = AppDomain.CurrentDomain.BaseDirectory,
                dictCarRegionCode = cars.ToDictionary(x => x.Id, x => 28), dictCarMarkGroup = cars.ToDictionary(x => x.Id, x => MarkGroupConsts.Tractor)
            };
        }

        /// <summary>
        /// Returns the error log text, or null when the export added no file to files; xml gets the
        /// written file decoded as windows-1251, or null if nothing exists at the path. Single()
        /// needs the caller to pass an empty dictionary.
        /// </summary>
        private static string Export(ImnsLoader loader, Dictionary<string, string> files, out string fileName, out string xml)
        {
            loader.PrintReportImnsXml_2017(ref files, out var path, out fileName, out var zip, out var errors);
            xml = File.Exists(path) ? Encoding.GetEncoding(1251).GetString(File.ReadAllBytes(path)) : null;
            return files.Count == 0 ? null : File.ReadAllText(files.Keys.Single());
        }

        /// <summary>
        /// Reads only the first zip entry, checks that its name is the file name plus .xml, then
        /// decodes it as windows-1251.
        /// </summary>
        private static string Unzip(byte[] zip, string fileName)
        {
            using (var stream = new ZipInputStream(new MemoryStream(zip)))
            {
                Assert.Equal(fileName + ".xml", stream.GetNextEntry().Name);
                return new StreamReader(stream, Encoding.GetEncoding(1251)).ReadToEnd();
            }
        }

        [Fact]
        public void ManualExportWritesValidatedXmlAndTheErrorFile()
        {
            var wrong = Physical();
            wrong.IssueYear = 1900;
            var loader = Loader(Physical(), Juridical(), wrong);
            loader.imnsFileNumber = 3;
            var files = new Dictionary<string, string>();
            // With the default numbered name, the method returns the next file number: 3 goes into
            // the name as _03, and 4 comes back.
            Assert.Equal(4, loader.PrintReportImnsXml_2017(ref files, out var path, out var fileName, out var zip, out var errors));

            // Default name: fixed prefix, inspectorate code, INN directly followed by the trimmed
            // KPP, today's date and the two-digit file number.
            Assert.Equal(string.Format("VO_GTNTS_2801_2801000001280101001_{0:yyyyMMdd}_03", DateTime.Now), fileName);
            // The XML goes into a per-day subfolder of the loader folder, named dd.MM.yyyy.
            Assert.Equal(string.Format(@"{0}\{1:dd.MM.yyyy}\{2}.xml", loader.folder, DateTime.Now, fileName), path);
            var bytes = File.ReadAllBytes(path);
            var xml = Encoding.GetEncoding(1251).GetString(bytes);
            Assert.Contains("encoding=\"windows-1251\"", xml);
            Assert.Contains("Петров", xml);
            // Three documents for three rows show that the row failing the year check is still
            // written; its error only reaches the log.
            Assert.Equal(3, xml.Split(new[] { "<Документ " }, StringSplitOptions.None).Length - 1);
            // A physical owner gives СведФЛ, a juridical one СведЮЛ.
            Assert.Equal(2, xml.Split(new[] { "<СведФЛ " }, StringSplitOptions.None).Length - 1);
            Assert.Contains("<СведЮЛ НаимОрг=\"ООО Ромашка\" ИННЮЛ=\"2801123456\" КПП=\"280101001\"", xml);
            // Region code 28 comes from dictCarRegionCode as preset in Loader.
            Assert.Contains("<АдрКЛАДР Индекс=\"675000\" КодРегион=\"28\"", xml);
            // Manual mode produces no zip bytes.
            Assert.Null(zip);

            // The log sits beside the XML with a .txt extension and is the only entry added to
            // files.
            var log = File.ReadAllText(path.Replace(".xml", ".txt"));
            Assert.Equal(path.Replace(".xml", ".txt"), files.Keys.Single());
            Assert.Contains("Год выпуска должен быть больше или равен 1920г.", log);
            // The extra XSD check section appears only when schema validation finds errors, as the
            // missing-VIN test shows.
            Assert.DoesNotContain("ДОПОЛНИТЕЛЬНАЯ ПРОВЕРКА", log);
        }

        [Fact]
        public void AutomaticExportZipsAndRecordsRowsThenSendsOnlyChanges()
        {
            var a = Physical();
            // Stored without spaces, so the assertion below checks the formatting the export
            // applies.
            a.IdentityDocumentNumber = "1012345678";
            // "12" fails the KPP format check, which automatic mode reports in the errors bytes
            // instead of a log file.
            var b = Juridical("12");
            var loader = Loader(a, b);
            loader.isAuto = true;
            var files = new Dictionary<string, string>();
            loader.PrintReportImnsXml_2017(ref files, out var path, out var fileName, out var zip, out var errors);
            // In automatic mode the file name is the loader's requestId, not the built pattern.
            Assert.Equal(loader.requestId, fileName);
            var first = Unzip(zip, fileName);
            // ТипДок 0 marks first-time records; the second run below expects 1 for an edit.
            Assert.Contains("ТипДок=\"0\"", first);
            // A ten-digit passport number goes out with its spaces.
            Assert.Contains("СерНомДок=\"10 12 345678\"", first);
            Assert.Contains("\"КПП\" не соответствует формату", Encoding.UTF8.GetString(errors));
            // No XML is left on disk in automatic mode; the content exists only in the zip bytes.
            Assert.False(File.Exists(path));
            using (var uow = TestDatabase.Open())
            {
                // Both rows, including the one with the bad KPP, are recorded with the file name,
                // as non-edits, confirm status 0 and a linked document; the next run compares
                // against these records.
                var sent = uow.DbSet<SendItemImns>().Where(x => x.Operation_Id == a.Operation_Id || x.Operation_Id == b.Operation_Id).ToList();
                Assert.Equal(2, sent.Count);
                Assert.All(sent, x => Assert.True(x.FileName == fileName && x.RecordEditType == false && x.ConfirmStatus == 0 && x.Document_Id != null));
            }

            // The unchanged row is skipped, the changed one goes as an edit.
            var changed = Juridical("12", b.Id);
            // Same id as b, so the loader finds b's earlier record and sees the mark change.
            changed.Mark = "Т-150";
            // Rebuilt with a's id and identical fields, including the spaceless document number,
            // so nothing differs from what was recorded.
            var same = Physical(a.Id);
            same.IdentityDocumentNumber = "1012345678";
            loader = Loader(same, changed);
            loader.isAuto = true;
            loader.PrintReportImnsXml_2017(ref files, out path, out fileName, out zip, out errors);
            var xml = Unzip(zip, fileName);
            Assert.Contains("ТипДок=\"1\"", xml);
            Assert.Contains("Т-150", xml);
            // The old mark is absent, which shows that unchanged row a was left out.
            Assert.DoesNotContain("МТЗ-82", xml);
            using (var uow = TestDatabase.Open())
            {
                var edit = new DAL.Common.SendItemImnsDAO(uow).GetItemByOperationIdAndStealingId(b.Operation_Id, null);
                // The edit record keeps the old mark in Mark and the new one in Mark_New, and
                // points at the new file.
                Assert.True(edit.RecordEditType == true && edit.Mark == "МТЗ-82" && edit.Mark_New == "Т-150" && edit.FileName == fileName);
            }

            loader = Loader(same);
            loader.isAuto = true;
            // With only the unchanged row there is nothing to send, so the export throws.
            var error = Assert.Throws<ApplicationException>(() => loader.PrintReportImnsXml_2017(ref files, out path, out fileName, out zip, out errors));
            Assert.Contains("Нет новых машин для отправки!", ExceptionHelper.GetFullMessage(error));
        }

        [Fact]
        public void FileNameComesFromResultNameTemplateGuidOrNumber()
        {
            var files = new Dictionary<string, string>();
            // Builds an empty loader with file number 5, applies the tweak, checks the returned
            // number (5 unless given) and returns the file name.
            string Name(Action<ImnsLoader> set, int number = 5)
            {
                var loader = Loader();
                loader.imnsFileNumber = 5;
                set(loader);
                Assert.Equal(number, loader.PrintReportImnsXml_2017(ref files, out var path, out var fileName, out var zip, out var errors));
                return fileName;
            }
            var date = string.Format("{0:yyyyMMdd}", DateTime.Now);
            // resultFileName takes precedence over the template.
            Assert.Equal("Итог", Name(x => { x.resultFileName = "Итог"; x.imnsFileName_2016 = "{НОМЕР}"; }));
            // Placeholders are replaced by inspectorate code, INN, trimmed KPP, date and the
            // zero-padded number.
            Assert.Equal("2801_2801000001_280101001_" + date + "_05", Name(x => { x.imnsFileName_2016 = "{КОД}_{ИНН}_{КПП}_{ДАТА}_{НОМЕР}"; }));
            // With useGuid the number placeholder becomes a 36-character GUID.
            Assert.Matches("^N[0-9a-f-]{36}$", Name(x => { x.imnsFileName_2016 = "N{НОМЕР}"; x.useGuid = true; }));
            Assert.Matches("^VO_GTNTS_2801_2801000001280101001_" + date + "_[0-9a-f-]{36}$", Name(x => x.useGuid = true));
            // Only the default name with a numbered suffix returns the next number, 6.
            Assert.Equal("VO_GTNTS_2801_2801000001280101001_" + date + "_05", Name(x => { }, 6));
            // An INN of one space makes the template resolve to an empty name, which is rejected.
            var error = Assert.Throws<ApplicationException>(() => Name(x => { x.imnsFileName_2016 = "{ИНН}"; x.inspectorateINN = " "; }));
            Assert.Contains("Пустое имя файла", ExceptionHelper.GetFullMessage(error));
        }

        [Fact]
        public void DictionariesGiveRegionCodeAndTopMarkGroup()
        {
            var name = TestDatabase.Unique("Регион");
            MarkGroup tractor, road;
            using (var uow = TestDatabase.Open())
            {
                // An inactive region shares the name but has code 99; the expected 28 shows that
                // only the active one is used.
                uow.DbSet<Region>().Add(new Region { Name = name, Code = 99, IsActive = false });
                uow.DbSet<Region>().Add(new Region { Name = name, Code = 28, IsActive = true });
                tractor = MarkData.Group(uow, MarkGroupConsts.Tractor, false);
                tractor = MarkData.Group(uow, tractor.Id, true, 3);
                road = MarkData.Group(uow, MarkGroupConsts.RoadBuilding);
                // Adds the two groups as level-1 children of Main only when they are absent, so
                // repeated runs against the same database don't clash on ids.
                foreach (var id in new[] { MarkGroupConsts.SelfPropelled, MarkGroupConsts.SemiTrailer })
                    if (uow.DbSet<MarkGroup>().Find(id) == null)
                        uow.DbSet<MarkGroup>().Add(new MarkGroup { Id = id, Name = "Группа " + id, ParentMarkGroup_Id = MarkGroupConsts.Main, GroupLevel = 1 });
                uow.SaveChanges();
            }
            var cars = new[] { tractor.Id, road.Id, MarkGroupConsts.SemiTrailer }.Select(x => new CarImnsView { Id = ++_id, MarkGroup_Id = x, Region = name }).ToList();
            // A row with no region and no mark group; both dictionaries leave it out, hence the
            // counts of 3.
            cars.Add(new CarImnsView { Id = ++_id });

            var regions = ImnsLoader.GetDictCarRegionCodeForImns(cars);
            Assert.Equal(new[] { 28, 28, 28 }, cars.Take(3).Select(x => regions[x.Id]));
            Assert.Equal(3, regions.Count);
            var groups = ImnsLoader.GetDictCarMarkGroupForImns(cars);
            // The nested tractor group maps up to Tractor, road building maps to Main, and a
            // level-1 group maps to itself.
            Assert.Equal(new[] { MarkGroupConsts.Tractor, MarkGroupConsts.Main, MarkGroupConsts.SemiTrailer }, cars.Take(3).Select(x => groups[x.Id]));
            Assert.Equal(3, groups.Count);
        }

        [Fact]
        public void LoggerAppendsDatedLineToTheDayFile()
        {
            var text = TestDatabase.Unique("Запись");
            ImnsLoader.ImnsLogger(text);
            // The log path is built from the startup folder with year, month and day subfolders
            // and a dated file name.
            var file = string.Format("{0}/IMNS_LOG/{1:yyyy}/{1:MM}/{1:dd}/Log_{1:yyyy_MM_dd}.txt", Application.StartupPath, DateTime.Now);
            // The newest line is a bracketed dd.MM.yyyy HH:mm:ss stamp, a colon and the text.
            Assert.Matches(@"\[\d\d\.\d\d\.\d{4} \d\d:\d\d:\d\d\]: " + text + "$", File.ReadAllLines(file).Last());
        }

        [Fact]
        public void MissingVinTakesDefaultWhenAskedElseSchemaReportsIt()
        {
            var row = Physical();
            row.VIN = null;
            var files = new Dictionary<string, string>();
            // With no VIN, the log names the missing ИденНом attribute and adds the XSD validation
            // section.
            var log = Export(Loader(row), files, out var fileName, out var xml);
            Assert.Contains("\"ИденНом\"", log);
            Assert.Contains("ДОПОЛНИТЕЛЬНАЯ ПРОВЕРКА XML ДОКУМЕНТА НА СООТВЕТСТВИЕ XSD СХЕМЕ", log);
            Assert.Contains("Ошибка валидации", log);

            var loader = Loader(row);
            // With this flag a default value fills ИденНом, so no log file is produced and Export
            // returns null.
            loader.fillIdenNomWithDefaultValue = true;
            Assert.Null(Export(loader, new Dictionary<string, string>(), out fileName, out xml));
            Assert.Contains("ИденНом=\"ОТСУТСТВУЕТ\"", xml);
        }
    }
}
