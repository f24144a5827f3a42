/*
 * Describes an XML export file for the tax service that XmlSerializer reads and writes. The root
 * Файл holds the sender (ИдОтпр), the description of what is sent (ОписПерСвед) and the documents.
 * Each document carries the vehicle (СвТС) and its owner (СведВладТС), who is either a person or
 * an organisation. Each validate method passes its own values to Xml2017Helper.Check with a
 * pattern and a required flag, and any messages gather in result. No validate method calls the
 * validate of its children: a part only checks that its required children are present, so each
 * part has to be validated on its own.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

// The classes of the tax-service export format 2.20 (templates\Xsd\VO_GTNTS_2_220_06_04_01_01.xsd),
// in the form xsd.exe gives them, with the members ImnsLoader uses. Each validate adds a line to
// result (through Xml2017Helper) for each required value that is missing or out of its form.
namespace IS.DaldeNia.Core.Data
{
    [Serializable]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public partial class Файл
    {
        /// <summary>
        /// Backing field for ТипИнф, so that the setter can also raise ТипИнфSpecified.
        /// </summary>
        private ФайлТипИнф типИнфField;

        public ФайлИдОтпр ИдОтпр { get; set; }
        public ФайлОписПерСвед ОписПерСвед { get; set; }
        [XmlElement("Документ")]
        public ФайлДокумент[] Документ { get; set; }
        [XmlAttribute]
        public string ИдФайл { get; set; }
        [XmlAttribute]
        public ФайлВерсФорм ВерсФорм { get; set; }

        /// <summary>
        /// Written only once it is set.
        /// </summary>
        [XmlAttribute]
        public ФайлТипИнф ТипИнф
        {
            get { return типИнфField; }
            // Any assignment marks the value as specified, even A, which is the enum default.
            // XmlSerializer writes the attribute only while ТипИнфSpecified is true, so a Файл
            // whose ТипИнф was never set has no ТипИнф attribute.
            set { типИнфField = value; ТипИнфSpecified = true; }
        }

        /// <summary>
        /// XmlIgnore keeps this flag out of the XML. XmlSerializer pairs it with ТипИнф because the
        /// name ends in Specified.
        /// </summary>
        [XmlIgnore]
        public bool ТипИнфSpecified { get; set; }
        [XmlAttribute]
        public string КолДок { get; set; }

        /// <summary>
        /// Only the file's own attributes are checked here. КолДок must be digits only, so "12"
        /// passes and "-1" or "1 2" is reported. It is not compared with the length of Документ.
        /// </summary>
        public void validate(string header, ref string result)
        {
            Xml2017Helper.Check(header, "ИдФайл", ИдФайл, null, true, ref result);
            Xml2017Helper.Check(header, "КолДок", КолДок, "[0-9]+", true, ref result);
        }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class ФайлИдОтпр
    {
        public ФИОТип ФИООтв { get; set; }
        [XmlAttribute]
        public string НаимОрг { get; set; }
        [XmlAttribute]
        public string ИННЮЛ { get; set; }
        [XmlAttribute]
        public string КПП { get; set; }
        [XmlAttribute]
        public string ОГРН { get; set; }

        public void validate(string header, ref string result)
        {
            // Only checks that the responsible person is present. The person's name parts are
            // checked by ФИОТип.validate.
            Xml2017Helper.Check(header, "ФИООтв", ФИООтв != null, ref result);
            Xml2017Helper.Check(header, "НаимОрг", НаимОрг, null, true, ref result);
            // Check anchors the pattern to the whole value, so exactly ten digits are needed:
            // "12345678901", with eleven digits, is reported.
            Xml2017Helper.Check(header, "ИННЮЛ", ИННЮЛ, "[0-9]{10}", true, ref result);
            Xml2017Helper.Check(header, "КПП", КПП, "[0-9]{9}", true, ref result);
            Xml2017Helper.Check(header, "ОГРН", ОГРН, "[0-9]{13}", true, ref result);
        }
    }

    [Serializable]
    public partial class ФИОТип
    {
        [XmlAttribute]
        public string Фамилия { get; set; }
        [XmlAttribute]
        public string Имя { get; set; }
        [XmlAttribute]
        public string Отчество { get; set; }

        /// <summary>
        /// Only the surname and the first name are required. The middle name is never checked.
        /// </summary>
        public void validate(string header, ref string result)
        {
            Xml2017Helper.Check(header, "Фамилия", Фамилия, null, true, ref result);
            Xml2017Helper.Check(header, "Имя", Имя, null, true, ref result);
        }

        /// <summary>
        /// The name as text: surname, first name and middle name, the ones given, one space apart.
        /// </summary>
        public override string ToString()
        {
            // The Where drops null and empty parts, so no double spaces appear. For example, ("A",
            // "B", null) gives "A B" and ("A", "", "C") gives "A C".
            return string.Join(" ", new[] { Фамилия, Имя, Отчество }.Where(x => !string.IsNullOrEmpty(x)));
        }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class ФайлОписПерСвед
    {
        [XmlAttribute]
        public ФайлОписПерСведКНД КНД { get; set; }
        [XmlAttribute]
        public string ДатаДок { get; set; }
        [XmlAttribute]
        public string ГодСвед { get; set; }
        [XmlAttribute]
        public string КодНО { get; set; }
        [XmlAttribute]
        public string НаимНО { get; set; }

        public void validate(string header, ref string result)
        {
            // Xml2017Helper.Date checks only the dd.mm.yyyy shape. "31.02.2020" passes and
            // "2020-02-01" is reported.
            Xml2017Helper.Check(header, "ДатаДок", ДатаДок, Xml2017Helper.Date, true, ref result);
            // ГодСвед may be left empty; when it is given, it must be exactly four digits.
            Xml2017Helper.Check(header, "ГодСвед", ГодСвед, "[0-9]{4}", false, ref result);
            Xml2017Helper.Check(header, "КодНО", КодНО, "[0-9]{4}", true, ref result);
            Xml2017Helper.Check(header, "НаимНО", НаимНО, null, true, ref result);
        }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class ФайлДокумент
    {
        [XmlElement("ВидСвед")]
        public ФайлДокументВидСвед[] ВидСвед { get; set; }
        public ФайлДокументСвТС СвТС { get; set; }
        public ФайлДокументСведВладТС СведВладТС { get; set; }
        [XmlAttribute]
        public string ИдДок { get; set; }
        [XmlAttribute]
        public ФайлДокументТипДок ТипДок { get; set; }

        public void validate(string header, ref string result)
        {
            Xml2017Helper.Check(header, "ИдДок", ИдДок, null, true, ref result);
            // An empty ВидСвед array is reported the same way as a null one.
            Xml2017Helper.Check(header, "ВидСвед", ВидСвед != null && ВидСвед.Length > 0, ref result);
            Xml2017Helper.Check(header, "СвТС", СвТС != null, ref result);
            // Both the owner block and the person or organisation inside it are required. A
            // missing Item is reported under the name СведВладТС.
            Xml2017Helper.Check(header, "СведВладТС", СведВладТС != null && СведВладТС.Item != null, ref result);
        }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class ФайлДокументСвТС
    {
        public ФайлДокументСвТССвРозыск СвРозыск { get; set; }
        public ПСМТип ПСМ { get; set; }
        public ПСМТип ПредПСМ { get; set; }
        public ГРЗТип ГосРегЗн { get; set; }
        public ГРЗТип ПредГосРегЗн { get; set; }
        [XmlAttribute]
        public string ИденНом { get; set; }
        [XmlAttribute]
        public string Марка { get; set; }
        [XmlAttribute]
        public string КодВидТС { get; set; }
        [XmlAttribute]
        public string ГодВып { get; set; }
        [XmlAttribute]
        public decimal МощДвигЛС { get; set; }
        /// <summary>
        /// Unlike ТипИнф, nothing sets this flag when МощДвигЛС is assigned. While it is false the
        /// power is left out of the XML, even if it is non-zero.
        /// </summary>
        [XmlIgnore]
        public bool МощДвигЛСSpecified { get; set; }
        [XmlAttribute]
        public decimal МощДвигКВт { get; set; }
        /// <summary>
        /// Works the same way as МощДвигЛСSpecified: МощДвигКВт is written only while this flag is
        /// true.
        /// </summary>
        [XmlIgnore]
        public bool МощДвигКВтSpecified { get; set; }
        [XmlAttribute]
        public string ДатаМощ { get; set; }
        [XmlAttribute]
        public ФайлДокументСвТСПризнРозыск ПризнРозыск { get; set; }

        /// <summary>
        /// ГодВып and ДатаМощ are optional but checked for form when given. ПСМ and ГосРегЗн must
        /// be present. СвРозыск, ПредПСМ and ПредГосРегЗн are not looked at.
        /// </summary>
        public void validate(string header, ref string result)
        {
            Xml2017Helper.Check(header, "ИденНом", ИденНом, null, true, ref result);
            Xml2017Helper.Check(header, "Марка", Марка, null, true, ref result);
            Xml2017Helper.Check(header, "КодВидТС", КодВидТС, null, true, ref result);
            Xml2017Helper.Check(header, "ГодВып", ГодВып, "[0-9]{4}", false, ref result);
            Xml2017Helper.Check(header, "ДатаМощ", ДатаМощ, Xml2017Helper.Date, false, ref result);
            Xml2017Helper.Check(header, "ПСМ", ПСМ != null, ref result);
            Xml2017Helper.Check(header, "ГосРегЗн", ГосРегЗн != null, ref result);
        }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class ФайлДокументСвТССвРозыск
    {
        [XmlAttribute]
        public string ДатаНачРоз { get; set; }
        [XmlAttribute]
        public string ДатаВозвр { get; set; }

        public void validate(string header, ref string result)
        {
            Xml2017Helper.Check(header, "ДатаНачРоз", ДатаНачРоз, Xml2017Helper.Date, true, ref result);
            Xml2017Helper.Check(header, "ДатаВозвр", ДатаВозвр, Xml2017Helper.Date, false, ref result);
        }
    }

    /// <summary>
    /// A ПСМ (the machine's passport): country, series (two letters) and number (six digits).
    /// </summary>
    [Serializable]
    public partial class ПСМТип
    {
        [XmlAttribute]
        public string СтранаПСМ { get; set; }
        [XmlAttribute]
        public string СерПСМ { get; set; }
        [XmlAttribute]
        public string НомПСМ { get; set; }
        [XmlAttribute]
        public string ДатаПСМ { get; set; }

        public void validate(string header, ref string result)
        {
            // Ё is added next to А-Я because it lies outside that Unicode range. Lowercase letters
            // fail, so "ве" is reported.
            Xml2017Helper.Check(header, "СерПСМ", СерПСМ, "[А-ЯЁA-Z]{2}", false, ref result);
            Xml2017Helper.Check(header, "НомПСМ", НомПСМ, "[0-9]{6}", false, ref result);
            Xml2017Helper.Check(header, "ДатаПСМ", ДатаПСМ, Xml2017Helper.Date, false, ref result);
        }

        /// <summary>
        /// Splits a ПСМ as written ("ВЕ 123456", "RU ВЕ 123456", "ВЕ123456") into its country (the
        /// first of three parts, else left as it is), series and number.
        /// </summary>
        public static void GetPsmTypeFromString(string psm, ref string country, ref string serial, ref string number)
        {
            // Removing empty entries means repeated spaces do not create empty parts. A null psm
            // throws at Trim.
            var parts = psm.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // With fewer than three parts, country is not assigned and keeps the value the caller
            // passed in.
            if (parts.Length > 2)
                country = parts[0];
            // The remaining parts are joined without spaces. "RU ВЕ 123456" gives the text
            // "ВЕ123456", and so do "ВЕ 123456" and "ВЕ123456". With four or more parts,
            // everything after the first is merged.
            var text = string.Concat(parts.Skip(parts.Length > 2 ? 1 : 0));
            // Math.Min keeps Substring in range for short text: "В" gives serial "В" and number
            // "". An empty psm gives "" for both.
            serial = text.Substring(0, Math.Min(2, text.Length));
            // The number is whatever follows the first two characters and is not checked here.
            // ПСМТип.validate reports it later if it is not six digits.
            number = text.Substring(serial.Length);
        }
    }

    /// <summary>
    /// A registration plate: number, series and region.
    /// </summary>
    [Serializable]
    public partial class ГРЗТип
    {
        [XmlAttribute]
        public string НомГРЗ { get; set; }
        [XmlAttribute]
        public string СерГРЗ { get; set; }
        [XmlAttribute]
        public string РегионГРЗ { get; set; }
        [XmlAttribute]
        public string ДатаГРЗ { get; set; }

        public void validate(string header, ref string result)
        {
            // The plate number is four digits or Cyrillic capitals and the series is two Cyrillic
            // letters. The region is two or three digits, so "77" and "177" pass and "7" fails.
            Xml2017Helper.Check(header, "НомГРЗ", НомГРЗ, "[0-9А-ЯЁ]{4}", true, ref result);
            Xml2017Helper.Check(header, "СерГРЗ", СерГРЗ, "[А-ЯЁ]{2}", true, ref result);
            Xml2017Helper.Check(header, "РегионГРЗ", РегионГРЗ, "[0-9]{2,3}", true, ref result);
            Xml2017Helper.Check(header, "ДатаГРЗ", ДатаГРЗ, Xml2017Helper.Date, false, ref result);
        }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class ФайлДокументСведВладТС
    {
        /// <summary>
        /// The element name follows the runtime type of Item: СведФЛ for a person and СведЮЛ for an
        /// organisation. On reading, the element name picks the type.
        /// </summary>
        [XmlElement("СведФЛ", typeof(ФайлДокументСведВладТССведФЛ))]
        [XmlElement("СведЮЛ", typeof(ФайлДокументСведВладТССведЮЛ))]
        public object Item { get; set; }
        [XmlAttribute]
        public string СерНомРегДок { get; set; }
        [XmlAttribute]
        public string ДатаВыдРегДок { get; set; }
        [XmlAttribute]
        public string СерНомПредРегДок { get; set; }
        [XmlAttribute]
        public string ДатаВыдПредРегДок { get; set; }
        [XmlAttribute]
        public string ДатаРегПрав { get; set; }
        [XmlAttribute]
        public string ДатаПрекрПрав { get; set; }

        /// <summary>
        /// Only the dates are checked. The document numbers and Item are left to
        /// ФайлДокумент.validate and to the owner's own validate.
        /// </summary>
        public void validate(string header, ref string result)
        {
            Xml2017Helper.Check(header, "ДатаВыдРегДок", ДатаВыдРегДок, Xml2017Helper.Date, false, ref result);
            Xml2017Helper.Check(header, "ДатаВыдПредРегДок", ДатаВыдПредРегДок, Xml2017Helper.Date, false, ref result);
            Xml2017Helper.Check(header, "ДатаРегПрав", ДатаРегПрав, Xml2017Helper.Date, true, ref result);
            Xml2017Helper.Check(header, "ДатаПрекрПрав", ДатаПрекрПрав, Xml2017Helper.Date, false, ref result);
        }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class ФайлДокументСведВладТССведФЛ
    {
        public ФИОТип ФИО { get; set; }
        public УдЛичнФЛТип УдЛичнФЛ { get; set; }
        public ФайлДокументСведВладТССведФЛАдрРФ АдрРФ { get; set; }
        [XmlAttribute]
        public string ИННФЛ { get; set; }
        [XmlAttribute]
        public string ДатаРожд { get; set; }
        [XmlAttribute]
        public ФайлДокументСведВладТССведФЛПризнГражд ПризнГражд { get; set; }
        [XmlAttribute]
        public string Гражд { get; set; }
        [XmlAttribute]
        public string АдрРФТекст { get; set; }

        public void validate(string header, ref string result)
        {
            // ИННФЛ is optional but must be twelve digits when given. Гражд is required as three
            // digits whatever ПризнГражд says, and АдрРФ is not checked.
            Xml2017Helper.Check(header, "ФИО", ФИО != null, ref result);
            Xml2017Helper.Check(header, "УдЛичнФЛ", УдЛичнФЛ != null, ref result);
            Xml2017Helper.Check(header, "ИННФЛ", ИННФЛ, "[0-9]{12}", false, ref result);
            Xml2017Helper.Check(header, "ДатаРожд", ДатаРожд, Xml2017Helper.Date, true, ref result);
            Xml2017Helper.Check(header, "Гражд", Гражд, "[0-9]{3}", true, ref result);
        }
    }

    /// <summary>
    /// An identity document: type code (two digits), series and number, date, issuer.
    /// </summary>
    [Serializable]
    public partial class УдЛичнФЛТип
    {
        [XmlAttribute]
        public string КодВидДок { get; set; }
        [XmlAttribute]
        public string СерНомДок { get; set; }
        [XmlAttribute]
        public string ДатаДок { get; set; }
        [XmlAttribute]
        public string ВыдДок { get; set; }

        public void validate(string header, ref string result)
        {
            // The type code must be exactly two digits, such as "21"; ВыдДок is not checked.
            Xml2017Helper.Check(header, "КодВидДок", КодВидДок, "[0-9]{2}", true, ref result);
            Xml2017Helper.Check(header, "СерНомДок", СерНомДок, null, true, ref result);
            Xml2017Helper.Check(header, "ДатаДок", ДатаДок, Xml2017Helper.Date, false, ref result);
        }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class ФайлДокументСведВладТССведФЛАдрРФ
    {
        /// <summary>
        /// The choice has only one element, so Item is written as АдрКЛАДР only when it holds an
        /// АдрКЛАДРТип.
        /// </summary>
        [XmlElement("АдрКЛАДР", typeof(АдрКЛАДРТип))]
        public object Item { get; set; }
    }

    /// <summary>
    /// An address in Russia by the KLADR parts.
    /// </summary>
    [Serializable]
    public partial class АдрКЛАДРТип
    {
        [XmlAttribute]
        public string Индекс { get; set; }
        [XmlAttribute]
        public string КодРегион { get; set; }
        [XmlAttribute]
        public string Район { get; set; }
        [XmlAttribute]
        public string Город { get; set; }
        [XmlAttribute]
        public string НаселПункт { get; set; }
        [XmlAttribute]
        public string Улица { get; set; }
        [XmlAttribute]
        public string Дом { get; set; }
        [XmlAttribute]
        public string Корпус { get; set; }
        [XmlAttribute]
        public string Кварт { get; set; }

        public void validate(string header, ref string result)
        {
            // The postal index is optional but must be six digits when given. The region code is
            // required and the other parts are free text.
            Xml2017Helper.Check(header, "Индекс", Индекс, "[0-9]{6}", false, ref result);
            Xml2017Helper.Check(header, "КодРегион", КодРегион, "[0-9]{2}", true, ref result);
        }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class ФайлДокументСведВладТССведЮЛ
    {
        [XmlAttribute]
        public string НаимОрг { get; set; }
        [XmlAttribute]
        public string ИННЮЛ { get; set; }
        [XmlAttribute]
        public string КПП { get; set; }
        [XmlAttribute]
        public string ОГРН { get; set; }

        public void validate(string header, ref string result)
        {
            Xml2017Helper.Check(header, "НаимОрг", НаимОрг, null, true, ref result);
            Xml2017Helper.Check(header, "ИННЮЛ", ИННЮЛ, "[0-9]{10}", true, ref result);
            Xml2017Helper.Check(header, "КПП", КПП, "[0-9]{9}", true, ref result);
            // Here ОГРН is optional, while for the sender in ФайлИдОтпр it is required.
            Xml2017Helper.Check(header, "ОГРН", ОГРН, "[0-9]{13}", false, ref result);
        }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public enum ФайлВерсФорм
    {
        /// <summary>
        /// XmlEnum gives the text written to the XML, "2.20", which cannot be a C# identifier.
        /// </summary>
        [XmlEnum("2.20")]
        Item220
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public enum ФайлТипИнф
    {
        /// <summary>
        /// These names are written as they stand. A is the default value 0.
        /// </summary>
        A,
        S,
        AD
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public enum ФайлОписПерСведКНД
    {
        /// <summary>
        /// The only allowed value of КНД, which is written as "1110279".
        /// </summary>
        [XmlEnum("1110279")]
        Item1110279
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public enum ФайлДокументТипДок
    {
        /// <summary>
        /// Item0 has the value 0, so a ТипДок that was never set is written as "0".
        /// </summary>
        [XmlEnum("0")]
        Item0,
        [XmlEnum("1")]
        Item1
    }

    /// <summary>
    /// The kind of the news: 1 registration, 2 deregistration, 3 change, 4 wanted.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public enum ФайлДокументВидСвед
    {
        /// <summary>
        /// The numeric value of each member is one less than its code: Item1 is 0 and is written
        /// "1", so casting to int does not give the code.
        /// </summary>
        [XmlEnum("1")]
        Item1,
        [XmlEnum("2")]
        Item2,
        [XmlEnum("3")]
        Item3,
        [XmlEnum("4")]
        Item4
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public enum ФайлДокументСвТСПризнРозыск
    {
        /// <summary>
        /// Item0 is the default, so ПризнРозыск is written as "0" unless it is set.
        /// </summary>
        [XmlEnum("0")]
        Item0,
        [XmlEnum("1")]
        Item1
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public enum ФайлДокументСведВладТССведФЛПризнГражд
    {
        /// <summary>
        /// Item0 is the default, so ПризнГражд is written as "0" unless it is set.
        /// </summary>
        [XmlEnum("0")]
        Item0,
        [XmlEnum("1")]
        Item1
    }
}
