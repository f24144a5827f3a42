/*
 * Builds one XML file of vehicle and owner records from a list of CarImnsView rows, checks each
 * value on the way, and either writes the file to disk or returns it zipped in memory. The caller
 * sets the public fields, fills dictCarRegionCode and dictCarMarkGroup with the two static Get
 * helpers, then calls PrintReportImnsXml_2017. That method names the file, sorts the rows, maps
 * each row into a ФайлДокумент and serializes the whole Файл. Data problems are gathered into one
 * result string instead of being thrown. In auto mode each sent row is also stored as a
 * SendItemImns, so later runs can skip it or send it as an edit.
 */
namespace IS.DaldeNia.DAL.NSI
{
    using ICSharpCode.SharpZipLib.Zip;
    using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.DAL.Common;
    using IS.DaldeNia.Platform.Core.Data;
    using IS.DaldeNia.Platform.DAL.Common;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// The export is set up entirely through public fields. A run rewrites several of them:
    /// carList, folder, inspectorateKPP, imnsFileNumber and requestId. Their values after
    /// PrintReportImnsXml_2017 can therefore differ from the values the caller set, and a second
    /// call on the same instance starts from the changed values.
    /// </summary>
    public class ImnsLoader
    {
        /// <summary>
        /// Rows to export, one document per row. The export re-sorts this list in place. It also
        /// writes into the rows: IssuedGrz when deleteSpaceGRZ is set, the engine power fields when
        /// IsCorrectingPower is set, and a new Document_Id for each row that is sent.
        /// </summary>
        public List<CarImnsView> carList;
        /// <summary>
        /// Root folder for the output. When it is blank, the export fills it with a Temp path for
        /// today's date under the application folder. Each run then writes into a subfolder of it
        /// named after the run date in dd.MM.yyyy form.
        /// </summary>
        public string folder;
        public bool archive;
        public bool trailers;
        /// <summary>
        /// Supplies ImnsCode, which goes into the file name and the КодНО element, and ImnsName,
        /// which goes into НаимНО. Every naming branch except resultFileName, the auto branch and a
        /// template without {КОД} reads ImnsCode.
        /// </summary>
        public Imns imns;
        /// <summary>
        /// Compared by text with the names of ФайлТипИнф.A, S and AD. A matching value is written
        /// as the ТипИнф attribute. Any other value, including null, leaves the attribute out, and
        /// the ГодСвед block is then filled as if the type were S.
        /// </summary>
        public string informationType;
        /// <summary>
        /// CheckDate rejects any date on or before 01.01.1900.
        /// </summary>
        private static DateTime MINDATE = new DateTime(1900, 1, 1); 
        /// <summary>
        /// When set, the export generates one Guid and uses it where the sequential file number
        /// would otherwise go. It then takes the {НОМЕР} placeholder or the last part of the
        /// generated name, and imnsFileNumber is left unchanged.
        /// </summary>
        public bool useGuid;
        /// <summary>
        /// Passed unchanged to every LogOrShowException call and copied to Xml2017Helper.IsLogTxt.
        /// It selects how each data problem is reported, while the message text is also collected
        /// in result.
        /// </summary>
        public bool isLogTxt;
        /// <summary>
        /// Outside auto mode, marks every document as a correction (ТипДок Item1), whatever each
        /// row's own IsErrorCorrected flag says.
        /// </summary>
        public bool isCorrecting;
        /// <summary>
        /// Used only when the information type resolves to S. It picks the year written to ГодСвед,
        /// and a year before 2000 is reported as an error.
        /// </summary>
        public DateTime? endDate;
        /// <summary>
        /// The inspectorate fields fill the sender block ИдОтпр and two file-name placeholders.
        /// inspectorateKPP is trimmed at the start of the export, so it must not be null when the
        /// export runs.
        /// </summary>
        public string inspectorateINN;
        public string inspectorateKPP;
        public string inspectorateLongPrintName;
        public string inspectorateOGRN;
        public string inspectorFirstname;
        public string inspectorFullName;
        public string inspectorMiddlename;
        public string inspectorSurname;
        /// <summary>
        /// Maps CarImnsView.Id to a numeric region code, as built by GetDictCarRegionCodeForImns. A
        /// row without an entry gets no КодРегион in its address. The dictionary itself must be set
        /// before a run that contains physical-person owners.
        /// </summary>
        public Dictionary<long, int> dictCarRegionCode;
        /// <summary>
        /// Maps CarImnsView.Id to a top-level mark group id, as built by
        /// GetDictCarMarkGroupForImns. Every row is looked up here, and a missing entry is reported
        /// as an unfilled mark group.
        /// </summary>
        public Dictionary<long, long> dictCarMarkGroup;
        /// <summary>
        /// When set, one engine power value is derived from the other before the power checks run:
        /// kilowatts from horsepower when horsepower is positive, otherwise horsepower from
        /// kilowatts. The derived value is also written back to the row.
        /// </summary>
        public bool IsCorrectingPower;
        /// <summary>
        /// Patterns for the identity document codes whose series and number have a fixed shape;
        /// CheckIdentity applies them with Regex.IsMatch. Most patterns end with $ but have no ^,
        /// so the shape must reach the end of the text while leading characters are not checked.
        /// The code 1 pattern has no anchor at all and may match anywhere in the text.
        /// </summary>
        private static readonly Dictionary<int, string> IdentityDocumentCode = new Dictionary<int, string>
        {
            { 
                1,
                "[IVXLC1УХЛС]{1}-[А-Я]{2} [0-9]{6}"
            },
            { 
                7,
                "([А-Я]{2} [0-9]{6,7})$"
            },
            { 
                18,
                "([А-Я]{2}-[0-9]{3} [0-9]{7})$"
            },
            { 
                21,
                "([0-9]{2} [0-9]{2} [0-9]{6})$"
            },
            { 
                24,
                "([А-Я]{2} [0-9]{7})$"
            },
            { 
                26,
                "([А-Я]{2} [0-9]{6,7})$"
            },
            { 
                27,
                "([А-Я]{2} [0-9]{6,7})$"
            }
        };
        /// <summary>
        /// File name template. {НОМЕР}, {ДАТА}, {ИНН}, {КПП} and {КОД} are replaced by the file
        /// number or Guid, the run date as yyyyMMdd, the inspectorate INN and KPP, and the IMNS
        /// code. It is used only when resultFileName is blank.
        /// </summary>
        public string imnsFileName_2016;
        /// <summary>
        /// Sequence number for generated names. It is formatted with at least two digits, so 7
        /// becomes "07" and 123 stays "123". Only the default VO_GTNTS naming branch advances it,
        /// and its value after the run is what PrintReportImnsXml_2017 returns.
        /// </summary>
        public int imnsFileNumber;
        /// <summary>
        /// When set, every space is removed from each row's IssuedGrz before export, and a null
        /// IssuedGrz becomes an empty string. The plate is then cut by fixed positions, and only
        /// when it is 8 characters long.
        /// </summary>
        public bool deleteSpaceGRZ;
        /// <summary>
        /// Lets a row with neither a VIN nor a work number still carry an ИденНом, using the fixed
        /// text "ОТСУТСТВУЕТ". Without it, such a row gets no ИденНом at all.
        /// </summary>
        public bool fillIdenNomWithDefaultValue;
        /// <summary>
        /// When not blank, it is used as the file name as it stands and overrides every other
        /// naming rule, including the Guid naming of auto mode.
        /// </summary>
        public string resultFileName;
        /// <summary>
        /// Base folder for the XSD used to validate the output. When it is blank, the application
        /// startup folder is used instead.
        /// </summary>
        public string TemplateFolder;
        /// <summary>
        /// Switches the export to in-memory output: the XML is zipped into byteArray and nothing is
        /// written to disk. Sent rows are tracked as SendItemImns records, and rows whose tracked
        /// data has not changed are skipped.
        /// </summary>
        public bool isAuto;
        /// <summary>
        /// Set to a new Guid by an auto-mode run that has no resultFileName or template, and used
        /// as that run's file name.
        /// </summary>
        public string requestId;

        /// <summary>
        /// Runs the export and returns imnsFileNumber as it stands after the run. The xml path,
        /// file name, zip bytes and error log bytes come back as out parameters, and error log
        /// entries are added to dictAdditionFiles. With an empty carList no file is produced, yet
        /// xmlfilePath is still set. Any failure reaches the caller as an ApplicationException that
        /// wraps the first exception.
        /// </summary>
        public int PrintReportImnsXml_2017(ref Dictionary<string, string> dictAdditionFiles, out string xmlfilePath, out string fileName, out byte[] byteArray, out byte[] byteArrayError)
        {
            int nextFileNumber;
            byteArray = null;
            byteArrayError = null;
            fileName = null;

            // The default path uses forward slashes and is stored back into folder. A later call
            // on the same instance therefore reuses the first run's date folder.
            if (string.IsNullOrWhiteSpace(this.folder))
            {
                this.folder = string.Format("{0}/{1:yyyy}/{1:MM}/{1:dd}", Application.StartupPath.Replace(@"\", @"/") + @"/Temp", DateTime.Now);
            }

            // The KPP is trimmed once here because it goes into the generated file name, the {КПП}
            // placeholder and the sender block.
            this.inspectorateKPP = this.inspectorateKPP.Trim();

            if (!Directory.Exists(this.folder))
            {
                Directory.CreateDirectory(this.folder);
            }

            bool isExportError = false;
            // Xml2017Helper.IsLogTxt is a static setting shared with other code, and every run
            // sets it from this instance's isLogTxt.
            Xml2017Helper.IsLogTxt = this.isLogTxt;
            string dateFormat = @"dd.MM.yyyy";
            string dash = string.Concat(Enumerable.Repeat(@"-", 100));
            // Placeholders 0 to 7 take the car name, mark, plate, PSM, car id, owner, owner
            // inspectorate and operation inspectorate. The filled text starts each row-level error
            // message, so the user can tell which vehicle an error belongs to.
            string stringFormatCarInfo = dash + Environment.NewLine + @"Транспортное средство: {0} {1}. " + Environment.NewLine + @"ГРЗ: {2}. " + Environment.NewLine + @"ПСМ: {3}. " + Environment.NewLine + @"Id: {4}. " + Environment.NewLine + @"Владелец: {5}. " + Environment.NewLine + @"Инспекция владельца: {6}. " + Environment.NewLine + @"Инспекция операции: {7}." + Environment.NewLine + @" ";
            string stringFormatPersonInfo = dash + Environment.NewLine + @"Владелец: {0}. " + Environment.NewLine + @"Инспекция: {1}." + Environment.NewLine;
            string stringHelper = string.Empty;
            string stringPerson = string.Empty;
            string stringGuid = string.Empty;
            // One Guid per run. It is used only for naming, so all rows of a run share it.
            if (this.useGuid)
            {
                Guid guid = Guid.NewGuid();
                stringGuid = guid.ToString();
            }
            DateTime currentDateTime = DateTime.Now;
            string datePath = string.Format("{0:" + dateFormat + "}", currentDateTime);
            try
            {
                // Naming priority: resultFileName first, then the template, then a Guid when
                // isAuto is set, then a Guid-based VO_GTNTS name, and finally a VO_GTNTS name with
                // the sequence number. Only that last branch increments imnsFileNumber, so the
                // next call gets a new number.
                if (!string.IsNullOrWhiteSpace(this.resultFileName))
                {
                    fileName = this.resultFileName; 
                }
                else if (!string.IsNullOrWhiteSpace(this.imnsFileName_2016))
                {
                    fileName = this.imnsFileName_2016;
                    if (useGuid)
                    {
                        // Replace substitutes every occurrence of a placeholder, and a placeholder
                        // missing from the template is simply left out without any error.
                        fileName = fileName.Replace("{НОМЕР}", string.Format("{0}", stringGuid));
                    }
                    else
                    {
                        fileName = fileName.Replace("{НОМЕР}", string.Format("{0:00}", this.imnsFileNumber));
                    }
                    fileName = fileName.Replace("{ДАТА}", string.Format("{0:yyyyMMdd}", currentDateTime));
                    fileName = fileName.Replace("{ИНН}", string.Format("{0}", this.inspectorateINN));
                    fileName = fileName.Replace("{КПП}", string.Format("{0}", this.inspectorateKPP));
                    fileName = fileName.Replace("{КОД}", string.Format("{0}", this.imns.ImnsCode));
                }
                else
                    if (this.isAuto)
                {
                    this.requestId = Guid.NewGuid().ToString();
                    fileName = this.requestId;
                }
                else if (this.useGuid)
                {
                    fileName = string.Format("VO_GTNTS_{0}_{1}{2}_{3:yyyyMMdd}_{4}", this.imns.ImnsCode, this.inspectorateINN, this.inspectorateKPP, currentDateTime, stringGuid);
                }
                else
                {
                    // For example, with ImnsCode "AB", INN "X", KPP "Y" and file number 3, the
                    // name is VO_GTNTS_AB_XY_ followed by the date as yyyyMMdd and then _03. INN
                    // and KPP are written next to each other with no separator.
                    fileName = string.Format("VO_GTNTS_{0}_{1}{2}_{3:yyyyMMdd}_{4:00}", this.imns.ImnsCode, this.inspectorateINN, this.inspectorateKPP, currentDateTime, this.imnsFileNumber);
                    this.imnsFileNumber++;
                }
                string result = "";
                // Only a resultFileName or template that leaves a blank name can reach this. The
                // message asks the user to fix the file name in the options.
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    throw new ApplicationException("Пустое имя файла экспорта в ФНС. Исправьте имя файла в Опциях.");
                }
                // The run date goes into the path as dd.MM.yyyy, while the file name uses
                // yyyyMMdd. The .xml and .txt extensions are added later, at the point where each
                // file is written.
                string exortDateFolder = this.folder + @"\" + datePath;
                string exportFilePath = exortDateFolder + @"\" + fileName;
                bool noFileType = false;
                if (this.deleteSpaceGRZ)
                {
                    // This runs before the plate is split into parts, so under this option a plate
                    // never splits into three space-separated parts and only the 8-character fixed
                    // cut applies.
                    this.carList.ForEach(x => x.IssuedGrz = (x.IssuedGrz != null ? x.IssuedGrz.Replace(" ", string.Empty) : string.Empty));
                }
                // With no rows, none of the branches below runs: no folder is created, nothing is
                // written, nothing is saved, and the method still returns normally.
                if (this.carList.Count > 0)
                {
                    Directory.CreateDirectory(exortDateFolder);
                    // A ternary chain turns the text into the enum. The fallback S matters only
                    // for the ГодСвед decision, because noFileType keeps the attribute out of the
                    // XML.
                    bool knownInfoType = this.informationType == ФайлТипИнф.A.ToString() || this.informationType == ФайлТипИнф.S.ToString() || this.informationType == ФайлТипИнф.AD.ToString();
                    ФайлТипИнф nodeInfoType = knownInfoType ? (this.informationType == ФайлТипИнф.A.ToString() ? ФайлТипИнф.A : (this.informationType == ФайлТипИнф.S.ToString() ? ФайлТипИнф.S : ФайлТипИнф.AD)) : ФайлТипИнф.S;
                    if (!knownInfoType)
                    {
                        noFileType = true;
                    }
                    ImnsLogger("Формирование файла"); 
                    try
                    {
                        Файл file = new Файл();
                        file.ИдФайл = fileName;
                        file.ВерсФорм = ФайлВерсФорм.Item220;
                        if (!noFileType)
                        {
                            file.ТипИнф = nodeInfoType;
                        }
                        // This first count covers every input row so that validate sees the
                        // attribute. After the loop it is overwritten with the number of documents
                        // actually built, which can be smaller in auto mode.
                        file.КолДок = this.carList.Count.ToString();
                        file.validate(@"При создании атрибутов XML файла произошла ошибка.", ref result);

                        file.ИдОтпр = new ФайлИдОтпр();
                        file.ИдОтпр.НаимОрг = this.inspectorateLongPrintName;
                        file.ИдОтпр.ИННЮЛ = this.inspectorateINN;
                        file.ИдОтпр.КПП = this.inspectorateKPP;
                        file.ИдОтпр.ОГРН = this.inspectorateOGRN;
                        file.ИдОтпр.ФИООтв = new ФИОТип();
                        file.ИдОтпр.ФИООтв.Фамилия = this.inspectorSurname;
                        file.ИдОтпр.ФИООтв.Имя = this.inspectorFirstname;
                        file.ИдОтпр.ФИООтв.Отчество = this.inspectorMiddlename;
                        // The responsible person's name passes three checks in turn:
                        // ФИОТип.validate, CheckName for forbidden characters, and the validate of
                        // the whole sender block. Each appends to result and none of them throws.
                        file.ИдОтпр.ФИООтв.validate(string.Format("Ответственное лицо: {0}.", this.inspectorFullName), ref result);
                        CheckName(file.ИдОтпр.ФИООтв, this.isLogTxt, @"ФИО отправителя", null, ref result);
                        file.ИдОтпр.validate(@"Ошибка в сведениях об отправителе.", ref result);

                        file.ОписПерСвед = new ФайлОписПерСвед();
                        file.ОписПерСвед.КНД = ФайлОписПерСведКНД.Item1110279;
                        file.ОписПерСвед.ДатаДок = string.Format("{0:" + dateFormat + "}", currentDateTime);
                        // ГодСвед is the next year after endDate when endDate falls in an earlier
                        // year than now. Otherwise it is the current year. For example, run in
                        // year Y with an endDate in Y−2, the value is Y−1. With an endDate in year
                        // Y or later, or no endDate, the value is Y.
                        if (nodeInfoType == ФайлТипИнф.S)
                        {
                            // This only logs an error, and the year is still filled
                            // in below.
                            if (this.endDate.HasValue && this.endDate.Value.Year < 2000)
                            {
                                IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(this.isLogTxt, @"Недопустимое значение реквизита ""Год, по состоянию на 1 января которого представляются сведения""", ref result);
                            }
                            file.ОписПерСвед.ГодСвед = string.Format("{0:yyyy}", (this.endDate.HasValue && (this.endDate.Value.Year < currentDateTime.Year)) ? this.endDate.Value.AddYears(1) : currentDateTime);
                        }
                        file.ОписПерСвед.КодНО = this.imns.ImnsCode;
                        file.ОписПерСвед.НаимНО = this.imns.ImnsName;
                        file.ОписПерСвед.validate(@"Ошибка в описании передаваемых сведений.", ref result);

                        // Rows are ordered by Number, then by Car_Id, then by a rank computed from
                        // the operation type. Documents for the same car therefore come out next
                        // to each other, in rank order.
                        this.carList = this.carList.OrderBy(delegate (CarImnsView item)
                        {
                            return (item.Number);
                        }).ThenBy(delegate (CarImnsView item)
                        {
                            return (item.Car_Id);
                        }).ThenBy(delegate(CarImnsView item)
                        {
                            // Ranks: operation 8 gives 11, operation 25 and the duplicate
                            // operation give 42, aggregate-without-PSM gives 44, operation 14
                            // gives 62 (65 when written off), and anything else gives 65535. A
                            // smaller rank sorts earlier within the same Number and Car_Id.
                            if (item.OperationType_Id == 8)
                            {
                                return 11;
                            }
                            else
                            {
                                if (item.OperationType_Id == 14)
                                {
                                    if (item.DeregistrationReason_Id != null && item.DeregistrationReason_Id == IS.DaldeNia.Core.Data.Consts.DeregistrationReasonConsts.WriteOff) //Отправляем снятие с утилизацией отдельно, чтобы не перепотутать с угонами
                                    {
                                        return 65;
                                    }
                                    else
                                    {
                                        return 62;
                                    }                                    
                                }
                                else
                                {
                                    if (item.OperationType_Id == 25)
                                    {
                                        return 42;
                                    }
                                    else
                                    {
                                        if (item.OperationType_Id == IS.DaldeNia.Core.Data.Consts.PlatformOperationTypeConsts.CarAggregateWithoutPsmOperation)
                                        {
                                            return 44;
                                        }
                                        else
                                        {
                                            if (item.OperationType_Id == IS.DaldeNia.Core.Data.Consts.PlatformOperationTypeConsts.CarDuplicateOperation)
                                            {
                                                return 42;
                                            }
                                            {
                                                return 65535;
                                            }
                                        }
                                    }
                                }
                            }
                        }).ToList();
                        // One unit of work serves the whole loop. In auto mode SaveCarImnsView
                        // stages SendItemImns changes in it, and these are saved together by
                        // SaveChangesWithoutCheck after the file is produced. An exception on any
                        // row skips that call.
                        using (UnitOfWork uow = new UnitOfWork(false))
                        {
                            List<ФайлДокумент> документList = new List<ФайлДокумент>();
                            for (int index = 0; index < carList.Count; index++)
                            {
                                CarImnsView item = carList[index];
                                bool recordEditType = false;
                                ФайлДокумент документ = new ФайлДокумент();
                                SendItemImns savedItem = null;
                                // Outside auto mode, a row is a correction (Item1) when it carries
                                // IsErrorCorrected or the whole run is flagged isCorrecting.
                                // Otherwise it is a primary document (Item0).
                                if (!isAuto)
                                {
                                    документ.ТипДок = (item.IsErrorCorrected == true ||
                                                        this.isCorrecting) ? ФайлДокументТипДок.Item1 : ФайлДокументТипДок.Item0;
                                }
                                else
                                {
                                    // The tracked record is found by the pair Operation_Id and
                                    // Stealing_Id, so one operation can have a separate record for
                                    // each stealing case.
                                    var carImnsViewDao = new SendItemImnsDAO(uow);
                                    savedItem = carImnsViewDao.GetItemByOperationIdAndStealingId(item.Operation_Id, item.Stealing_Id);
                                    // A row is sent as new (Item0) in two cases: nothing is
                                    // tracked yet, or the tracked record is not an edit and has
                                    // ConfirmStatus 4 or 5. recordEditType carries this decision
                                    // into SaveCarImnsView as its isNew argument.
                                    bool needNewItem = savedItem == null || (savedItem.RecordEditType != true && (savedItem.ConfirmStatus == 4 || savedItem.ConfirmStatus == 5));
                                    recordEditType = needNewItem;
                                    if (needNewItem)
                                    {
                                        документ.ТипДок = ФайлДокументТипДок.Item0;

                                    }
                                    else
                                    {
                                        var carFromView = CreateCarFromView(item);
                                        // The tracked record is compared with a fresh snapshot
                                        // built from the row. Bookkeeping fields are left out of
                                        // the comparison because the array passed in is not null.
                                        // Only a real data difference produces an Item1 edit; an
                                        // equal row produces no document and is not saved.
                                        if (ObjectsEqual(savedItem, carFromView, new string[0])) 
                                        {// Если не менялись данные коснувшиеся Машин или Лиц, то пропустить машину. Если изменились то отправлять как редактирование.
                                            continue;
                                        }
                                        else
                                        {
                                            документ.ТипДок = ФайлДокументТипДок.Item1;
                                        }
                                    }
                                }
                                // Missing plate or PSM is shown as "-" so the message stays
                                // readable. The text is built for every row, even one that turns
                                // out to have no errors.
                                stringHelper = string.Format(stringFormatCarInfo, item.CarName,
                                                                                            item.Mark,
                                                                                            string.IsNullOrEmpty(item.IssuedGrz) ? "-" : item.IssuedGrz,
                                                                                            string.IsNullOrEmpty(item.CurrentPsm) ? "-" : item.CurrentPsm,
                                                                                            item.Car_Id,
                                                                                            item.PersonName,
                                                                                            item.InspectorateCode,
                                                                                            item.OperationInspectorateCode);
                                // The owner text includes the birth date when one is known. It is
                                // used for messages about personal data, while vehicle messages
                                // use stringHelper.
                                stringPerson = string.Format(stringFormatPersonInfo, item.PersonName + " " + (item.BirthDate.HasValue ? string.Format("{0:d} г.р. ", item.BirthDate) : ""), item.InspectorateCode);
                                List<ФайлДокументВидСвед> tempVidSved = new List<ФайлДокументВидСвед>();
                                // The first matching branch wins. For example, operation 8 gives
                                // Item1 even if IsPersonVersionChanged is true, and
                                // IsPersonVersionChanged selects Item3 for any operation that is
                                // not 8, 14 or 98.
                                if (item.OperationType_Id == 8)
                                {
                                    tempVidSved.Add(ФайлДокументВидСвед.Item1);
                                }
                                else if (item.OperationType_Id == 14   
                                        || item.OperationType_Id == 98
                                    )
                                {
                                   tempVidSved.Add(ФайлДокументВидСвед.Item2);
                                }
                                else if (item.OperationType_Id == 25
                                    || item.OperationType_Id == IS.DaldeNia.Core.Data.Consts.PlatformOperationTypeConsts.CarDuplicateOperation //Нужно для дубликата СВР
                                    || item.OperationType_Id == IS.DaldeNia.Core.Data.Consts.PlatformOperationTypeConsts.CarAggregateWithoutPsmOperation  //Нужно для Сдача агрегатов без ПСМ
                                    || (item.IsPersonVersionChanged == true || item.OperationType_Id == 97))
                                {
                                    tempVidSved.Add(ФайлДокументВидСвед.Item3);
                                }
                                else
                                {
                                    // An unknown operation type stops the whole export rather than
                                    // being logged. The catch blocks below wrap it twice in
                                    // ApplicationException.
                                    throw new Exception(string.Format("Неизвестный тип операции {0}. Обязательный тэг \"ВидСвед\" отсутствует", item.OperationType_Id));
                                }

                                // Each sent row gets a new document id here, after the auto-mode
                                // comparison. This is why Document_Id is among the fields
                                // ObjectsEqual leaves out.
                                item.Document_Id = Guid.NewGuid();
                                документ.ИдДок = item.Document_Id.ToString();
                                документ.СвТС = new ФайлДокументСвТС();

                                // For ИденНом, a real VIN is preferred, then a real work number.
                                // isVinEmpty treats placeholder texts as empty after upper-casing
                                // and trimming. If both are placeholders the VIN text is kept. For
                                // example, VIN "б/н" with work number "X1" gives "X1", and VIN
                                // "б/н" with work number "отс" gives "б/н".
                                if (!string.IsNullOrWhiteSpace(item.VIN))
                                {
                                    if (!isVinEmpty(item.VIN.ToUpper().Trim()))
                                    {
                                        документ.СвТС.ИденНом = item.VIN;
                                    }
                                    else if (!string.IsNullOrWhiteSpace(item.WorkNumber))
                                    {
                                        if (!isVinEmpty(item.WorkNumber.ToUpper().Trim()))
                                        {
                                            документ.СвТС.ИденНом = item.WorkNumber;
                                        }
                                        else
                                        {
                                            документ.СвТС.ИденНом = item.VIN;
                                        }
                                    }
                                    else
                                    {
                                        документ.СвТС.ИденНом = item.VIN;
                                    }
                                }
                                else if (!string.IsNullOrWhiteSpace(item.WorkNumber))
                                {
                                    документ.СвТС.ИденНом = item.WorkNumber;
                                }
                                else if (fillIdenNomWithDefaultValue)
                                {
                                    документ.СвТС.ИденНом = "ОТСУТСТВУЕТ";
                                }
                                документ.СвТС.Марка = item.Mark;                                

                                документ.СвТС.КодВидТС = item.CarType2018;

                                // The dictionary value is the top-level group found by
                                // GetDictCarMarkGroupForImns. Any value outside the five accepted
                                // groups, and any row missing from the dictionary, is reported,
                                // but the document is still built.
                                if (this.dictCarMarkGroup.ContainsKey(item.Id)) 
                                {
                                    decimal markGroupId = this.dictCarMarkGroup[item.Id];
                                    if (!(markGroupId == IS.DaldeNia.Core.Data.Consts.MarkGroupConsts.Main 
                                        || markGroupId == IS.DaldeNia.Core.Data.Consts.MarkGroupConsts.SelfPropelled 
                                        || markGroupId == IS.DaldeNia.Core.Data.Consts.MarkGroupConsts.Tractor
                                        || markGroupId == IS.DaldeNia.Core.Data.Consts.MarkGroupConsts.Trailer
                                        || markGroupId == IS.DaldeNia.Core.Data.Consts.MarkGroupConsts.SemiTrailer))
                                    {
                                        IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(this.isLogTxt, stringHelper + " Ошибка в группе марок.", ref result);
                                    }
                                }
                                else
                                {
                                    IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(this.isLogTxt, stringHelper + @"Не заполнена группа марок.", ref result);
                                }

                                // Trailers get no power elements and no power checks. A power
                                // change date is still formatted for them below.
                                if (!item.IsTrailer)
                                {
                                    if (IsCorrectingPower)
                                    {
                                        //PowerEngineKW   значение в формате decimal, округленное до 1 знака после запятой округление по арифметическим правилам
                                        //значение должно вывестись в отчет (xml)по арифметическим правилам округленное до 1 знака после запятой
                                        if (item.EnginePowerLS != null && item.EnginePowerLS > 0) 
                                        {
                                            // Midpoints round away from zero, so 0.25 gives 0.3
                                            // and 0.35 gives 0.4.
                                            item.EnginePowerKW = Math.Round(((decimal)item.EnginePowerLS * 0.73549875m), 1, MidpointRounding.AwayFromZero);
                                        }
                                        else if (item.EnginePowerKW != null && item.EnginePowerKW > 0)
                                        {
                                            // For example, 73.5 kW divided by 0.73549875 is
                                            // 99.93219…, which is stored as 99.93 horsepower.
                                            item.EnginePowerLS = Math.Round((Math.Round((decimal)item.EnginePowerKW, 1, MidpointRounding.AwayFromZero) / 0.73549875m), 2);
                                        } 
                                    }

                                    // A horsepower value that is missing or not positive is
                                    // reported, and the МощДвигЛС element is left unspecified.
                                    if (item.EnginePowerLS != null && item.EnginePowerLS > 0)
                                    { //мощь двигателя в ЛОШ. СИЛАХ
                                        документ.СвТС.МощДвигЛСSpecified = true;
                                        документ.СвТС.МощДвигЛС = Math.Round((decimal)item.EnginePowerLS, 2);
                                    }
                                    else
                                    {
                                        IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(this.isLogTxt, stringHelper + "Не заполнена мощность двигателя (л. с.)", ref result);
                                    }
                                    if (item.EnginePowerKW != null && item.EnginePowerKW > 0)  
                                    { //мощь двигателя в киловаттах
                                        //1 лошадниная сила равна 0,73549875 киловаттam
                                        if (item.EnginePowerLS != null && Math.Round(((decimal)item.EnginePowerLS * 0.73549875m), 1) != Math.Round(((decimal)item.EnginePowerKW), 1)
                                            && Math.Round((Math.Round(((decimal)item.EnginePowerLS * 0.73549875m), 2)), 1) != Math.Round(((decimal)item.EnginePowerKW), 1))
                                        {
                                            // On a mismatch the stated kilowatts are written,
                                            // rounded to one place, and an error is logged as
                                            // well.
                                            документ.СвТС.МощДвигКВт = Math.Round(((decimal)item.EnginePowerKW), 1);

                                            IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(this.isLogTxt, string.Format("{0} Мощн. {1} Л.с, {2} кВт. Не соответствие значений \"Мощность двигателя (Л.с.)\" и \"Мощность двигателя (КВт)\".\n 1 л.с. = 0,73549875 кВт.", stringHelper, item.EnginePowerLS, Math.Round(((decimal)item.EnginePowerKW), 1)), ref result);
                                        }
                                        else 
                                        {//если косвенная проверка, попыдает корректное значение
                                            // When the values agree, the kilowatts are recomputed
                                            // from horsepower. For 100 hp with 73.6 kW stated,
                                            // 73.5 is written.
                                            документ.СвТС.МощДвигКВт = item.EnginePowerLS != null ? Math.Round(((decimal)item.EnginePowerLS * 0.73549875m), 1) : Math.Round(((decimal)item.EnginePowerKW), 1);
                                        }
                                        документ.СвТС.МощДвигКВтSpecified = true;
                                    }
                                    else
                                    {
                                        IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(this.isLogTxt, stringHelper + @"Не заполнена мощность двигателя (КВт).", ref result);
                                    }
                                }
                                
                                // A null date is formatted by string.Format as an empty string, so
                                // the date elements here and below become "" rather than being
                                // left out.
                                if (item.EnginePowerChangeDate != null)
                                {
                                    CheckDate((DateTime)item.EnginePowerChangeDate, this.isLogTxt, stringHelper + @" Дата изменения мощности", ref result);
                                }
                                документ.СвТС.ДатаМощ = string.Format("{0:" + dateFormat + "}", item.EnginePowerChangeDate);
                                // ГодВып is written only for a positive year. The year is checked
                                // as the first of January of that year, so it must not lie in the
                                // future.
                                if (item.IssueYear != null && item.IssueYear > 0) 
                                {
                                    CheckDate(new DateTime((int)item.IssueYear, 1, 1), this.isLogTxt, stringHelper + @" Дата года выпуска", ref result);
                                    if (item.IssueYear < 1920) 
                                    {
                                        IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(this.isLogTxt, stringHelper + " \nГод выпуска должен быть больше или равен 1920г.", ref result);
                                    }

                                    документ.СвТС.ГодВып = item.IssueYear.ToString();
                                }

                                // A row with a stealing date is always marked as a stealing
                                // record, with one exception: a deregistration kind (Item2) is
                                // kept. ПризнРозыск is 1 while the search is open and 0 once a
                                // return date is set.
                                if (item.StealingDate == null) //нет розыска
                                {
                                    документ.СвТС.ПризнРозыск = ФайлДокументСвТСПризнРозыск.Item0;
                                }
                                else
                                {
                                    // tempVidSved always holds exactly one element here, so index
                                    // 0 is the only kind this row has.
                                    if (tempVidSved[0] != ФайлДокументВидСвед.Item2)
                                    {
                                        tempVidSved[0] = ФайлДокументВидСвед.Item4;
                                    }
                                    if (item.ReturnDate == null)
                                    {//общий розыск
                                        документ.СвТС.ПризнРозыск = ФайлДокументСвТСПризнРозыск.Item1;
                                    }
                                    else
                                    {//розыск отменен
                                        документ.СвТС.ПризнРозыск = ФайлДокументСвТСПризнРозыск.Item0;
                                    }

                                    документ.СвТС.СвРозыск = new ФайлДокументСвТССвРозыск();
                                    if (item.StealingDate != null) 
                                    {
                                        CheckDate((DateTime)item.StealingDate, this.isLogTxt, stringHelper + @" Дата начала розыска", ref result);
                                    }
                                    документ.СвТС.СвРозыск.ДатаНачРоз = string.Format("{0:" + dateFormat + "}", item.StealingDate);
                                    if (item.ReturnDate != null) 
                                    {
                                        CheckDate((DateTime)item.ReturnDate, this.isLogTxt, stringHelper + @" Дата прекращения розыска", ref result);
                                        if (item.StealingDate != null && item.ReturnDate != null)
                                        {
                                            if (item.StealingDate > item.ReturnDate)
                                            {
                                                IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(this.isLogTxt, stringHelper + " \nДата начала розыска должнать быть меньше даты прекращения розыска", ref result);
                                            }
                                        }
                                    }
                                    документ.СвТС.СвРозыск.ДатаВозвр = string.Format("{0:" + dateFormat + "}", item.ReturnDate);
                                    документ.СвТС.СвРозыск.validate(stringHelper + @"Ошибка в сведениях о розыске.", ref result);
                                }

                                документ.СвТС.ПСМ = new ПСМТип();
                                // GetPsmTypeFromString splits the PSM text into country, series
                                // and number through its ref arguments. With a blank PSM the ПСМ
                                // element stays empty but is still validated below.
                                if (!string.IsNullOrWhiteSpace(item.CurrentPsm))
                                {
                                    string replacedString = string.Empty;
                                    string serialString = string.Empty;
                                    string codePsm = null;
                                    IS.DaldeNia.Core.Data.ПСМТип.GetPsmTypeFromString(item.CurrentPsm, ref codePsm, ref serialString, ref replacedString);
                                    {
                                        документ.СвТС.ПСМ.СтранаПСМ = codePsm;
                                        документ.СвТС.ПСМ.СерПСМ = serialString;
                                        документ.СвТС.ПСМ.НомПСМ = replacedString;
                                    }

                                    if (item.CurrentPsmDate != null) 
                                    {
                                        CheckDate((DateTime)item.CurrentPsmDate, this.isLogTxt, stringHelper + " Дата текущего ПСМ", ref result);
                                    }

                                    документ.СвТС.ПСМ.ДатаПСМ = string.Format("{0:" + dateFormat + "}", item.CurrentPsmDate);
                                }

                                документ.СвТС.ПСМ.validate(stringHelper + @"Ошибка в ПСМ.", ref result);

                                if (!string.IsNullOrWhiteSpace(item.PsmBefore))
                                {
                                    документ.СвТС.ПредПСМ = new ПСМТип();
                                    string numberPSm = string.Empty;
                                    string serialNumber = string.Empty;
                                    string countryPsm = null;
                                    IS.DaldeNia.Core.Data.ПСМТип.GetPsmTypeFromString(item.PsmBefore, ref countryPsm, ref serialNumber, ref numberPSm);
                                    {
                                        документ.СвТС.ПредПСМ.СтранаПСМ = countryPsm;
                                        документ.СвТС.ПредПСМ.СерПСМ = serialNumber;
                                        документ.СвТС.ПредПСМ.НомПСМ = numberPSm;
                                    }
                                    if (item.PsmBeforeDate != null)
                                    {
                                        CheckDate((DateTime)item.PsmBeforeDate, this.isLogTxt, stringHelper + @" Дата предыдущего ПСМ", ref result);
                                    }
                                    документ.СвТС.ПредПСМ.ДатаПСМ = string.Format("{0:" + dateFormat + "}", item.PsmBeforeDate);
                                    документ.СвТС.ПредПСМ.validate(string.Format("{0} Ошибка в предыдущем ПСМ {1}.", stringHelper, item.PsmBefore), ref result);
                                }

                                документ.СвТС.ГосРегЗн = new ГРЗТип();
                                // The plate is split on single spaces and used only when it has
                                // exactly three parts: number, series and region. For example,
                                // "А123ВС 77 X" splits into three parts. The previous plate below
                                // follows the same rule without the fixed-length cut.
                                if (!string.IsNullOrEmpty(item.IssuedGrz))
                                {
                                    string[] grzArr = item.IssuedGrz.Split(' ');
                                    if (grzArr.Length == 3)
                                    {
                                        документ.СвТС.ГосРегЗн.НомГРЗ = grzArr[0];
                                        документ.СвТС.ГосРегЗн.СерГРЗ = grzArr[1];
                                        документ.СвТС.ГосРегЗн.РегионГРЗ = grzArr[2];
                                    }
                                    else if (this.deleteSpaceGRZ && item.IssuedGrz.Length == 8)
                                    {
                                        документ.СвТС.ГосРегЗн.НомГРЗ = item.IssuedGrz.Substring(0, 4);
                                        документ.СвТС.ГосРегЗн.СерГРЗ = item.IssuedGrz.Substring(4, 2);
                                        документ.СвТС.ГосРегЗн.РегионГРЗ = item.IssuedGrz.Substring(6, 2);
                                    }

                                    if (item.GrzIssueDate != null) 
                                    {
                                        CheckDate((DateTime)item.GrzIssueDate, this.isLogTxt, stringHelper + @" Дата текущего ГРЗ", ref result);
                                    }

                                    документ.СвТС.ГосРегЗн.ДатаГРЗ = string.Format("{0:" + dateFormat + "}", item.GrzIssueDate);
                                }
                                документ.СвТС.ГосРегЗн.validate(stringHelper + @"Ошибка в ГРЗ.", ref result);

                                if (!string.IsNullOrEmpty(item.GrzBefore))
                                {
                                    документ.СвТС.ПредГосРегЗн = new ГРЗТип();
                                    string[] grzArr = item.GrzBefore.Split(' ');
                                    if (grzArr.Length == 3)
                                    {
                                        документ.СвТС.ПредГосРегЗн.НомГРЗ = grzArr[0];
                                        документ.СвТС.ПредГосРегЗн.СерГРЗ = grzArr[1];
                                        документ.СвТС.ПредГосРегЗн.РегионГРЗ = grzArr[2];
                                    }
                                    if (item.GrzBeforeDate != null) 
                                    {
                                        CheckDate((DateTime)item.GrzBeforeDate, this.isLogTxt, stringHelper + @" Дата предыдущего ГРЗ", ref result);
                                    }
                                    документ.СвТС.ПредГосРегЗн.ДатаГРЗ = string.Format("{0:" + dateFormat + "}", item.GrzBeforeDate);
                                    документ.СвТС.ПредГосРегЗн.validate(string.Format("{0} Ошибка в предыдущем ГРЗ {1}.", stringHelper, item.GrzBefore), ref result);
                                }

                                документ.СвТС.validate(stringHelper + @"Ошибка в сведениях о транспортном средстве.", ref result);

                                документ.СведВладТС = new ФайлДокументСведВладТС();
                                // An issue date is written only together with a non-blank document
                                // number. The previous document follows the same rule.
                                if (!string.IsNullOrWhiteSpace(item.IssuedSvr))
                                {
                                    документ.СведВладТС.СерНомРегДок = item.IssuedSvr;
                                    if (item.SvrIssueDate != null ) 
                                    {
                                        CheckDate((DateTime)item.SvrIssueDate, this.isLogTxt, stringHelper + @" Дата текущего СВР", ref result);
                                        документ.СведВладТС.ДатаВыдРегДок = string.Format("{0:" + dateFormat + "}", item.SvrIssueDate);
                                    }
                                }
                                if (!string.IsNullOrWhiteSpace(item.IssuedSvrBefore))
                                {
                                    документ.СведВладТС.СерНомПредРегДок = item.IssuedSvrBefore;
                                    if (item.SvrIssueDateBefore != null) 
                                    {
                                        CheckDate((DateTime)item.SvrIssueDateBefore, this.isLogTxt, stringHelper + @" Дата предыдущего СВР", ref result);
                                        документ.СведВладТС.ДатаВыдПредРегДок = string.Format("{0:" + dateFormat + "}", item.SvrIssueDateBefore);
                                    }
                                }
                                if (item.RegistrationDate != null) 
                                {
                                    CheckDate((DateTime)item.RegistrationDate, this.isLogTxt, stringHelper + @" Дата регистрации", ref result);                                    
                                }
                                документ.СведВладТС.ДатаРегПрав = string.Format("{0:" + dateFormat + "}", item.RegistrationDate);
                                // Only operation 14 gets ДатаПрекрПрав, and only for it is the
                                // operation date required to be on or after the registration date.
                                if (item.OperationType_Id == 14) 
                                {
                                    if (item.OperationDate != null)
                                    {
                                        CheckDate((DateTime)item.OperationDate, this.isLogTxt, stringHelper + @" Дата снятия с учета", ref result);
                                        if (item.OperationDate != null && item.RegistrationDate != null)
                                        {
                                            if (item.OperationDate < item.RegistrationDate)
                                            {
                                                IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(this.isLogTxt, stringHelper + " \nДата снятия с учета должна быть больше или равна дате регистрации машины", ref result);
                                            }
                                        }
                                    }
                                    документ.СведВладТС.ДатаПрекрПрав = string.Format("{0:" + dateFormat + "}", item.OperationDate);
                                }
                                документ.СведВладТС.validate(string.Format("Ошибка в сведениях о владельце {0}.", stringHelper), ref result);

                                // An individual owner fills ФайлДокументСведВладТССведФЛ. Any
                                // other owner fills ФайлДокументСведВладТССведЮЛ below. Spaces are
                                // removed from the INN.
                                if (item.IsPhysical)
                                {
                                    документ.СведВладТС.Item = new ФайлДокументСведВладТССведФЛ();
                                    if (!string.IsNullOrEmpty(item.Inn))
                                    {
                                        ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).ИННФЛ = item.Inn.Replace(" ", "");
                                    }
                                    if (item.BirthDate != null)
                                    {
                                        CheckDate((DateTime)item.BirthDate, this.isLogTxt, stringPerson + @" Дата рождения", ref result);
                                        if (item.RegistrationDate != null && item.BirthDate != null)
                                        {
                                            if (item.BirthDate > item.RegistrationDate)
                                            {
                                                IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(this.isLogTxt, stringHelper + " \nДата рождения должна быть меньше даты регистрации машины", ref result);
                                            }
                                        }
                                        ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).ДатаРожд = string.Format("{0:" + dateFormat + "}", item.BirthDate);
                                    }
                                    // ПризнГражд is 1 only when IsForeign is true. The citizenship
                                    // code is padded to three digits, so 4 becomes "004". A null
                                    // code formats as an empty string.
                                    if (item.IsForeign != null && (bool)item.IsForeign)
                                    {
                                        ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).ПризнГражд = ФайлДокументСведВладТССведФЛПризнГражд.Item1;
                                    }
                                    else
                                    {
                                        ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).ПризнГражд = ФайлДокументСведВладТССведФЛПризнГражд.Item0;
                                    }
                                    ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).Гражд = string.Format("{0:000}", item.CitizenshipCode);
                                    ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).АдрРФТекст = item.PersonAddress;
                                    ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).ФИО = new ФИОТип();
                                    ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).ФИО.Фамилия = item.Surname;
                                    ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).ФИО.Имя = item.Firstname;
                                    ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).ФИО.Отчество = item.Middlename;
                                    ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).ФИО.validate(stringPerson, ref result);
                                    // The surname check uses stringHelper, while the other checks
                                    // for this owner use stringPerson.
                                    CheckName(((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).ФИО, this.isLogTxt, stringHelper + @" ФИО владельца", item, ref result);

                  #region Идентификация документа
                                    // A one-digit code gets a leading zero, so 1 becomes "01" and
                                    // 21 stays "21". A null code formats as an empty string, which
                                    // has length 0 and so stays empty.
                                    string cod = (item.IdentityDocumentTypeCode.ToString().Length != 1 ? item.IdentityDocumentTypeCode.ToString() : ("0" + item.IdentityDocumentTypeCode.ToString()));

                                    if (item.IdentityDocumentTypeCode == 21 && item.IdentityDocumentIssueDate < new DateTime(1997, 10, 1))
                                    {
                                        IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(this.isLogTxt, @"" + stringPerson + ", Паспорт: " + item.IdentityDocumentNumber + ". Дата выдачи паспорта должна быть больше 01.10.1997г. ", ref result);
                                    }
                                    // The issue date minus 13 years and 10 months must not be
                                    // earlier than the birth date. For example, a birth date one
                                    // month after that point is reported. With no issue date,
                                    // iddate is null, the comparison is false and nothing is
                                    // reported.
                                    if (item.IdentityDocumentTypeCode == 21 && item.BirthDate != null)
                                    {
                                        DateTime? iddate = item.IdentityDocumentIssueDate != null ? item.IdentityDocumentIssueDate.Value.AddYears(-13).AddMonths(-10) : (DateTime?)null;
                                        if (iddate < item.BirthDate)
                                        {
                                            IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(this.isLogTxt,
                                                string.Format("{0}, дата выдачи: {1:d} \n" + "Разница между датой рождения и датой выдачи паспорта должна быть не меньше 13 лет и 10 месяцев ", stringPerson, item.IdentityDocumentIssueDate), ref result);
                                        }
                                    }

                                    ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).УдЛичнФЛ = new УдЛичнФЛТип();
                                    string identityDocumentNumber = item.IdentityDocumentNumber;
                                    // код вида документа
                                    if (cod == 21.ToString() &&
                                        !string.IsNullOrEmpty(item.IdentityDocumentNumber) &&
                                        item.IdentityDocumentNumber.Replace(" ", "").Length == 10)
                                    {
                                        // вставка пробелов между серией и номером
                                        identityDocumentNumber = item.IdentityDocumentNumber.Replace(" ", "");
                                        // The space at position 4 is inserted first, so that
                                        // position 2 still refers to the original string:
                                        // "1234567890" becomes "1234 567890", then "12 34 567890",
                                        // which is the form the code-21 pattern expects. The
                                        // reformatted number is sent and checked, while the row
                                        // keeps the number as the view gives it for tracking.
                                        identityDocumentNumber = identityDocumentNumber.Insert(4, " ");
                                        identityDocumentNumber = identityDocumentNumber.Insert(2, " ");
                                    }
                                    ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).УдЛичнФЛ.КодВидДок = cod;
                                    ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).УдЛичнФЛ.СерНомДок = identityDocumentNumber;
                                    
                                    // проверка на соответствие серии документа
                                    if (item.IdentityDocumentTypeCode != null && !string.IsNullOrEmpty(identityDocumentNumber))
                                    {
                                        // The check runs on the reformatted number. For example,
                                        // "1234567890" with code 21 has become "12 34 567890",
                                        // which the code-21 pattern matches.
                                        if (!CheckIdentity(item.IdentityDocumentTypeCode.Value, identityDocumentNumber))
                                        {
                                            // The message depends on whether the code has a
                                            // pattern. A code with no pattern is reported as
                                            // missing from the document-type directory; this
                                            // includes a digit-only code whose number has no
                                            // digit. A code that has a pattern gets a template
                                            // mismatch message.
                                            if (!IdentityDocumentCode.Keys.ToList<int>().Contains(item.IdentityDocumentTypeCode.Value))
                                            {
                                                IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(this.isLogTxt, stringHelper + @" Код вида документа, удостоверяющего личность не соответствует справочнику ФНС ""Виды документов, удостоверяющих личность"" (СПДУЛ)", ref result);
                                            }
                                            else
                                            {
                                                IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(this.isLogTxt, stringPerson + @" г.р., документ, удостоверяющий личность номер " + identityDocumentNumber + " не соответствует шаблону документа", ref result);
                                            }
                                        }
                                    }
                                    if (item.IdentityDocumentIssueDate != null)
                                    {
                                        CheckDate((DateTime)item.IdentityDocumentIssueDate, this.isLogTxt, stringPerson + @" Дата выдачи документа, удостоверяющего личность", ref result);
                                    }
                                    ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).УдЛичнФЛ.ДатаДок = string.Format("{0:" + dateFormat + "}", item.IdentityDocumentIssueDate);
                                    ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).УдЛичнФЛ.ВыдДок = item.IdentityDocumentIssued;
                                    ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).УдЛичнФЛ.validate(string.Format("{0} Ошибка в удостоверении личности.", stringPerson), ref result);
                  #endregion

                                    #region Адрес
                                    ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).АдрРФ = new ФайлДокументСведВладТССведФЛАдрРФ();
                                    ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).АдрРФ.Item = new АдрКЛАДРТип();
                                    
                                    // Each address part is written only when it is not blank, so a
                                    // missing part leaves its element out instead of producing an
                                    // empty one.
                                    if (!string.IsNullOrWhiteSpace(item.ZipCode))
                                    {
                                        ((АдрКЛАДРТип)((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).АдрРФ.Item).Индекс = item.ZipCode;
                                    }
                                    // The region code is padded to two digits, so 5 becomes "05".
                                    if (this.dictCarRegionCode.ContainsKey(item.Id))
                                    {
                                        ((АдрКЛАДРТип)((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).АдрРФ.Item).КодРегион = this.dictCarRegionCode[item.Id].ToString().PadLeft(2, '0');
                                    }
                                    if (!string.IsNullOrWhiteSpace(item.RegionDistrict))
                                    {
                                        ((АдрКЛАДРТип)((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).АдрРФ.Item).Район = item.RegionDistrict;
                                    }
                                    // A city takes precedence: a village is written only when the
                                    // city is blank.
                                    if (!string.IsNullOrWhiteSpace(item.City))
                                    {
                                        ((АдрКЛАДРТип)((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).АдрРФ.Item).Город = item.City;
                                    }
                                    else if (!string.IsNullOrWhiteSpace(item.Village))
                                    {
                                        ((АдрКЛАДРТип)((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).АдрРФ.Item).НаселПункт = item.Village;
                                    }
                                    if (!string.IsNullOrWhiteSpace(item.Street))
                                    {
                                        ((АдрКЛАДРТип)((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).АдрРФ.Item).Улица = item.Street;
                                    }
                                    if (!string.IsNullOrWhiteSpace(item.HouseNumber))
                                    {
                                        ((АдрКЛАДРТип)((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).АдрРФ.Item).Дом = item.HouseNumber;
                                    }
                                    if (!string.IsNullOrWhiteSpace(item.Building))
                                    {
                                        ((АдрКЛАДРТип)((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).АдрРФ.Item).Корпус = item.Building;
                                    }
                                    if (!string.IsNullOrWhiteSpace(item.ApartmentNumber))
                                    {
                                        ((АдрКЛАДРТип)((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).АдрРФ.Item).Кварт = item.ApartmentNumber;
                                    }
                                    ((АдрКЛАДРТип)((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).АдрРФ.Item).validate(string.Format("{0} Ошибка в адресе (КЛАДР).", stringPerson), ref result);
                                    #endregion

                                    ((ФайлДокументСведВладТССведФЛ)документ.СведВладТС.Item).validate(stringPerson, ref result);
                                }
                                else
                                {
                                    // For an organisation, the OGRN is left out when IsForeign is
                                    // true. Spaces are removed from the OGRN, INN and KPP when
                                    // they are present, and null or empty values pass through
                                    // unchanged.
                                    документ.СведВладТС.Item = new ФайлДокументСведВладТССведЮЛ();
                                    
                                    ((ФайлДокументСведВладТССведЮЛ)документ.СведВладТС.Item).НаимОрг = item.PersonName;
                                    ((ФайлДокументСведВладТССведЮЛ)документ.СведВладТС.Item).ОГРН = item.IsForeign == true ? null :(string.IsNullOrEmpty(item.Ogrn) ? item.Ogrn : item.Ogrn.Replace(" ", ""));
                                    ((ФайлДокументСведВладТССведЮЛ)документ.СведВладТС.Item).ИННЮЛ = string.IsNullOrEmpty(item.Inn) ? item.Inn:item.Inn.Replace(" ", "");
                                    ((ФайлДокументСведВладТССведЮЛ)документ.СведВладТС.Item).КПП = string.IsNullOrEmpty(item.Kpp) ? item.Kpp : item.Kpp.Replace(" ", "");
                                    ((ФайлДокументСведВладТССведЮЛ)документ.СведВладТС.Item).validate(string.Format("{0} Ошибка в сведениях об организации, на которую зарегистрировано транспортное средство.", stringPerson), ref result);
                                }

                                // The document's kind is set only now, after the stealing branch
                                // may have changed it.
                                документ.ВидСвед = tempVidSved.ToArray();
                                документ.validate(string.Format("{0} Ошибка сведениях о транспортных средствах и об их владельцах.", stringHelper), ref result);
                                // In auto mode the tracked record is updated only for rows that
                                // got this far, so a skipped unchanged row keeps its earlier
                                // record.
                                документList.Add(документ);

                                if (isAuto)
                                {
                                    SaveCarImnsView(uow, savedItem, item, fileName, recordEditType);
                                }
                            }
                            // In auto mode, a run in which every row was skipped as unchanged
                            // fails instead of producing an empty file.
                            if (isAuto && документList.Count == 0)
                            {
                                throw new Exception("Нет новых машин для отправки!");
                            }
                            file.Документ = документList.ToArray();
                            file.КолДок = документList.Count.ToString();
                            // An empty namespace list stops the serializer from adding xsi and xsd
                            // namespace declarations to the root element.
                            var xmlns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
                            XmlSerializer serializer = new XmlSerializer(typeof(Файл));
                            XmlWriterSettings settings = new XmlWriterSettings();
                            // Code page 1251 is the Windows Cyrillic encoding, so the XML
                            // declaration and the bytes use it. Indent only affects layout.
                            settings.Encoding = Encoding.GetEncoding(1251);
                            settings.Indent = true;
                            XmlReaderSettings settingsRead = new XmlReaderSettings();
                            // The schema path is built with backslashes under the template folder
                            // or the startup folder. A missing file makes Schemas.Add throw, which
                            // fails the export.
                            string xsdPath = (!string.IsNullOrWhiteSpace(TemplateFolder) 
                                ? TemplateFolder : Application.StartupPath) + @"\templates\Xsd\VO_GTNTS_2_220_06_04_01_01.xsd";
                            settingsRead.Schemas.Add(null, xsdPath);
                            settingsRead.ValidationType = ValidationType.Schema;
                            var validateXsdError = false;
                            // The reader calls this for each schema warning or error. The first
                            // call adds a separator header to result, so schema messages appear
                            // after the data messages under their own heading.
                            settingsRead.ValidationEventHandler += (s, e) =>
                            {
                                if (!validateXsdError)
                                {
                                    result += "\r\n----------------ДОПОЛНИТЕЛЬНАЯ ПРОВЕРКА XML ДОКУМЕНТА НА СООТВЕТСТВИЕ XSD СХЕМЕ. РЕКОМЕНДУЕМ СНАЧАЛА ИСПРАВИТЬ ОШИБКИ, УКАЗАННЫЕ ВЫШЕ И СФОРМИРОВАТЬ ЗАНОВО----------------------";
                                    validateXsdError = true;
                                }

                                if (e.Severity == XmlSeverityType.Warning)
                                {
                                    IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(this.isLogTxt, string.Format("Предупреждение валидации: {0} номер строки: {1} номер позиции {2}", e.Message, e.Exception.LineNumber, e.Exception.LinePosition), ref result);
                                }
                                if (e.Severity == XmlSeverityType.Error)
                                {
                                    IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(this.isLogTxt, string.Format("Ошибка валидации: {0} номер строки: {1} номер позиции {2}", e.Message, e.Exception.LineNumber, e.Exception.LinePosition), ref result);
                                }
                            };
                            // The flag is taken from result here, before the schema pass below
                            // appends its messages to result.
                            isExportError = !String.IsNullOrWhiteSpace(result);
                            if (isAuto)
                            {
                                byte[] byteArrayFile;
                                using (var memoryStream = new MemoryStream()) // Записать во временный потом взять bytearray
                                {
                                    using (var writer = XmlWriter.Create(memoryStream, settings))
                                    {
                                        serializer.Serialize(writer, file, xmlns);
                                    }
                                    // The stream is rewound so that the validating reader reads
                                    // the XML that was just written from its start.
                                    memoryStream.Position = 0;
                                    using (var reader = XmlReader.Create(memoryStream, settingsRead))
                                    {
                                        // Reading to the end is the whole validation: each issue
                                        // fires the handler above instead of throwing, because a
                                        // handler is attached.
                                        while (reader.Read()) { }
                                    }

                                    byteArrayFile = memoryStream.ToArray();
                                }
                                // The zip holds one entry named after the file with an .xml
                                // extension, and byteArray is set even when data errors were
                                // found.
                                byteArray = CreateZipFile(fileName, byteArrayFile);

                                if (isExportError)
                                {
                                    // In auto mode the error log stays in memory as
                                    // byteArrayError. Its intended .txt path is still recorded in
                                    // dictAdditionFiles even though nothing is written to that
                                    // path.
                                    using (var memoryStreamErrorLog = new MemoryStream())
                                    {
                                        StreamWriter writerErrorLog = new StreamWriter(memoryStreamErrorLog);

                                        result = "Выгрузка не завершена. Обнаружены ошибки в данных: " + result;

                                        writerErrorLog.Write(result);

                                        dictAdditionFiles.Add(exportFilePath + ".txt", "Лог ошибок формирования экспорта ФНС формат 2017");
                                        writerErrorLog.Flush();
                                        memoryStreamErrorLog.Position = 0;
                                        byteArrayError = memoryStreamErrorLog.ToArray();

                                        writerErrorLog.Close();
                                    }                                 
                                }
                            }
                            else
                            {
                                //Сохранить файл
                                using (var writer = XmlWriter.Create(exportFilePath + ".xml", settings))
                                {
                                    // The file is written first and then read back from disk for
                                    // schema validation, so the XML on disk is exactly what was
                                    // validated.
                                    serializer.Serialize(writer, file, xmlns);
                                }

                                using (var reader = XmlReader.Create(exportFilePath + ".xml", settingsRead))
                                {
                                    while (reader.Read()) { }
                                }

                                if (isExportError)
                                {
                                    // The log text is prefixed with a "not completed" notice, and
                                    // the file path is added to dictAdditionFiles so the caller
                                    // can offer it along with the XML.
                                    StreamWriter errorLog = new StreamWriter(exportFilePath+ ".txt");

                                    result = "Выгрузка не завершена. Обнаружены ошибки в данных: " + result;

                                    errorLog.Write(result);
                                    errorLog.Flush();
                                    errorLog.Close();

                                    dictAdditionFiles.Add(exportFilePath + ".txt", "Лог ошибок формирования экспррта ФНС формат 2017");
                                }
                            }
                            // This saves the SendItemImns changes from the loop. Outside auto mode
                            // this method stages none.
                            uow.SaveChangesWithoutCheck();
                        }
                    }
                    catch (Exception e)
                    {
                        // Для ошибки выводим данные о файле
                        throw new ApplicationException(@"Ошибка при формировании файла .xml", e);
                    }
                }
                // The path is reported whether or not an XML file was actually written, since an
                // empty carList skips writing.
                xmlfilePath = exportFilePath + ".xml";
                ImnsLogger("Завершение формирования файла");
                ImnsLogger("xmlfilePath = " + xmlfilePath);
                nextFileNumber = this.imnsFileNumber;
            }
            catch (Exception ex)
            {
                // Every failure, including the inner wrapper from file building, arrives here and
                // is wrapped once more.
                throw new ApplicationException(@"Ошибка при экспорте лица", ex);
            }
            return nextFileNumber;
        }

        /// <summary>
        /// Checks a date against the current moment and against MINDATE and logs each failure into
        /// result. A date can trigger at most one of the two messages, and nothing is thrown.
        /// </summary>
        private static void CheckDate(DateTime date, bool isLogTxt, string errorText, ref string result)
        {
            if (date > DateTime.Now)
            {
                IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(isLogTxt,  errorText + @" не должна быть больше текущей даты", ref result);
            }
            if (date <= MINDATE)
            {
                IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(isLogTxt,  errorText + string.Format(@" должна быть больше {0:d}", MINDATE), ref result);
            }
        }

        /// <summary>
        /// Reports forbidden characters in a full name. The surname and first name are always
        /// checked, and the middle name only when present. Distinct matched texts are collected
        /// into one message. The item argument is not read.
        /// </summary>
        private static void CheckName(ФИОТип name, bool isLogTxt, string Text, CarImnsView item, ref string result)
        {
            List<MatchCollection> listError = new List<MatchCollection>();
            // For the surname, a dot, hyphen, apostrophe or whitespace is forbidden at either end.
            // The first-name and middle-name patterns below allow a trailing dot, which fits an
            // initial such as "И.".
            Regex reqexFirstCharNameInvalid = new Regex(@"^[.\-\'\s]|[.\-\'\s]$");
            MatchCollection matche; ;
            matche = reqexFirstCharNameInvalid.Matches(name.Фамилия.ToString());
            listError.Add(matche);
            Regex reqexFirstCharLastNameInvalid = new Regex(@"^[.\-\'\s]|[\-\'\s]$");
            matche = reqexFirstCharLastNameInvalid.Matches(name.Имя);
            listError.Add(matche);
            if (name.Отчество != null)
            {
                Regex reqexFirstCharMiddleNameInvalid = new Regex(@"^[.\-\'\s]|[\-\'\s]$");
                matche = reqexFirstCharMiddleNameInvalid.Matches(name.Отчество);
                listError.Add(matche);
            }
            // Catches two punctuation marks in a row, such as ".-", "'." or "--", and double
            // whitespace. It runs over the text name.ToString() returns.
            Regex reqexName = new Regex(@"((')(\.|-))|((-)('|\.))|((\.)('|-))|(\'{2}|\.{2}|\-{2}|\s{2})");
            matche = reqexName.Matches(name.ToString());
            listError.Add(matche);
            Regex reqexContainsIncorrectChars = new Regex(@"[^аА-яЯ.'\- ёЁIV]");
            matche = reqexContainsIncorrectChars.Matches(name.ToString());
            listError.Add(matche);
            string error = string.Empty;
            // A match is added only if its text is not already part of the message. For example,
            // "-" and then "-" again is listed once. The comparison is by substring, so a "." is
            // skipped once "..." is listed.
            foreach (MatchCollection m in listError)
            {
                if (m.Count > 0)
                {
                    foreach (Match word in m)
                    {
                        if (!error.Contains(word.Value))
                        {
                            error += ", \"" + word.Value + "\"";
                        }
                    }
                    error = error.TrimStart(',').Trim();
                }
            }
            if (!string.IsNullOrWhiteSpace(error))
            {
                IS.DaldeNia.Core.Data.ImnsHelper.LogOrShowException(isLogTxt, Text + " содержит недопустимые символы: " + error, ref result);
            }
        }

        /// <summary>
        /// Validates the series and number against a document type code. Codes in the fixed list
        /// need only contain one digit. Any other code passes only if it has a pattern and the
        /// pattern matches, so an unknown code always fails.
        /// </summary>
        private static bool CheckIdentity(int codeIdentity, string serieNumber)
        {
            if (new int[] { 3, 5, 8, 10, 11, 12, 13, 14, 15, 23, 61, 62, 81 }.Contains(codeIdentity))
            {
                Regex regex = new Regex(@"[0-9]");
                return (regex.Matches(serieNumber).Count > 0);
            }

            return (IdentityDocumentCode.Keys.ToList<int>().Contains(codeIdentity) && new Regex(IdentityDocumentCode[codeIdentity]).IsMatch(serieNumber));
        }

        /// <summary>
        /// Recognises placeholder texts used instead of an identification number. Callers
        /// upper-case and trim first, so "б/н " counts as "Б/Н".
        /// </summary>
        private static bool isVinEmpty(string vin)
        {
            return (string.IsNullOrWhiteSpace(vin) ||
                    vin == "Б/Н" || vin == "Б\\Н" || vin == "ОТС" || vin == "ОТС." || vin == "НОМЕР ОТСУТСТВУЕТ" || vin == "ОТСУТСТВУЕТ" || vin == "БЕЗ НОМЕРА");
        }

        /// <summary>
        /// Packs the bytes into a zip archive in memory, as one entry named filename plus ".xml".
        /// The dictionary is always filled just before the check, so the exception branch is not
        /// reached in this code.
        /// </summary>
        public static byte[] CreateZipFile(string filename, byte[] byteArray)
        {
            int filesCount = 0;
            //Загружаем файлы в архив
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            files.Add(filename + ".xml", byteArray);

            if (files != null && files.Count > 0)
            {
                //Получаем поток на выход
                MemoryStream ms = new MemoryStream();
                ZipOutputStream s = new ZipOutputStream(ms);
                s.SetLevel(3); // 0-9, 9 being the highest level of compression
                foreach (KeyValuePair<string, byte[]> pair in files)
                {
                    //Создаем поток файла
                    MemoryStream fs = new MemoryStream(pair.Value);
                    //Получаем информацию о добавляемом файле
                    ZipEntry entry = new ZipEntry(pair.Key);
                    // The entry is stamped with the current time and its uncompressed size is set
                    // before the data is written.
                    entry.DateTime = DateTime.Now;
                    entry.Size = pair.Value.Length;
                    //Добавляем файл
                    s.PutNextEntry(entry);
                    ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(fs, s, new byte[1024]);
                    s.CloseEntry();
                    filesCount++;
                }

                //Закрываем поток, он здесь не нужен
                s.IsStreamOwner = false;
                // With IsStreamOwner false, Close ends the archive in the memory stream without
                // closing that stream, which is then read out with ToArray.
                s.Close();

                ms.Position = 0;
                return ms.ToArray();
            }
            else
            {
                throw new ApplicationException("Ошибка получения zip архива с запросом.");
            }
        }

        /// <summary>
        /// Maps each car Id to the Code of an active Region whose Name equals the car's Region
        /// text. All regions are loaded once, the unit of work is released, and the matching runs
        /// in memory. Blank regions are skipped, and when an Id appears twice the first row wins.
        /// </summary>
        public static Dictionary<long, int> GetDictCarRegionCodeForImns(List<CarImnsView> listCar)
        {
            var dictResult = new Dictionary<long, int>();
            List<Region> listRegion;
            using (var unitOfWork = new UnitOfWork(false))
            {
                listRegion = new RegionDAO(unitOfWork).GetAll();
            }
            foreach (CarImnsView car in listCar)
            {
                if (!string.IsNullOrWhiteSpace(car.Region)
                    && !dictResult.Keys.Contains(car.Id))
                {
                    // A region name with no active match makes FirstOrDefault return null, so
                    // reading Code throws and no dictionary is returned.
                    dictResult.Add(car.Id, listRegion.Where(x => x.Name == car.Region && x.IsActive.Value).FirstOrDefault().Code.Value);
                }
            }
            return dictResult;
        }

        /// <summary>
        /// Получить справочник группа марок машины. 
        /// </summary>
        public static Dictionary<long, long> GetDictCarMarkGroupForImns(List<CarImnsView> lisCar)
        {
            // Walks each car's mark group up through ParentMarkGroup_Id until it reaches one of
            // the five top-level groups, and stores that group's Id. Cars with no MarkGroup_Id are
            // left out of the dictionary, and when an Id appears twice the first row wins.
            var dictResult = new Dictionary<long, long>();
            List<MarkGroup> listMarkGroup;
            using (var unitOfWork = new UnitOfWork(false))
            {
                listMarkGroup = new MarkGroupDAO(unitOfWork).GetAll();
            }
            foreach (CarImnsView car in lisCar)
            {
                if (car.MarkGroup_Id != null)
                {
                    MarkGroup markGroup = listMarkGroup.Where(x => x.Id == car.MarkGroup_Id).FirstOrDefault();
                    // The loop follows parent links in the list loaded in memory. Starting from a
                    // top-level group it stops at once, so a car in that group maps to its own
                    // group.
                    while (markGroup.Id != IS.DaldeNia.Core.Data.Consts.MarkGroupConsts.Main
                       && markGroup.Id != IS.DaldeNia.Core.Data.Consts.MarkGroupConsts.SelfPropelled
                       && markGroup.Id != IS.DaldeNia.Core.Data.Consts.MarkGroupConsts.Tractor
                       && markGroup.Id != IS.DaldeNia.Core.Data.Consts.MarkGroupConsts.Trailer
                       && markGroup.Id != IS.DaldeNia.Core.Data.Consts.MarkGroupConsts.SemiTrailer)
                    {
                        markGroup = listMarkGroup.Where(x => x.Id == markGroup.ParentMarkGroup_Id).FirstOrDefault();
                    }
                    if (!dictResult.Keys.Contains(car.Id))
                    {
                        dictResult.Add(car.Id, markGroup.Id);
                    }
                }
            }
            return dictResult;
        }

        /// <summary>
        /// Builds an unsaved SendItemImns with the row's data, used only for comparing with the
        /// tracked record. The bookkeeping fields set after the initializer are the ones
        /// ObjectsEqual leaves out.
        /// </summary>
        private SendItemImns CreateCarFromView(CarImnsView data)
        {
            SendItemImns carView = new SendItemImns()
            {
                BirthDate = data.BirthDate,
                CarType2018 = data.CarType2018,
                CitizenshipCode = data.CitizenshipCode,
                CurrentPsm = data.CurrentPsm,
                CurrentPsmDate = data.CurrentPsmDate,
                Document_Id = data.Document_Id,
                EnginePowerChangeDate = data.EnginePowerChangeDate,
                EnginePowerKW = data.EnginePowerKW,
                EnginePowerLS = data.EnginePowerLS,
                Firstname = data.Firstname,
                GrzBefore = data.GrzBefore,
                GrzBeforeDate = data.GrzBeforeDate,
                GrzIssueDate = data.GrzIssueDate,
                IdentityDocumentNumber = data.IdentityDocumentNumber,
                Inn = data.Inn,
                IsErrorCorrected = data.IsErrorCorrected,
                IsForeign = data.IsForeign,
                IsPhysical = data.IsPhysical,
                IssuedGrz = data.IssuedGrz,
                IssuedSvr = data.IssuedSvr,
                IssuedSvrBefore = data.IssuedSvrBefore,
                IssueYear = data.IssueYear,
                Kpp = data.Kpp,
                Mark = data.Mark,
                Middlename = data.Middlename,
                Ogrn = data.Ogrn,
                OperationDate = data.OperationDate,
                OperationIsStealing = data.OperationIsStealing,
                OperationType_Id = data.OperationType_Id,
                PersonAddress = data.PersonAddress,
                PersonName = data.PersonName,
                PersonNumber = data.PersonNumber,
                PsmBefore = data.PsmBefore,
                PsmBeforeDate = data.PsmBeforeDate,
                RegistrationDate = data.RegistrationDate,
                ReturnDate = data.ReturnDate,
                StealingDate = data.StealingDate,
                Stealing_Id = data.Stealing_Id,
                Operation_Id = data.Operation_Id,
                Surname = data.Surname,
                SvrIssueDate = data.SvrIssueDate,
                SvrIssueDateBefore = data.SvrIssueDateBefore,
                WorkNumber = data.WorkNumber,
                VIN = data.VIN,
                IdentityDocumentTypeCode = data.IdentityDocumentTypeCode,
                IdentityDocumentIssueDate = data.IdentityDocumentIssueDate,
                IdentityDocumentIssued = data.IdentityDocumentIssued,
                RegionDistrict = data.RegionDistrict,
                Village = data.Village,
                Street = data.Street,
                ZipCode = data.ZipCode,
                City = data.City,
                HouseNumber = data.HouseNumber,
                ApartmentNumber = data.ApartmentNumber,
                Building = data.Building
            };
            carView.Id = 0;
            carView.Car_Id = data.Car_Id;
            carView.UpdateTimestamp = data.UpdateTimestamp;
            carView.ImnsExportDate = DateTime.Now;
            carView.ConfirmStatus = 0;
            carView.FileName = null;
            carView.RecordEditType = false;
            return carView;
        }

        /// <summary>
        /// Compares two objects of the same runtime type property by property using Equals. Null
        /// objects or different types throw. The standard bookkeeping exclusions are added only
        /// when excludeFields is not null, which is why the caller passes an empty array.
        /// </summary>
        private bool ObjectsEqual(object one, object two, string[] excludeFields = null)
        {
            bool result;
            try
            {
                if (one == null)
                {
                    throw new ApplicationException(String.Format("Объект №1 = null"));
                }
                if (two == null)
                {
                    throw new ApplicationException(String.Format("Объект №2 = null"));
                }
                if (one.GetType() != two.GetType())
                {
                    throw new ApplicationException(String.Format("Попытка сравнить объекты разных типов: {0} и {1}.", one.GetType().Name, two.GetType().Name));
                }
                List<PropertyInfo> listProperties = one.GetType().GetProperties().ToList();

                // These names cover ids, timestamps, status, file name, edit flag and document id,
                // which change on every export. CarType2018 and IsErrorCorrected are also left
                // out, so changes to them alone never cause a resend.
                if(excludeFields != null)
                {
                    List<string> updatedExcludeFieldsStr = excludeFields.ToList();
                    updatedExcludeFieldsStr.Add("UpdateTimestamp");
                    updatedExcludeFieldsStr.Add("CarType2018");
                    updatedExcludeFieldsStr.Add("IsErrorCorrected");
                    updatedExcludeFieldsStr.Add("ConfirmStatus");
                    updatedExcludeFieldsStr.Add("Operation_Id");
                    updatedExcludeFieldsStr.Add("Id");
                    updatedExcludeFieldsStr.Add("ImnsExportDate");
                    updatedExcludeFieldsStr.Add("MessageId");
                    updatedExcludeFieldsStr.Add("RecordEditType");
                    updatedExcludeFieldsStr.Add("Document_Id");
                    updatedExcludeFieldsStr.Add("FileName");
                    foreach(string exclude in updatedExcludeFieldsStr)
                    {
                        PropertyInfo excludeProp = listProperties.Where(x => x.Name == exclude).FirstOrDefault();
                        if(excludeProp != null)
                        {
                            listProperties.Remove(excludeProp);
                        }
                    }
                }

                result = true;
                // Every other public property is compared, including any _New fields already
                // stored on the tracked record, and the first difference ends the loop. Boxed
                // values use their own Equals, so a nullable 5 equals another nullable 5.
                foreach (PropertyInfo propInfo in listProperties)
                {
                    object oneVal = propInfo.GetValue(one, null);
                    object twoVal = propInfo.GetValue(two, null);
                    if(!(oneVal == null && twoVal == null))
                    {
                        if((oneVal == null && twoVal != null) || (twoVal == null && oneVal != null))
                        {
                            result = false;
                            break;
                        }
                        else if(!oneVal.Equals(twoVal))
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reflection errors and the null or type checks all reach the caller as this one
                // exception, with the cause kept inside.
                throw new ApplicationException("Ошибка при сравнении объектов.", ex);
            }
            return result;
        }

        /// <summary>
        /// Records in the unit of work what was sent for a row. When isNew is set, the row's data
        /// goes into the base fields, a new record is created if none exists, and the record
        /// becomes a non-edit. Otherwise the data goes into the _New fields and the record becomes
        /// an edit.
        /// </summary>
        public void SaveCarImnsView(UnitOfWork uow, SendItemImns oldItem, CarImnsView item, string fileName, bool isNew)
        {
            try
            {
                // isNew is also true for an existing record with ConfirmStatus 4 or 5. That record
                // is overwritten in place and not added again.
                if (isNew)
                {
                    var isNewDAL = false;
                    if(oldItem == null)
                    {
                        oldItem = new SendItemImns();
                        isNewDAL = true;
                    }
                    oldItem.BirthDate = item.BirthDate;
                    oldItem.CarType2018 = item.CarType2018;
                    oldItem.CitizenshipCode = item.CitizenshipCode;
                    oldItem.CurrentPsm = item.CurrentPsm;
                    oldItem.CurrentPsmDate = item.CurrentPsmDate;
                    oldItem.Document_Id = item.Document_Id;
                    oldItem.EnginePowerChangeDate = item.EnginePowerChangeDate;
                    oldItem.EnginePowerKW = item.EnginePowerKW;
                    oldItem.EnginePowerLS = item.EnginePowerLS;
                    oldItem.Firstname = item.Firstname;
                    oldItem.GrzBefore = item.GrzBefore;
                    oldItem.GrzBeforeDate = item.GrzBeforeDate;
                    oldItem.GrzIssueDate = item.GrzIssueDate;
                    oldItem.IdentityDocumentNumber = item.IdentityDocumentNumber;
                    oldItem.Inn = item.Inn;
                    oldItem.IsErrorCorrected = item.IsErrorCorrected;
                    oldItem.IsForeign = item.IsForeign;
                    oldItem.IsPhysical = item.IsPhysical;
                    oldItem.IssuedGrz = item.IssuedGrz;
                    oldItem.IssuedSvr = item.IssuedSvr;
                    oldItem.IssuedSvrBefore = item.IssuedSvrBefore;
                    oldItem.IssueYear = item.IssueYear;
                    oldItem.Kpp = item.Kpp;
                    oldItem.Mark = item.Mark;
                    oldItem.Middlename = item.Middlename;
                    oldItem.Ogrn = item.Ogrn;
                    oldItem.OperationDate = item.OperationDate;
                    oldItem.OperationIsStealing = item.OperationIsStealing;
                    oldItem.OperationType_Id = item.OperationType_Id;
                    oldItem.PersonAddress = item.PersonAddress;
                    oldItem.PersonName = item.PersonName;
                    oldItem.PersonNumber = item.PersonNumber;
                    oldItem.PsmBefore = item.PsmBefore;
                    oldItem.PsmBeforeDate = item.PsmBeforeDate;
                    oldItem.RegistrationDate = item.RegistrationDate;
                    oldItem.ReturnDate = item.ReturnDate;
                    oldItem.StealingDate = item.StealingDate;
                    oldItem.Stealing_Id = item.Stealing_Id;
                    oldItem.Operation_Id = item.Operation_Id;
                    oldItem.Surname = item.Surname;
                    oldItem.SvrIssueDate = item.SvrIssueDate;
                    oldItem.SvrIssueDateBefore = item.SvrIssueDateBefore;
                    oldItem.WorkNumber = item.WorkNumber;
                    oldItem.VIN = item.VIN;
                    oldItem.IdentityDocumentTypeCode = item.IdentityDocumentTypeCode;
                    oldItem.IdentityDocumentIssueDate = item.IdentityDocumentIssueDate;
                    oldItem.IdentityDocumentIssued = item.IdentityDocumentIssued;
                    oldItem.RegionDistrict = item.RegionDistrict;
                    oldItem.Village = item.Village;
                    oldItem.Street = item.Street;
                    oldItem.ZipCode = item.ZipCode;
                    oldItem.City = item.City;
                    oldItem.HouseNumber = item.HouseNumber;
                    oldItem.ApartmentNumber = item.ApartmentNumber;
                    oldItem.Building = item.Building;
                    oldItem.Car_Id = item.Car_Id;
                    oldItem.UpdateTimestamp = item.UpdateTimestamp;
                    oldItem.ImnsExportDate = DateTime.Now;
                    oldItem.ConfirmStatus = 0;
                    oldItem.FileName = fileName;
                    oldItem.RecordEditType = false;
                    if (isNewDAL)
                    {
                        // Only a newly created record needs adding. An existing record is already
                        // tracked by the unit of work it was loaded through.
                        uow.DbSet<SendItemImns>().Add(oldItem);
                    }
                }
                else
                {
                    // In the edit branch, OperationType_Id, PersonNumber, Stealing_Id,
                    // Operation_Id, Car_Id and the bookkeeping fields overwrite the base fields
                    // directly, while the other data goes into the _New fields.
                    oldItem.BirthDate_New = item.BirthDate;
                    oldItem.CarType2018_New = item.CarType2018;
                    oldItem.CitizenshipCode_New = item.CitizenshipCode;
                    oldItem.CurrentPsm_New = item.CurrentPsm;
                    oldItem.CurrentPsmDate_New = item.CurrentPsmDate;
                    oldItem.Document_Id_New = item.Document_Id;
                    oldItem.EnginePowerChangeDate_New = item.EnginePowerChangeDate;
                    oldItem.EnginePowerKW_New = item.EnginePowerKW;
                    oldItem.EnginePowerLS_New = item.EnginePowerLS;
                    oldItem.Firstname_New = item.Firstname;
                    oldItem.GrzBefore_New = item.GrzBefore;
                    oldItem.GrzBeforeDate_New = item.GrzBeforeDate;
                    oldItem.GrzIssueDate_New = item.GrzIssueDate;
                    oldItem.IdentityDocumentNumber_New = item.IdentityDocumentNumber;
                    oldItem.Inn_New = item.Inn;
                    oldItem.IsErrorCorrected_New = item.IsErrorCorrected;
                    oldItem.IsForeign_New = item.IsForeign;
                    oldItem.IsPhysical_New = item.IsPhysical;
                    oldItem.IssuedGrz_New = item.IssuedGrz;
                    oldItem.IssuedSvr_New = item.IssuedSvr;
                    oldItem.IssuedSvrBefore_New = item.IssuedSvrBefore;
                    oldItem.IssueYear_New = item.IssueYear;
                    oldItem.Kpp_New = item.Kpp;
                    oldItem.Mark_New = item.Mark;
                    oldItem.Middlename_New = item.Middlename;
                    oldItem.Ogrn_New = item.Ogrn;
                    oldItem.OperationDate_New = item.OperationDate;
                    oldItem.OperationIsStealing_New = item.OperationIsStealing;
                    oldItem.OperationType_Id = item.OperationType_Id;
                    oldItem.PersonAddress_New = item.PersonAddress;
                    oldItem.PersonName_New = item.PersonName;
                    oldItem.PersonNumber = item.PersonNumber;
                    oldItem.PsmBefore_New = item.PsmBefore;
                    oldItem.PsmBeforeDate_New = item.PsmBeforeDate;
                    oldItem.RegistrationDate_New = item.RegistrationDate;
                    oldItem.ReturnDate_New = item.ReturnDate;
                    oldItem.StealingDate_New = item.StealingDate;
                    oldItem.Stealing_Id = item.Stealing_Id;
                    oldItem.Operation_Id = item.Operation_Id;
                    oldItem.Surname_New = item.Surname;
                    oldItem.SvrIssueDate_New = item.SvrIssueDate;
                    oldItem.SvrIssueDateBefore_New = item.SvrIssueDateBefore;
                    oldItem.WorkNumber_New = item.WorkNumber;
                    oldItem.VIN_New = item.VIN;
                    oldItem.IdentityDocumentTypeCode_New = item.IdentityDocumentTypeCode;
                    oldItem.IdentityDocumentIssueDate_New = item.IdentityDocumentIssueDate;
                    oldItem.IdentityDocumentIssued_New = item.IdentityDocumentIssued;
                    oldItem.RegionDistrict_New = item.RegionDistrict;
                    oldItem.Village_New = item.Village;
                    oldItem.Street_New = item.Street;
                    oldItem.ZipCode_New = item.ZipCode;
                    oldItem.City_New = item.City;
                    oldItem.HouseNumber_New = item.HouseNumber;
                    oldItem.ApartmentNumber_New = item.ApartmentNumber;
                    oldItem.Building_New = item.Building;
                    oldItem.Car_Id = item.Car_Id;
                    oldItem.UpdateTimestamp = item.UpdateTimestamp;
                    oldItem.ImnsExportDate = DateTime.Now;
                    oldItem.ConfirmStatus = 0;
                    oldItem.FileName = fileName;
                    oldItem.RecordEditType = true;
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ошибка при сохранении записи машины отправленной в ФНС.", ex);
            }
        }

        /// <summary>
        /// Appends a timestamped line to a per-day log file under an IMNS_LOG folder, which has one
        /// subfolder for each year, month and day. Any exception is swallowed, so a logging problem
        /// never interrupts the export.
        /// </summary>
        public static void ImnsLogger(string textLog)
        {
            try
            {
                var strExeFilePath = Application.StartupPath + string.Format(@"\{0}\{1:yyyy}\{1:MM}\{1:dd}\", "IMNS_LOG", DateTime.Now);
                if (!Directory.Exists(strExeFilePath))
                {
                    Directory.CreateDirectory(strExeFilePath);
                }
                // The file is opened in append mode and other readers may open it while it is
                // written, for example to view the log during an export.
                using (FileStream fs = File.Open(strExeFilePath + "Log_" + string.Format("{0:yyyy_MM_dd}", DateTime.Now) + ".txt", FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    StreamWriter sw = new StreamWriter(fs);
                    sw.Write(string.Format("[{0:dd.MM.yyyy HH:mm:ss}]: ", DateTime.Now) + textLog + Environment.NewLine);
                    sw.Flush();
                    sw.Dispose();
                    sw.Close();
                    fs.Close();
                }
            }
            catch { }
        }
    }
}
