using System.Text.RegularExpressions;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// The checks behind the validate methods of the 2017 export format classes (Файл and its
    /// parts). ImnsLoader sets IsLogTxt: the classes report through ImnsHelper.LogOrShowException.
    /// </summary>
    public static class Xml2017Helper
    {
        public const string Date = @"[0-9]{2}\.[0-9]{2}\.[0-9]{4}";

        public static bool IsLogTxt { get; set; }

        /// <summary>
        /// Reports a required part that is missing.
        /// </summary>
        public static void Check(string header, string name, bool present, ref string result)
        {
            if (!present)
                ImnsHelper.LogOrShowException(IsLogTxt, string.Format("{0} Не заполнен обязательный реквизит \"{1}\".", header, name), ref result);
        }

        /// <summary>
        /// Reports a required value that is empty, and a value given out of its form (pattern, whole
        /// value).
        /// </summary>
        public static void Check(string header, string name, string value, string pattern, bool required, ref string result)
        {
            if (string.IsNullOrEmpty(value))
            {
                if (required)
                    Check(header, name, false, ref result);
            }
            else if (pattern != null && !Regex.IsMatch(value, "^(" + pattern + ")$"))
            {
                ImnsHelper.LogOrShowException(IsLogTxt, string.Format("{0} Значение \"{2}\" реквизита \"{1}\" не соответствует формату.", header, name, value), ref result);
            }
        }
    }
}
