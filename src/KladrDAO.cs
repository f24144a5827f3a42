/*
 * Reads and maintains an address classifier stored as Kladr, Street and House rows whose Code is a
 * fixed-width string of nested segments: two characters of region, then three each for district,
 * city and settlement, four for street, and two trailing characters on 13- and 17-character codes.
 * House codes continue from the first 15 characters of a street code with a four-character house
 * segment. Child lists are found by keeping a parent prefix, requiring the next segment to be
 * non-zero and the deeper ones zero. House strings are split into single numbers and corpus parts.
 * Postal indexes are found by zeroing segments from the deepest up until a record carries one.
 * Bulk loading, deletion and truncation run through the same unit of work, and a failed bulk load
 * clears the loaded table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Core.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace IS.DaldeNia.DAL.NSI
{
    /// <summary>
    /// Every query, raw SQL command and save below goes through the _unitOfWork field inherited
    /// from AbstractDAO, so all of them act on whichever unit of work was passed to the
    /// constructor.
    /// </summary>
    public class KladrDAO : IS.DaldeNia.Platform.DAL.Common.AbstractDAO<Kladr>, IAddressClassifierDAO
    {
        /// <summary>
        /// Hands the unit of work to the base class; the class declares no fields of its own.
        /// </summary>
        public KladrDAO(UnitOfWork unitOfWork) : base(unitOfWork)
        {
        }
        /// <summary>
        /// Returns the first Street whose AOGUID equals guid exactly, or null when none matches.
        /// </summary>
        public Street GetStreetByGUID(string guid)
        {
            return _unitOfWork.DbSet<Street>().Where(x => x.AOGUID == guid).FirstOrDefault();
        }
        /// <summary>
        /// Accepts a 13-character settlement code or a 17-character street code; any other length
        /// throws NotSupportedException before the database is queried, and a null code throws
        /// NullReferenceException.
        /// </summary>
        public List<Street> GetStreet(string code)
        {
            if (code.Length != 17 && code.Length != 13)
            {
                throw new NotSupportedException("Неверная длина кода.");
            }

            // Only the first 11 characters, region through settlement, are used, so both code
            // forms list every street of that settlement; a 17-character code does not narrow the
            // result to one street. Rows with '0000' in the street segment 11..14 are excluded.
            var effectiveCode = code.Substring(0, 11);
            var fillPartZeroString = new string('0', 4);

            var res = _unitOfWork.DbSet<Street>().Where(x => x.Code.StartsWith(effectiveCode) && x.Code.Substring(11, 4) != fillPartZeroString).ToList();
            // Uppercasing happens in memory after ToList, not in the query, and the list is
            // returned in whatever order the database produced.
            res.ForEach(x =>
            {
                // используется сортировка в интерфейсе пользователя, поэтому промежуточных преобразований не делаем
                x.Name = x.Name.ToUpper();
                x.Abbreviation = x.Abbreviation.ToUpper();
            });
            return res;
        }
        /// <summary>
        /// Builds single house entries from House rows whose HouseNumber holds comma-separated
        /// items. With flagHouses true it returns distinct house numbers, each with the corpus of
        /// the first item seen. With flagHouses false it returns every non-range item whose number
        /// equals numberHouseForHousing, one entry per item. Each produced House gets a fresh GUID
        /// and null as its ninth constructor argument.
        /// </summary>
        public List<House> GetHouse(string code, bool flagHouses, string numberHouseForHousing)
        {
            if (code.Length != 17 && code.Length != 13)
            {
                throw new NotSupportedException("Неверная длина кода.");
            }
            List<House> result = new List<House>();          
            // A 17-character street code keeps its first 15 characters and takes houses whose
            // segment 15..18 is not '0000'. A 13-character code matches every house whose code
            // starts with the 11-character settlement part, across all its streets.
            if (code.Length == 17)
            {
                var effectiveCode = code.Substring(0, 15);
                var fillPartZeroString = new string('0', 4);
                result = _unitOfWork.DbSet<House>().Where(x => x.Code.StartsWith(effectiveCode) && x.Code.Substring(15, 4) != fillPartZeroString).ToList();
            }
            else
            {
                var effectiveCode = code.Substring(0, 11);
                result = _unitOfWork.DbSet<House>().Where(x => x.Code.StartsWith(effectiveCode)).ToList();
            }     
           List<House> lstResult = new List<House>();
            List<House> lstResultbuild = new List<House>();
           foreach (House h in result)
           {
               // Markers are removed or shortened before splitting: 'двлд' and 'ДОС' disappear and
               // 'Ч(' and 'Н(' become '(', so such items take the range branch. Example:
               // 'Ч(2-10),5к1' becomes the items '(2-10)' and '5к1'.
               string[] adk = h.HouseNumber.Replace("двлд", "").Replace("Ч(", "(").Replace("Н(", "(").Replace("ДОС", "").Split(',');
               for (int i = 0; i <= adk.Length - 1; i++)
               {
                   // A range item is expanded in steps of two. First is read between '(' and the
                   // last '-', last between the first '-' and the last ')'; a non-numeric part
                   // makes int.Parse throw FormatException out of the method. Example '(1-7)':
                   // (7-1)/2 = 3, j runs 0..3 and adds 1, 3, 5, 7; '(1-6)' gives 1, 3, 5. When
                   // last is below first the loop does not run.
                   if (adk[i].Contains('('))
                   {                      
                          // двлд(1-7)
                            int firstHouse = int.Parse(adk[i].Substring(adk[i].IndexOf('(') + 1, adk[i].LastIndexOf('-') - adk[i].IndexOf('(') - 1));
                            int lastHouse = int.Parse(adk[i].Substring(adk[i].IndexOf('-') + 1, adk[i].LastIndexOf(')') - adk[i].IndexOf('-') - 1));
                            int period = 0;
                            for (int j = 0; j <= ((lastHouse - firstHouse) / 2); j++)
                            {
                                // Range entries go into lstResult even when flagHouses is false,
                                // where they are not returned; they carry the source row's Housing
                                // and skip numbers already present.
                                if (!lstResult.Exists(x => x.HouseNumber == (firstHouse + period).ToString().ToUpper()))                               
                                    lstResult.Add(new House((firstHouse + period).ToString(), h.Housing, h.Abbreviation, h.Code, h.Index, h.CodeIFNS,h.CodeTerritorialAreaIFNS, h.CodeOkato,null, System.Guid.NewGuid().ToString()));
                                period = period + 2;                               
                            }
                   }
                   else
                   {
                       // A null filter becomes an empty string, so the comparison below never
                       // involves null; an empty filter matches only items whose parsed number is
                       // empty but whose corpus is not.
                       if (numberHouseForHousing == null)
                       {
                           numberHouseForHousing = "";
                       }
                       string[] numberAndHousing = new string[]{"",""};
                       numberAndHousing = GetNumberAndHousing(adk[i]);                    
                           
                           // Items that parse to an empty number and an empty corpus, such as an
                           // item that was only 'ДОС', are dropped.
                           if (numberAndHousing[0] != "" || numberAndHousing[1] != "")
                           {
                               if (flagHouses)
                               {                                  
                                   // Duplicates are detected by number only, compared in upper
                                   // case, so '5к1' followed by '5к2' gives a single entry for 5
                                   // with corpus 1; items with an empty number are never added
                                   // here.
                                   if (!lstResult.Exists(x => x.HouseNumber == numberAndHousing[0].ToUpper()) && numberAndHousing[0] != "")                                    
                                       lstResult.Add(new House(numberAndHousing[0].ToUpper(), numberAndHousing[1].ToUpper(), h.Abbreviation, h.Code, h.Index, h.CodeIFNS, h.CodeTerritorialAreaIFNS, h.CodeOkato, null, System.Guid.NewGuid().ToString()));                            
                               }
                               else
                               {
                                   // The filter is compared with the number before uppercasing, so
                                   // it must match the case produced by GetNumberAndHousing;
                                   // entries added here are not deduplicated.
                                   if (numberHouseForHousing == numberAndHousing[0])
                                       lstResultbuild.Add(new House(numberAndHousing[0].ToUpper(), numberAndHousing[1].ToUpper(), h.Abbreviation, h.Code, h.Index, h.CodeIFNS, h.CodeTerritorialAreaIFNS, h.CodeOkato, null, System.Guid.NewGuid().ToString()));                               
                               }
                           }
                       }
                   }               
               
           }
           if (flagHouses)
           {
               return lstResult;
           }
           else
           {
               return lstResultbuild;
           }
        }

        /// <summary>
        /// Splits one house item into number [0] and corpus [1], both non-null. The number is
        /// everything before the last 'к' and the corpus everything after the first 'к': '12к3'
        /// gives '12' and '3', while '12' gives '12' and ''. The number is then normalized for
        /// spaces, word suffixes and underscores, and the corpus for underscores.
        /// </summary>
        private string[] GetNumberAndHousing(string houseNumbers)
        {
            string[] lst = new string[] { "", "" };
            if (houseNumbers.Contains('к'))
            {
                lst[0] = houseNumbers.Substring(0, houseNumbers.LastIndexOf('к'));
                lst[1] = houseNumbers.Substring(houseNumbers.IndexOf('к') + 1);
            }
            else
            {
                lst[0] = houseNumbers;
            }
            // Spaces are removed only when the last space is the first character, so ' 5' becomes
            // '5' while '5 стр1' is left alone.
            if (lst[0].Contains(' ') && lst[0].Substring(0, lst[0].LastIndexOf(' ')) == "")
            {
                lst[0] = lst[0].Replace(" ", "");               
            }
            // A space is inserted before 'лит', 'стр' and 'соор' only when text precedes the last
            // occurrence, and after 'влд' always; Replace acts on every occurrence. Examples:
            // '5стр1' becomes '5 стр1' and '7литер' becomes '7 литер'.
            if (lst[0].Contains("лит") && lst[0].Substring(0, lst[0].LastIndexOf("лит")) != "")                                               
                lst[0] = lst[0].Replace("лит", " лит");            
            if (lst[0].Contains("влд"))           
                lst[0] = lst[0].Replace("влд", "влд ");
            if (lst[0].Contains("стр") && lst[0].Substring(0, lst[0].LastIndexOf("стр")) != "")                                                                   
                lst[0] = lst[0].Replace("стр", " стр");
            if (lst[0].Contains("соор") && lst[0].Substring(0, lst[0].LastIndexOf("соор")) != "")
                lst[0] = lst[0].Replace("соор", " соор");                      
            // If the text after the last '_' is an integer, the span from the first to the last
            // '_' collapses to one '-': '10_2' gives '10-2'. A number ending in '_' loses its word
            // suffixes and underscores, so '5стр_', already '5 стр_', gives '5'. Underscores
            // alone, or an ending '_' whose span contains '_ стр_', give an empty number. Any
            // other '_' becomes '-'.
            if (lst[0].Contains("_"))
            {
                int a;
                //перед символом '_' символы '-23' 
                if (int.TryParse(lst[0].Substring(lst[0].LastIndexOf('_') + 1), out a))
                    lst[0] = lst[0].Replace(lst[0].Substring(lst[0].IndexOf('_'), lst[0].LastIndexOf('_') + 1 - lst[0].IndexOf('_')), "-");
                // есть слева символ '_ стр_6'
                    if (lst[0].Substring(lst[0].LastIndexOf('_') + 1) == "" && lst[0].Substring(lst[0].IndexOf('_'), lst[0].LastIndexOf('_') + 1 - lst[0].IndexOf('_')).Contains("_ стр_"))                    
                        lst[0] = "";                                            
                    // After a collapse no '_' remains, LastIndexOf returns -1 and Substring(0)
                    // yields the whole string, so '10-2' passes through unchanged.
                    if (lst[0].Substring(lst[0].LastIndexOf('_') + 1)=="")
                     if (lst[0].Replace("_","")=="")
                        lst[0] = "";                      
                     else                    
                        lst[0] = lst[0].Replace(" сооружение","").Replace(" соор","").Replace(" литер","").Replace(" лит","").Replace(" стр","").Replace("_","");
                    else
                         lst[0] = lst[0].Replace("_", "-");                                
            }
            // The corpus gets similar treatment without the integer case. An ending '_' strips the
            // words, matched without a leading space, or empties an underscores-only corpus. Any
            // '_' still present is then removed rather than turned into '-': '2_' gives '2' and
            // '3_4' gives '34'.
            if (lst[1].Contains("_"))
            {
                // есть слева символ '_ стр_6'
                if (lst[1].Substring(lst[1].LastIndexOf('_') + 1) == "" && lst[1].Substring(lst[1].IndexOf('_'), lst[1].LastIndexOf('_') + 1 - lst[1].IndexOf('_')).Contains("_ стр_"))                    
                    lst[1] = "";
                if (lst[1].Substring(lst[1].LastIndexOf('_') + 1) == "")
                    if (lst[1].Replace("_", "") == "")
                        lst[1] = "";                       
                    else                      
                        lst[1] = lst[1].Replace("сооружение","").Replace("соор","").Replace("литер","").Replace("лит","").Replace("стр","");                 
                if (lst[1].Contains("_") && lst[1][lst[1].IndexOf('_')] == '_')                    
                   lst[1] = lst[1].Replace("_", "");                                    
                else
                    lst[1] = lst[1].Replace("_", "-");             
            }
            return lst;
        }


        #region Методы IAddressClassifierDAO
        /// <summary>
        /// Дополняем код региона справа нулями до длины 13
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string GetCodeRegion(string code)
        {
            // Left padding with '0' turns a one-digit region into code form: '7' gives '07' and
            // then '0700000000000'. A longer input is not left-padded, and one of 13 or more
            // characters is returned unchanged.
            code = code.PadLeft(2, '0');
            code = code.PadRight(13, '0');
            return code;
        }
        public List<Kladr> GetRegionDictrict(string code)
        {
            // Effective length 2 keeps the region prefix, requires a non-zero segment at 2..4 and
            // zeros at 5..10.
            return GetKladr(code, 13, 3, 2);
        }
        /// <summary>
        /// Exposes the Kladr list through IAddressObject; the city, settlement and street variants
        /// below do the same over their typed queries.
        /// </summary>
        public List<IAddressObject> GetRegionDictrictObjects(string code)
        {
            return GetRegionDictrict(code).Cast<IAddressObject>().ToList();
        }
        public List<IAddressObject> GetCityObjects(string code)
        {
            return GetCity(code).Cast<IAddressObject>().ToList();
        }
        public List<IAddressObject> GetVillageObjects(string code)
        {
            return GetVillage(code).Cast<IAddressObject>().ToList();
        }
        public List<IAddressObject> GetStreetObjects(string code)
        {
            return GetStreet(code).Cast<IAddressObject>().ToList();
        }
        public List<Kladr> GetCity(string code)
        {

            // Effective length 5: non-zero segment at 5..7 and zeros at 8..10.
            return GetKladr(code, 13, 3, 5);
        }
        public List<Kladr> GetVillage(string code)
        {
            // Effective length 8: non-zero segment at 8..10; the zero run has length 0, so that
            // condition always holds.
            return GetKladr(code, 13, 3, 8);
        }
        /// <summary>
        /// Shared child query over Kladr codes. The zero run has length newCodeLength -
        /// (effectiveCodeLength + fillPartCodeLength) - 2, the 2 leaving the trailing pair
        /// unchecked. Example GetCity('7700100000000'): prefix '77001', segment 5..7 must differ
        /// from '000' and 8..10 must be '000', which matches '7700100200000'. Results are ordered
        /// by the stored Name, then uppercased. A code shorter than effectiveCodeLength makes
        /// Substring throw.
        /// </summary>
        private List<Kladr> GetKladr(string code, int newCodeLength, int fillPartCodeLength, int effectiveCodeLength)
        {
            var effectiveCode = code.Substring(0, effectiveCodeLength);
            var zeroString = new string('0', newCodeLength - (effectiveCodeLength + fillPartCodeLength) - 2);
            var fillPartZeroString = new string('0', fillPartCodeLength);

            var res = _unitOfWork.DbSet<Kladr>().Where(x => x.Code.StartsWith(effectiveCode) && x.Code.Substring(effectiveCodeLength + fillPartCodeLength, newCodeLength - (effectiveCodeLength + fillPartCodeLength) - 2) == zeroString && x.Code.Substring(effectiveCodeLength, fillPartCodeLength) != fillPartZeroString)
                .OrderBy(x => x.Name).ToList();
            res.ForEach(x =>
            {
                // используется сортировка в интерфейсе пользователя, поэтому промежуточных преобразований не делаем
                x.Name = x.Name.ToUpper();
                x.Abbreviation = x.Abbreviation.ToUpper();
            });
            return res;
        }
        #endregion

        #region Методы деления по слоям

        private static string GetTableName(string nameTable)
        {
            // The entity name plus 'Set' is bracket-quoted with any ']' doubled, as SQL Server
            // requires inside a quoted identifier: 'Street' gives '[StreetSet]'.
            return "[" + (nameTable + "Set").Replace("]", "]]") + "]";
        }

        public void DeleteAll(string nameTable)
        {

            // Issues one DELETE per two-digit prefix from '01%' to '99%', so rows whose Code
            // starts with '00' or a non-digit stay. A failing statement shows a message box and
            // the loop continues, so the method returns normally even when some prefixes failed.
            for (int i = 1; i < 100; i++)
            {
                try
                {
                    this._unitOfWork.ExecuteCommand(String.Format("Delete from {0} where Code like '{1:00}%'", GetTableName(nameTable), i));

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ошибка удаления: " + ex);
                }
            }
        }
        public void DeleteAll(string nameTable, int region)
        {
            try
            {
                // The region is formatted with at least two digits: 7 gives '07%', 123 gives
                // '123%'. Errors are shown in a message box, not thrown.
                this._unitOfWork.ExecuteCommand(String.Format("Delete from {0} where Code like '{1:00}%'", GetTableName(nameTable), region));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка удаления: " + ex);
            }
        }
        #endregion

        public void TruncateAll(string nameTable)
        {
            try
            {
                // Unlike DeleteAll, a failure is rethrown as ApplicationException whose message
                // embeds the original exception's full text; the original is not attached as
                // InnerException.
                this._unitOfWork.ExecuteCommand(String.Format("Truncate table {0}", GetTableName(nameTable)));
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ошибка удаления " + ex);
            }
        }


        /// <summary>
        /// Adds the non-null entities with the unit of work's tracker off and saves them in one
        /// SaveChanges; an array of only nulls saves nothing.
        /// </summary>
        private void BulkAdd<T>(T[] entities) where T : class
        {
            try
            {
                this._unitOfWork.TrackerEnabled(false);
                foreach (var e in entities)
                {
                    if (e != null)
                    {
                        _unitOfWork.DbSet<T>().Add(e);
                    }
                }
                this._unitOfWork.SaveChanges();
                // Reached only on success; the catch block turns tracking back on after a failure.
                this._unitOfWork.TrackerEnabled(true);
            }
            catch (Exception ex)
            {
                // On any failure tracking is switched back on and the whole table for T is emptied,
                // so that partly loaded data does not remain. The thrown message states this and
                // carries up to two levels of inner-exception text.
                this._unitOfWork.TrackerEnabled(true);
                // Cleanup uses DeleteAll, which removes only codes starting 01 to 99 and reports
                // its own errors by message box, so the exception below is thrown even if cleanup
                // partly failed.
                DeleteAll(typeof(T).Name);
                string innerMessage = ex.InnerException != null ? ex.InnerException.Message : "";
                string innerInnerMessage = ex.InnerException != null && ex.InnerException.InnerException != null ? ex.InnerException.InnerException.Message : "";
                throw new ApplicationException("При переносе КЛАДР произошла ошибка. Таблица КЛАДР очищена." + ex.Message + " " + innerMessage + " " + innerInnerMessage, ex);
            }
        }

        /// <summary>
        /// Each typed entry point clears its own table on failure: StreetSet, HouseSet or KladrSet,
        /// from typeof(T).Name plus 'Set'.
        /// </summary>
        public void BulkAddStreet(Street[] entities)
        {
            BulkAdd(entities);
        }
        public void BulkAddHouse(House[] entities)
        {
            BulkAdd(entities);
        }
        public void BulkAddKladr(Kladr[] entities)
        {
            BulkAdd(entities);
        }

        /// <summary>
        /// Возвращает индекс адресообразующего объекта и указывает в описательной части адрес адреса
        /// </summary>
        /// <param name="code"></param>
        /// <param name="descriptionIndex"></param>
        /// <returns></returns>
        public string GetIndex(string code, out string descriptionIndex)
        {
            // Walks up the hierarchy until a record has a non-blank Index, returning null if none
            // does. The code is padded with spaces, not zeros, to at least 2 and then 13
            // characters. A padded length of exactly 13 takes the first branch; any longer code
            // takes the street branch.
            string newCode;
            code = code.PadLeft(2);
            code = code.PadRight(13);

            String[] arrCode = new String[6];
            var currCode = code.ToCharArray();

            string index = null;
            descriptionIndex = "";

            // Tries the exact code, then with the settlement segment zeroed, then city, then
            // district, keeping the trailing pair. Example '5000300400500' tries '5000300400000',
            // '5000300000000' and '5000000000000'. descriptionIndex names the level whose record
            // was found, and a blank but non-null Index still sets it before falling through.
            if (code.Length == 13)
            {
                arrCode[0] = new string(currCode, 0, 2);
                arrCode[1] = new string(currCode, 2, 3);
                arrCode[2] = new string(currCode, 5, 3);
                arrCode[3] = new string(currCode, 8, 3);
                arrCode[4] = new string(currCode, 11, 2);

                // вынужденный шаг (для обеспечения быстродействия), т.к. нормативный подход обеспечивает очень медленную работу, т.к. хоть одна запись, но выбирает весь адрес     
                Kladr kladr = _unitOfWork.DbSet<Kladr>().SingleOrDefault(x => x.Code == code);              
                if (kladr != null)
                {
                    index = kladr.Index;
                    descriptionIndex = kladr.Index != null ? "Индекс нас.пункта." : "";
                }

                if (index == null || index.Trim() == "")
                {
                    newCode = string.Format("{0}{1}{2}000{3}", arrCode[0], arrCode[1], arrCode[2], arrCode[4]);
                    kladr = _unitOfWork.DbSet<Kladr>().SingleOrDefault(x => x.Code == newCode);
                    if (kladr != null)
                    {
                        index = kladr.Index;
                        descriptionIndex = kladr.Index != null ? "Индекс города." : "";
                    }
                    
                    if (index == null || index.Trim() == "")
                    {
                        newCode = string.Format("{0}{1}000000{2}", arrCode[0], arrCode[1], arrCode[4]);
                        kladr = _unitOfWork.DbSet<Kladr>().SingleOrDefault(x => x.Code == newCode);
                        if (kladr != null)
                        {
                            index = kladr.Index;
                            descriptionIndex = kladr.Index != null ? "Индекс района." : "";
                        }

                        if (index == null || index.Trim() == "")
                        {
                            newCode = string.Format("{0}000000000{1}", arrCode[0], arrCode[4]);
                            kladr = _unitOfWork.DbSet<Kladr>().SingleOrDefault(x => x.Code == newCode);
                            if (kladr != null)
                            {
                                index = kladr.Index;
                                descriptionIndex = kladr.Index != null ? "Индекс региона." : "";
                            }
                        }
                    }
                }             
            }
            else
            {
                // Expects a 17-character street code: the street row is tried first, then the
                // Kladr levels. SingleOrDefault throws InvalidOperationException when two rows
                // share a code, so codes must be unique in each table.
                Street street = _unitOfWork.DbSet<Street>().Where(x => x.Code == code).SingleOrDefault(); // сначала по улице
                if (street != null)
                {
                    index = street.Index;
                    descriptionIndex = street.Index != null ? "Индекс улицы." : "";
                }

                if (index == null || index.Trim() == "") // пробуем по пункту нас.
                {
                    // This path needs at least 17 characters, since the last slice reads positions
                    // 15..16.
                    arrCode[0] = new string(currCode, 0, 2);
                    arrCode[1] = new string(currCode, 2, 3);
                    arrCode[2] = new string(currCode, 5, 3);
                    arrCode[3] = new string(currCode, 8, 3);
                    arrCode[4] = new string(currCode, 11, 4);
                    arrCode[5] = new string(currCode, 15, 2);

                    // The full 17-character code is also tried against Kladr; a hit sets index but
                    // leaves descriptionIndex as the street lookup left it.
                    Kladr kladr = _unitOfWork.DbSet<Kladr>().Where(x => x.Code == code).SingleOrDefault();
                    index = kladr != null ? kladr.Index : null;

                    if (index == null || index.Trim() == "")
                    {
                        // Dropping the street segment 11..14 gives the 13-character settlement
                        // code, with the trailing pair taken from 15..16. Example
                        // '50003004005012300' gives '5000300400500', then '5000300400000',
                        // '5000300000000' and '5000000000000'.
                        newCode = string.Format("{0}{1}{2}{3}{4}", arrCode[0], arrCode[1], arrCode[2], arrCode[3], arrCode[5]);
                        kladr = _unitOfWork.DbSet<Kladr>().Where(x => x.Code == newCode).SingleOrDefault();
                        if (kladr != null)
                        {
                            index = kladr.Index;
                            descriptionIndex = kladr.Index != null ? "Индекс нас.пункта." : "";
                        }

                        if (index == null || index.Trim() == "") //пробуем по городу
                        {
                            newCode = string.Format("{0}{1}{2}000{3}", arrCode[0], arrCode[1], arrCode[2], arrCode[5]);
                            kladr = _unitOfWork.DbSet<Kladr>().Where(x => x.Code == newCode).SingleOrDefault();
                            if (kladr != null)
                            {
                                index = kladr.Index;
                                descriptionIndex = kladr.Index != null ? "Индекс города." : "";
                            }

                            if (index == null || index.Trim() == "")  // по району
                            {
                                newCode = string.Format("{0}{1}000000{2}", arrCode[0], arrCode[1], arrCode[5]);
                                kladr = _unitOfWork.DbSet<Kladr>().Where(x => x.Code == newCode).SingleOrDefault();
                                if (kladr != null)
                                {
                                    index = kladr.Index;
                                    descriptionIndex = kladr.Index != null ? "Индекс района." : "";
                                }

                                if (index == null || index.Trim() == "")   // по региону
                                {
                                    newCode = string.Format("{0}000000000{1}", arrCode[0], arrCode[5]);
                                    kladr = _unitOfWork.DbSet<Kladr>().Where(x => x.Code == newCode).SingleOrDefault();
                                    if (kladr != null)
                                    {
                                        index = kladr.Index;
                                        descriptionIndex = kladr.Index != null ? "Индекс региона." : "";
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Returns the input unchanged unless it has exactly 11 comma-separated parts and the
        /// uppercased first part matches a country's full name through CountryDAO on the same unit
        /// of work. In that case the first part becomes the country code and the uppercased parts
        /// are rejoined with commas. Null or blank input is returned as is.
        /// </summary>
        public string GetAddressOnKLADRFormatByString(string address)
        {
            string toAddress = address;


            if (!String.IsNullOrWhiteSpace(address))
            {
                address = address.ToUpper();
                String[] splitAddress = address.Split(',');
                if (splitAddress.Length == 11) //Если адрес иностранный
                {

                    CountryDAO countryDAO = new CountryDAO(this._unitOfWork);
                    var country = countryDAO.GetByFullName(splitAddress[0]);
                    if (country != null)
                    {
                        splitAddress[0] = country.CountryCode.ToString();
                        toAddress = String.Join(",", splitAddress);
                    }

                }

            }

            return toAddress;

        }

        /// <summary>
        /// Passes flagHouses true, so the housing filter is unused and range items such as '(1-7)'
        /// are expanded into separate numbers.
        /// </summary>
        public List<IAddressObject> GetHouses(string code)
        {
            // The street's houses: distinct house numbers with their corpus.
            return GetHouse(code, true, null).Cast<IAddressObject>().ToList();
        }

        /// <summary>
        /// Always returns a new empty list without querying; GetBuildings does the same for any
        /// arguments.
        /// </summary>
        public List<IAddressObject> GetRooms(string code)
        {
            return new List<IAddressObject>();
        }

        public List<IAddressObject> GetBuildings(string code, string guid, string houseNumber)
        {
            return new List<IAddressObject>();
        }
    }
}
