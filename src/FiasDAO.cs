/*
 * Reads and maintains an address classifier kept in a separate SQL Server database (DaldeNiaFIAS
 * by default), with tables of address objects, houses and rooms. Database work goes through
 * short-lived connections built from BuildConnectionString. Statements run through ExecuteCommand,
 * and queries through DataSetExequteQuery, whose first result table is turned into entities by the
 * *FromDataSet mappers. Those mappers fill only the columns a query returns. Lookups by GUID climb
 * from room to house to address object and then up the ParentGUID chain in GetAllLevelsByChild.
 * Maintenance methods truncate or delete region data, rebuild indexes through stored procedures
 * and create the database from a GO-separated script file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    /// <summary>
    /// Implements the classifier interface with hand-written SQL over ADO.NET. It declares no
    /// instance fields, so each public method builds its own connection from the Current settings
    /// and returns detached objects.
    /// </summary>
    public class FiasDAO: AbstractDAO<FiasAddressObject>,IAddressClassifierDAO
    {
        /// <summary>
        /// Used only as the connection-string ConnectTimeout, in seconds. Commands get their own
        /// 10000-second CommandTimeout instead.
        /// </summary>
        private const int DefaultCommandTimeout = 6000;
           
        public FiasDAO(UnitOfWorkBase context) : base(context) { }
        /// <summary>
        /// Выполнить команду не возвращающую результат
        /// </summary>
        /// <param name="command"></param>
        private void ExecuteCommand(string command,string InitialCatalog="DaldeNiaFIAS", params SqlParameter[] parameters)
        {
            // A fresh connection is made for each call and disposed at the end of the using block,
            // even when ExecuteNonQuery throws; the exception still reaches the caller. Because
            // parameters follow the optional catalog, callers that pass parameters must name the
            // catalog too, as DropIndexesByTable does.
            using (SqlConnection myConnection = new SqlConnection(BuildConnectionString(InitialCatalog)))
            {
                myConnection.Open();
                // CommandTimeout is in seconds, so long statements such as TRUNCATE or script
                // batches get a large window before being cancelled.
                var myCommand = new SqlCommand(command, myConnection) { CommandTimeout = 10000 };
                myCommand.Parameters.AddRange(parameters);
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            } 
        }
        /// <summary>
        /// Создать строковый параметр запроса
        /// </summary>
        private static SqlParameter CreateParameter(string name, string value)
        {
            // A null value becomes an empty string, so the SQL sees '' rather than NULL. For
            // example, a null guid passed to GetAddressObjectByGuid searches for AOGUID = ''.
            return new SqlParameter(name, value ?? string.Empty);
        }
        /// <summary>
        /// Поулчить строку подключения к ФИАС базе
        /// </summary>
        /// <returns></returns>
        public string BuildConnectionString(string InitialCatalog= "DaldeNiaFIAS")
        {
            // Uses SQL Server authentication with the administrator login from Current.
            // Enlist=false keeps the connection out of any ambient System.Transactions
            // transaction, so these statements commit on their own, apart from the caller's unit
            // of work.
            var sc_builder = new SqlConnectionStringBuilder
            {
                DataSource = Current.ServerName,
                InitialCatalog = InitialCatalog,
                IntegratedSecurity = false,
                UserID = Current.DbAdminLogin,
                Password = Current.DbAdminPassword,
                ConnectTimeout = DefaultCommandTimeout,
                Enlist = false
            };

            return sc_builder.ToString();
        }
        /// <summary>
        /// Удалить индексы таблицы по имени
        /// </summary>
        /// <param name="tableName"></param>
        public void DropIndexesByTable(string tableName)
        {
            // The table name travels as a parameter to spDropIndexesFias. That procedure lives in
            // the FIAS catalog, because CreateFiasDataBase runs the batch that defines it there.
            ExecuteCommand("EXEC spDropIndexesFias @tableName", "DaldeNiaFIAS", CreateParameter("@tableName", tableName));
        }
        /// <summary>
        /// Создать индексы таблицы по имени
        /// </summary>
        /// <param name="tableName"></param>
        public void CreateIndexesByTable(string tableName)
        {
            // The table name is spliced into the procedure name, so for HouseFiasSet this runs
            // spCreateHouseFiasSetIndexesTemp in the default catalog. A table with no such
            // procedure makes ExecuteNonQuery throw a SqlException.
            ExecuteCommand("EXEC spCreate"+tableName+"IndexesTemp");
        }


        /// <summary>
        /// Зачистить все данные в таблицах
        /// </summary>
        /// <param name="nameTable"></param>
        public void TruncateAll(string nameTable,string InitialCatalog= "DaldeNiaFIAS")
        {
            try
            {
                // TRUNCATE takes the table name verbatim and runs in the given catalog. This lets
                // ChangeClassifier clear both the main database and the FIAS one.
                ExecuteCommand("Truncate table " + nameTable, InitialCatalog);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as an ApplicationException. Its message carries the
                // original exception's ToString text, stack trace included.
                throw new ApplicationException("Ошибка удаления " + ex);
            }
        }

        public bool CheckHouseByRegion(int RegionCode)
        {
            // The number is formatted with plain ToString, so region 25 is compared as the string
            // '25'.
            string region = RegionCode.ToString();
            // Looks only at houses attached to active (ActStatus = 1) address objects of the
            // region; TOP 1 stops at the first match.
            string query = "Select TOP 1 * FROM ( Select h.* FROM FiasAddressObjectSet f JOIN HouseFiasSet h ON f.AOGUID = h.AOGUID WHERE f.RegionCode = '" +
                           region + "' AND f.ActStatus=1) t";
            // The row is loaded only to test for presence. A region with no such house gives an
            // empty table and false.
            var list = DataSetExequteQuery(query).Tables[0].AsEnumerable().Select(h => h).ToList();
            return list.Count > 0;
        }

        public bool CheckRoomsByRegion(int RegionCode)
        {
            string region = RegionCode.ToString();
            // Rooms carry their own RegionCode column, so unlike the house check no join to
            // address objects is needed and status is not considered.
            string query = " Select TOP 1 * FROM RoomFiasSet r WHERE r.RegionCode = '" + region + "'";
            var list = DataSetExequteQuery(query).Tables[0].AsEnumerable().Select(r => r).ToList();
            return list.Count > 0;
        }

        public void DeleteHousesByRegion(int RegionCode)
        {
            string region = RegionCode.ToString();
            // Deletes houses whose address object is active and in the region, matching the
            // derived rows back to HouseFiasSet by HouseId. Houses under inactive address objects
            // of the same region stay in place.
            ExecuteCommand(@"Delete HouseFiasSet from
            (Select hs.* from HouseFiasSet hs JOIN  FiasAddressObjectSet fs ON hs.AOGUID = fs.AOGUID AND fs.ActStatus = 1 WHERE fs.regionCode = '"+ region + @"' ) as selected
            Where HouseFiasSet.HouseId = selected.HouseId", "DaldeNiaFIAS");
        }

        public void DeleteRoomsByRegion(int RegionCode)
        {
            string region = RegionCode.ToString();
            // Removes every room with that region code directly, whatever the state of its house
            // or address object.
            ExecuteCommand(@" DELETE RoomFiasSet Where RegionCode = '" + region + "'", "DaldeNiaFIAS");
        }

        /// <summary>
        /// Получить только активные(Актульные) объекты
        /// </summary>
        /// <returns></returns>
        private IQueryable<FiasAddressObject> DbSetViewActive(bool ActiveStatus)
        {
            int status = Convert.ToInt32(ActiveStatus);
            return DbSet.AsNoTracking().Where(x => x.ActStatus == status);
        }
        /// <summary>
        /// выполнить получения датасета по запросу
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        private DataSet DataSetExequteQuery(string query, params SqlParameter[] parameters)
        {
            // Always targets the default FIAS catalog; unlike ExecuteCommand, there is no catalog
            // argument.
            var builder= BuildConnectionString();
            using (SqlConnection myConnection = new SqlConnection(builder))
            {
                myConnection.Open();

                // The parameters are attached to the adapter's select command. Fill loads every
                // result set, but the mappers read only Tables[0].
                SqlDataAdapter myDataAdapter = new SqlDataAdapter(query, myConnection);
                myDataAdapter.SelectCommand.Parameters.AddRange(parameters);
                DataSet myDataSet = new DataSet();
                myDataAdapter.Fill(myDataSet);
                // The DataSet is disconnected, so its rows stay readable after the connection is
                // disposed on leaving the block.
                return myDataSet;
            }
        }
        /// <summary>
        /// Получить обьекты из результатов запроса
        /// </summary>
        /// <param name="Ds"></param>
        /// <param name="ParentObject"></param>
        /// <returns></returns>
        private IEnumerable<FiasAddressObject> GetObjectFromDataSet(DataSet Ds, FiasAddressObject ParentObject = null)
        {
            // Each property is set only if the query returned that column; otherwise it stays
            // null. DataColumnCollection.Contains and Field lookups ignore case, so 'FORMALNAME'
            // matches a FormalName column. Every object shares the given ParentObject but gets its
            // own empty child list, which GetAllLevelsByChild later fills.
            IEnumerable<FiasAddressObject> sqlResult = Ds.Tables[0].AsEnumerable().Select(m => new FiasAddressObject
            {
                AOGUID = m.Table.Columns.Contains("AOGUID") ? m.Field<string>("AOGUID") : null,
                AOId = m.Table.Columns.Contains("AOID") ? m.Field<string>("AOID") : null,
                AOLevel = m.Table.Columns.Contains("AOLEVEL") ? m.Field<int?>("AOLEVEL") : null,
                RegionCode = m.Table.Columns.Contains("REGIONCODE") ? m.Field<string>("REGIONCODE") : null,
                Code = m.Table.Columns.Contains("CODE") ? m.Field<string>("CODE") : null,
                FormalName = m.Table.Columns.Contains("FORMALNAME") ? m.Field<string>("FORMALNAME").ToUpper() : null,
                ShortName = m.Table.Columns.Contains("SHORTNAME") ? m.Field<string>("SHORTNAME").ToUpper() : null,
                ParentGUID = m.Table.Columns.Contains("PARENTGUID") ? m.Field<string>("PARENTGUID") : null,
                PostalCode = m.Table.Columns.Contains("PostalCode") ? m.Field<string>("PostalCode") : null,
                ParentFiasAddressObject = ParentObject,
                ChildFiasAddressObject = new List<FiasAddressObject>()
            }).OrderBy(x => x.FormalName);
            // The sequence is lazy: nothing is mapped until it is enumerated. Enumerating it twice
            // builds new, separate objects each time.
            return sqlResult;
        }

        private IEnumerable<HouseFias> GetHouseFromDataSet(DataSet Ds, FiasAddressObject ParentObject = null)
        {
            // Houses are sorted by HouseNum before merging. Enumerable.OrderBy is stable, so among
            // rows with the same number the one earliest in query order is kept.
            IEnumerable<HouseFias> sqlResult = Ds.Tables[0].AsEnumerable().Select(m => new HouseFias
            {
                AOGUID = m.Table.Columns.Contains("AOGUID") ? m.Field<string>("AOGUID") : null,
                PostalCode = m.Table.Columns.Contains("PostalCode") ? m.Field<string>("PostalCode") : null,
                HouseNum = m.Table.Columns.Contains("HouseNum") ? m.Field<string>("HouseNum") : null,
                EstStatus = m.Table.Columns.Contains("EstStatus") ? m.Field<int?>("EstStatus") : null,
                StrStatus = m.Table.Columns.Contains("StrStatus") ? m.Field<int?>("StrStatus") : null,
                Estate = m.Table.Columns.Contains("Estate") ? m.Field<string>("Estate") : null,
                HouseGUID = m.Table.Columns.Contains("HouseGUID") ? m.Field<string>("HouseGUID") : null,
                BuildNum = m.Table.Columns.Contains("BuildNum") ? m.Field<string>("BuildNum") : null,
                StrucNum = m.Table.Columns.Contains("StrucNum") ? m.Field<string>("StrucNum") : null,
                Structure = m.Table.Columns.Contains("Structure") ? m.Field<string>("Structure") : null,
                Counter = m.Table.Columns.Contains("Counter") ? m.Field<int?>("Counter") : null,
                Code = m.Table.Columns.Contains("Code") ? m.Field<string>("Code") : null,
                ParentFiasAddressObject = ParentObject,
            }).OrderBy(x => x.HouseNum);
            //Оставляем только уникальные записи
            List<HouseFias> resultList = new List<HouseFias>();
            // Rows sharing a HouseNum collapse into one entry: the first is kept, and once another
            // appears its HouseGUID and Code are blanked. Example: rows (5, g1), (5, g2), (7, g3)
            // yield house 5 with HouseGUID '' and house 7 with g3. Two null HouseNums also count
            // as equal.
            foreach (var house in sqlResult)
            {
                // SingleOrDefault never sees two matches, because the list never holds two entries
                // with the same number. The linear scan makes the merge quadratic in the row
                // count.
                var contains = resultList.SingleOrDefault(x => x.HouseNum == house.HouseNum);
                if (contains == null)
                    resultList.Add(house);
                else
                {
                    contains.HouseGUID = string.Empty;
                    contains.Code = string.Empty;
                }
            }

            return resultList;
        }

        private IEnumerable<RoomFias> GetRoomFromDataSet(DataSet ds)
        {
            // Uses the same column-guarded mapping as houses but without merging: every room row
            // becomes an object, lazily sorted by FlatNumber.
            IEnumerable<RoomFias> result = ds.Tables[0].AsEnumerable().Select(m => new RoomFias
            {
                RoomGUID = m.Table.Columns.Contains("RoomGUID") ? m.Field<string>("RoomGUID") : null,
                HouseGUID = m.Table.Columns.Contains("HouseGuid") ? m.Field<string>("HouseGuid") : null,
                RegionCode = m.Table.Columns.Contains("RegionCode") ? m.Field<string>("RegionCode") : null,
                FlatNumber = m.Table.Columns.Contains("FlatNumber") ? m.Field<string>("FlatNumber") : null,
                FlatType = m.Table.Columns.Contains("FlatType") ? m.Field<int?>("FlatType") : null,
                PostalCode = m.Table.Columns.Contains("PostalCode") ? m.Field<string>("PostalCode") : null,
                LiveStatus = m.Table.Columns.Contains("LiveStatus") ? m.Field<int?>("LiveStatus") : null,
                RoomType = m.Table.Columns.Contains("RoomType") ? m.Field<int?>("RoomType") : null,
                RoomTypeString = m.Table.Columns.Contains("RoomTypeString") ? m.Field<string>("RoomTypeString") : null,
                FlatTypeString = m.Table.Columns.Contains("FlatTypeString") ? m.Field<string>("FlatTypeString") : null,

            }).OrderBy(x => x.FlatNumber);
            return result;
        }
        /// <summary>
        /// Получить обьекты из результатов запроса
        /// </summary>
        /// <param name="query"></param>
        /// <param name="ParentObject"></param>
        /// <returns></returns>
        private IEnumerable<FiasAddressObject> GetObjectFromDataSet(string query, FiasAddressObject ParentObject = null, params SqlParameter[] parameters)
        {
            // Runs the query against the FIAS catalog and passes the first table to the
            // column-guarded address-object mapper.
            DataSet Ds = DataSetExequteQuery(query, parameters);
            return GetObjectFromDataSet(Ds, ParentObject);
        }
        /// <summary>
        /// Получить обьекты из результатов запроса
        /// </summary>
        /// <param name="query"></param>
        /// <param name="ParentObject"></param>
        /// <returns></returns>
        private IEnumerable<HouseFias> GetHouseFromDataSet(string query, FiasAddressObject ParentObject = null, params SqlParameter[] parameters)
        {
            // House queries always pass through the HouseNum merge, even when they select a single
            // GUID.
            DataSet Ds = DataSetExequteQuery(query, parameters);
            return GetHouseFromDataSet(Ds, ParentObject);
        }

        /// <summary>
        /// Получить обьекты из результатов запроса
        /// </summary>
        /// <param name="query"></param>
        /// <param name="ParentObject"></param>
        /// <returns></returns>
        private IEnumerable<HouseFias> GetBuildingsFromDataSet(string query, FiasAddressObject ParentObject = null, params SqlParameter[] parameters)
        {
            // Unlike the house path, this uses the building mapper, which does not merge rows by
            // HouseNum. The BuildingeFias objects are returned as a HouseFias sequence, which
            // compiles only because BuildingeFias derives from HouseFias.
            DataSet Ds = DataSetExequteQuery(query, parameters);
            return GetBuildingFromDataSet(Ds, ParentObject);
        }
        /// <summary>
        /// Получить обьекты из результатов запроса
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        private IEnumerable<RoomFias> GetRoomFromDataSet(string query, params SqlParameter[] parameters)
        {
            // Room queries keep every row, since the room mapper does no merging.
            var Ds = DataSetExequteQuery(query, parameters);
            return GetRoomFromDataSet(Ds);
        }
        /// <summary>
        /// Получить все объекты ФИАС с определенным уровнем
        /// </summary>
        /// <param name="Level"></param>
        /// <returns></returns>
        public List<FiasAddressObject> GetObjectByLevel(EnumAddressObjectLevel Level, bool? ActiveStatus = true)
        {
            // Unlike the other lookups, this method fills its own DataSet and maps with direct
            // casts. Every selected column except ParentGUID must therefore be non-NULL.
            // ParentGUID goes through Field, which turns NULL into null for top-level objects.
            var builder = BuildConnectionString();
            using (SqlConnection mySqlConnection = new SqlConnection(builder))
            {
                // Level and status are formatted into the SQL as integers. Only an explicit false
                // gives ActStatus=0, so both true and null select active rows.
                string query = String.Format(@"Select distinct AOGUID,AOID,AOLEVEL,RegionCode,ParentGUID,CODE,FormalName,ShortName, RegionCode FROM FiasAddressObjectSet WHERE AOLEVEL = {0} AND ActStatus={1}", (int)Level, ActiveStatus == false ? 0 : 1);

                mySqlConnection.Open();
                SqlDataAdapter myDataAdapter = new SqlDataAdapter(query, mySqlConnection);
                DataSet myDataSet = new DataSet();
                myDataAdapter.Fill(myDataSet);
                // Row indexers ignore case, so the upper-case names here match the columns as
                // selected.
                return myDataSet.Tables[0].AsEnumerable().Select(m => new FiasAddressObject
                {
                    AOGUID = (string)m["AOGUID"],
                    AOId = (string)m["AOID"],
                    AOLevel = (int)m["AOLEVEL"],
                    ParentGUID = m.Field<string>("ParentGUID"),
                    Code = (string)m["CODE"],
                    FormalName = ((string)m["FORMALNAME"]).ToUpper(),
                    ShortName = ((string)m["SHORTNAME"]).ToUpper(),
                    RegionCode = ((string)m["REGIONCODE"]).ToUpper(),
                }).ToList();
            }
        }

        public List<FiasAddressObject> GetObjectByParent(FiasAddressObject ParentObject)
        {
            // Returns only the active direct children. The mapper sets each child's
            // ParentFiasAddressObject to the object passed in.
            string query=
            @"Select distinct AOGUID,AOID,AOLEVEL,RegionCode,ParentGUID,CODE,FormalName,ShortName, PostalCode FROM FiasAddressObjectSet WHERE ParentGUID IS NOT NULL AND ParentGUID = @parentGuid AND ActStatus=1";
            // ParentObject must be non-null, since its AOGUID is read to build the parameter. The
            // extra OrderBy repeats the mapper's order by FormalName.
            return GetObjectFromDataSet(query, ParentObject, CreateParameter("@parentGuid", ParentObject.AOGUID)).OrderBy(x => x.FormalName).ToList();
        }


        private List<FiasAddressObject> GetObjectByParentCode(EnumAddressObjectLevel Level, string code)
        {
            // The region is the first two characters of the parent code, so a code beginning with
            // 25 limits the search to region '25'. A code shorter than two characters makes
            // Substring throw ArgumentOutOfRangeException.
            string regionCode = code.Substring(0, 2);
            // Finds active objects at the requested level whose direct parent has exactly this
            // code. AOID and RegionCode are not selected, so they stay null in the results.
            string query =
                 string.Format(@"Select distinct f.AOGUID,f.AOLEVEL,f.ParentGUID,f.CODE,f.FormalName,f.ShortName, f.PostalCode from FiasAddressObjectSet f 
                            JOIN fiasAddressObjectSet fParent ON f.ParentGUID = fParent.AOGUID AND fParent.code = @code
                            where f.AOLEVEL = {0} AND f.RegionCode = @regionCode AND f.ActStatus=1", (int)Level);
            return GetObjectFromDataSet(query, null, CreateParameter("@code", code), CreateParameter("@regionCode", regionCode)).OrderBy(x => x.FormalName).ToList();
        }

        /// <summary>
        /// Получить адресный обьект по GUID
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public FiasAddressObject GetAddressObjectByGuid(string guid)
        {
            // Only active records match. Results come back ordered by name and the first is taken,
            // so a GUID with no active row gives null.
            string query = 
                @"Select distinct AOGUID,AOID,AOLEVEL,RegionCode,ParentGUID,CODE,FormalName,ShortName, PostalCode FROM FiasAddressObjectSet WHERE AOGUID = @guid AND ActStatus=1";
            return GetObjectFromDataSet(query, null, CreateParameter("@guid", guid)).FirstOrDefault();    
        }

        public HouseFias GetHouseByGuid(string guid)
        {
            // No ActStatus filter here. Status names come from left joins that skip id 0, so a
            // house with status 0 gets a null Estate or Structure.
            string query =
                @"Select distinct hs.AOGUID, hs.PostalCode, hs.HouseNum, est.Name AS Estate, hs.HouseGUID, hs.BuildNum, hs.StrucNum, stst.ShortName AS Structure, hs.PostalCode
                                FROM HouseFiasSet hs
                                LEFT JOIN EstateStatusSet est ON est.EststatId = hs.EstStatus AND est.EststatId <> 0
	                            LEFT JOIN StructureStatusSet stst ON stst.StrStatId = hs.StrStatus AND stst.StrStatId <> 0
                                WHERE HouseGUID = @guid";
            return GetHouseFromDataSet(query, null, CreateParameter("@guid", guid)).FirstOrDefault();
        }

        public RoomFias GetRoomByGuid(string guid)
        {
            // Room-type and flat-type names are joined the same way, with id 0 giving null
            // strings. The result is null when the GUID is not a room.
            string query =
                @"Select distinct RoomGUID, HouseGuid, RegionCode, FlatNumber, FlatType, PostalCode, LiveStatus, RoomType, rt.ShortName as RoomTypeString, ft.ShortName as FlatTypeString
                                FROM RoomFiasSet r
                                LEFT JOIN FlatTypeSet ft ON r.FlatType = ft.FlTypeId AND ft.FlTypeId<>0
                                LEFT JOIN RoomTypeSet rt ON r.RoomType = rt.RmTypeId AND rt.RmTypeId<>0
                                WHERE RoomGUID = @guid";
            var result = DataSetExequteQuery(query, CreateParameter("@guid", guid));
            return GetRoomFromDataSet(result).FirstOrDefault();
        }
        /// <summary>
        /// Получить родителя для переданого элеметна FIAS
        /// </summary>
        /// <param name="ChildObject"></param>
        /// <returns></returns>
        public FiasAddressObject GetParent(FiasAddressObject ChildObject)
        {
            // Looks up the parent whatever its ActStatus, unlike GetAddressObjectByGuid. A null
            // ParentGUID is sent as '' by CreateParameter.
            string query = @"Select distinct AOGUID,AOID,AOLEVEL,RegionCode,ParentGUID,CODE,FormalName,ShortName, PostalCode FROM FiasAddressObjectSet WHERE AOGUID = @parentGuid";
            return GetObjectFromDataSet(query, null, CreateParameter("@parentGuid", ChildObject.ParentGUID)).FirstOrDefault();
        }
        
        /// <summary>
        /// Получить ДОМА по GUID Id родителя
        /// </summary>
        /// <param name="Parent"></param>
        /// <returns></returns>
        public List<HouseFias> GetHouseByParentGuid(FiasAddressObject Parent)
        {
            // Returns all houses under the address object. No CODE column is selected, so Code
            // stays null unless the merge step blanks it to ''.
            string query =
                @"Select distinct hs.AOGUID, hs.PostalCode, hs.HouseNum, est.Name AS Estate, hs.HouseGUID, hs.BuildNum, hs.StrucNum, stst.ShortName AS Structure, hs.Counter
                                FROM HouseFiasSet hs
                                LEFT JOIN EstateStatusSet est ON est.EststatId = hs.EstStatus AND est.EststatId <> 0
	                            LEFT JOIN StructureStatusSet stst ON stst.StrStatId = hs.StrStatus AND stst.StrStatId <> 0
                                WHERE AOGUID = @parentGuid";
            return GetHouseFromDataSet(query, null, CreateParameter("@parentGuid", Parent.AOGUID)).ToList();
        }

        public List<IAddressObject> GetHouses(string giud)
        {
            // Each house code is the address object's Code with the house Counter appended; for
            // example, code X with Counter 3 gives X3. Results are then merged by HouseNum, so a
            // repeated house number loses its code.
            string query = @"Select distinct hs.AOGUID, hs.PostalCode, hs.HouseNum, est.Name AS Estate, hs.HouseGUID, hs.BuildNum, hs.StrucNum, stst.ShortName AS Structure, hs.Counter, fs.Code + CAST(hs.Counter as varchar) as CODE
                                FROM HouseFiasSet hs
                                LEFT JOIN EstateStatusSet est ON est.EststatId = hs.EstStatus AND est.EststatId <> 0
	                            LEFT JOIN StructureStatusSet stst ON stst.StrStatId = hs.StrStatus AND stst.StrStatId <> 0
                                LEFT JOIN FiasAddressObjectSet fs ON fs.AOGUID = hs.AOGUID
                                WHERE hs.AOGUID = @guid";
            return GetHouseFromDataSet(query, null, CreateParameter("@guid", giud)).Cast<IAddressObject>().ToList();
        }

        public List<IAddressObject> GetRooms(string parentGuid)
        {
            // Rooms are returned as IAddressObject to satisfy the interface; the list holds the
            // same RoomFias objects.
            return GetRoomsByParentGuid(parentGuid).Cast<IAddressObject>().ToList();
        }

        public List<RoomFias> GetRoomsByParentGuid(string ParentGuid)
        {
            // Matches rooms by their HouseGUID, so the parent here is a house, not an address
            // object.
            string query = @"Select distinct RoomGUID, HouseGuid, RegionCode, FlatNumber, FlatType, PostalCode, LiveStatus, RoomType, rt.ShortName as RoomTypeString, ft.ShortName as FlatTypeString
                                FROM RoomFiasSet r
                                LEFT JOIN FlatTypeSet ft ON r.FlatType = ft.FlTypeId AND ft.FlTypeId<>0
                                LEFT JOIN RoomTypeSet rt ON r.RoomType = rt.RmTypeId AND rt.RmTypeId<>0
                                WHERE HouseGUID = @parentGuid";
            return GetRoomFromDataSet(query, CreateParameter("@parentGuid", ParentGuid)).ToList();
        }


        public List<object> GetAllAddressLevelsByGUID(string guid)
        {
            // Tries the GUID as an address object, then as a house, then as a room, and returns at
            // the first hit. The list runs from the top level down to the address object, followed
            // by the house and room where they apply. If nothing matches, the list is empty.
            List<object> levels = new List<object>();
            //Найдем адресный объект
            var addressObject = GetAddressObjectByGuid(guid);
            if (addressObject != null)
            {
                // GetAllLevelsByChild already includes the object itself, ordered by AOLevel.
                foreach (var level in GetAllLevelsByChild(addressObject))
                {
                    levels.Add(level);
                }

                return levels;
            }
            //Если не нашли адреснй объект . нипдет дом
            var house = GetHouseByGuid(guid);
            if (house != null)
            {
                // The house is appended after its address-object chain, so the list keeps its
                // top-down order.
                var address_object_from_parent = GetAddressObjectByGuid(house.AOGUID);
                foreach (var level in GetAllLevelsByChild(address_object_from_parent))
                {
                    levels.Add(level);
                }
                levels.Add(house);
                return levels;
            }

            var room = GetRoomByGuid(guid);
            if (room != null)
            {
                // A room climbs through its house to the address object before the same chain is
                // built.
                var house_from_parent = GetHouseByGuid(room.HouseGUID);
                var address_object_from_parent = GetAddressObjectByGuid(house_from_parent.AOGUID);
                foreach (var level in GetAllLevelsByChild(address_object_from_parent))
                {
                    levels.Add(level);
                }
                levels.Add(house_from_parent);
                levels.Add(room);
                return levels;
            }

            //Если ничего не нашли, возвращаем пустой список
            return levels;
        }
        public AddressObject GetAddressByGuid(string guid)
        {
            // Fills one AddressObject by walking upward. A room GUID is replaced by its house
            // GUID, and a house GUID by its address-object GUID, so each later lookup uses the
            // parent's key. For an address-object GUID, the first two lookups find nothing and the
            // GUID is used unchanged.
            AddressObject result = new AddressObject();
            var roomFias = GetRoomByGuid(guid);
            if (roomFias!=null)
            {
                result.Room = roomFias;
                guid = roomFias.HouseGUID;
            }
            var house=GetHouseByGuid(guid);
            if (house!=null)
            {
                result.House = house;
                guid = house.AOGUID;
            }
            var addressObject= GetAddressObjectByGuid(guid);
            if (addressObject!=null)
            {
                // The object itself is passed to SetAddress, followed by every level from
                // GetAllLevelsByChild, which includes the object again.
                result.SetAddress(addressObject);
                var items = GetAllLevelsByChild(addressObject);
                foreach (var level in items)
                {
                    result.SetAddress(level);
                }
            }
     
            return result;
        }
        /// <summary>
        /// Получить родителей для переданого обьекта
        /// </summary>
        /// <param name="AddressObject"></param>
        /// <returns></returns>
        private List<FiasAddressObject> GetAllLevelsByChild(FiasAddressObject AddressObject)
        {
            // Recursion ends at the object with no ParentGUID. There, the collected children are
            // the chain below it, and each gets this root as its ParentFiasAddressObject,
            // replacing any parent set earlier.
            if (AddressObject.ParentGUID == null)
            {
                //Это корневой элемент. Возвращаем все дочернии
                List<FiasAddressObject> childList = new List<FiasAddressObject>();
                foreach (var child in AddressObject.ChildFiasAddressObject)
                {
                    child.ParentFiasAddressObject = AddressObject;
                    childList.Add(child);
                }
                childList.Add(AddressObject);
                // Ordering by AOLevel turns the chain into top-down order. Example: a street under
                // a city under a region returns [region, city, street].
                return childList.OrderBy(x => x.AOLevel).ToList();
            }
            else
            {
                //Это не корневой элемент ищем родителя , и сбор дочерних
                var parent = GetParent(AddressObject);
                // Each step adds the current object, and everything already collected under it, to
                // a freshly loaded parent, so the root ends up holding the whole chain. This
                // relies on the mapper giving every object a new, empty child list.
                parent.ChildFiasAddressObject.Add(AddressObject);
                foreach (var item in AddressObject.ChildFiasAddressObject)
                {
                    parent.ChildFiasAddressObject.Add(item);
                }
                // Costs one query per ancestor, so deeper objects take more round trips.
                return GetAllLevelsByChild(parent);
            }
        }

        public List<string> GetGuids(string value)
        {
            List<string> result = new List<string>();
            // Prefix search over address objects, houses and rooms, with at most 50 GUIDs from
            // each table, so up to 150 in total, address objects first. LIKE treats % and _ in the
            // value as wildcards. A null value becomes '' and matches every row up to the limit.
            string query = "Select TOP 50 AOGUID FROM FiasAddressObjectSet WHERE AOGUID LIKE @value + '%'";
            // Only AOGUID is selected, so the mapper leaves every other field null and only the
            // GUIDs are kept.
            var list=GetObjectFromDataSet(query, null, CreateParameter("@value", value)).Select(x=>x.AOGUID).ToList();
            result.AddRange(list);


            query = "Select TOP 50 HouseGUID FROM HouseFiasSet WHERE HouseGUID LIKE @value + '%'";
            // Read straight from the rows: the house mapper would merge houses by HouseNum.
            result.AddRange(DataSetExequteQuery(query, CreateParameter("@value", value)).Tables[0].AsEnumerable().Select(x => x.Field<string>("HouseGUID")).ToList()); ;
       

            query = "Select TOP 50 RoomGUID FROM RoomFiasSet WHERE RoomGUID LIKE @value + '%'";
            // Room GUIDs go through the room mapper, which keeps every row, so no special handling
            // is needed here.
            result.AddRange(GetRoomFromDataSet(query, CreateParameter("@value", value)).Select(x => x.RoomGUID).ToList());
            return result;
        } 

        #region Implement IAddressClassifierDAO
        /// <summary>
        /// Получить адрес по CODE обьекта 
        /// </summary>
        /// <param name="code">code адерсного обьекта</param>
        /// <returns>code адерсного обьекта</returns>
        public ICollection<IAddressObject> GetAddressByCode(string code)
        {
            return null;
        }
        /// <summary>
        /// Смена классификатора
        /// </summary>
        /// <param name="IsChangeToFias">true то удалить и залить фиас , если false перключится на КЛАДЕР</param>
        /// <param name="DropExistDb">Удалить БД , работает с IsChangeToFias=true</param>
        public void ChangeClassifier(bool IsChangeToFias, bool DropExistDb = false,string programPath=null)
        {
            // Switching to FIAS clears the three KLADR tables in the main database and then
            // creates the FIAS database. Switching back only clears the FIAS tables, and does
            // nothing when that database is absent.
            if (IsChangeToFias)
            {
                //Зачищаем кладр таблицы
                TruncateAll("KladrSet", Current.DatabaseName);
                // Each truncate is a separate command, so a failure in a later one leaves the
                // earlier tables already emptied.
                TruncateAll("HouseSet", Current.DatabaseName);
                TruncateAll("StreetSet", Current.DatabaseName);
                //Раз Fias то проверяем наличие и создание базы
                CreateFiasDataBase(DropExistDb,programPath);

            }
            else
            {
                //Проверяем наличие базы под FIAS
                if (!CheckExistFiasDB())
                    return;
                else//Удаляем данные
                {
                    // The FIAS database itself is kept; only its rows are removed.
                    TruncateAll("FiasAddressObjectSet", "DaldeNiaFIAS");
                    TruncateAll("HouseFiasSet", "DaldeNiaFIAS");
                    TruncateAll("RoomFiasSet", "DaldeNiaFIAS");
                }
            }
        }
        /// <summary>
        /// Создать базу данных FIAS
        /// </summary>
        /// <param name="DropExistDb">Если существует база удалить?</param>
        public void CreateFiasDataBase(bool DropExistDb,string programPath)
        {
            // The DROP runs while connected to the main database, because SQL Server will not drop
            // a database the current connection is using.
            if (DropExistDb) //Дропнуть существующую базу
                ExecuteCommand("DROP DATABASE DaldeNiaFIAS", Current.DatabaseName);
            //создать базу
            if (string.IsNullOrEmpty(programPath))
            {
                // Without an explicit path, the script is looked up in a Scripts folder next to
                // the executable.
                programPath = Path.Combine(Application.StartupPath, "Scripts\\\\");
            }
            FileInfo file = new FileInfo(Path.Combine(programPath, "CreateFIASBase.sql"));
            // A missing script raises a plain Exception before any batch has run.
            if (!file.Exists)
                throw new Exception("Не найден скрипт создания ФИАС. Проверьте опцию ScriptsPath в web.config");
            List<string> commands = GetScriptCommand(file);
            foreach (var command in commands)
            {
                // Batches run in file order. The batch containing [spDropIndexesFias] runs in the
                // FIAS catalog, so the procedure is created where DropIndexesByTable later calls
                // it; all other batches run in the main database.
                if(command.Contains("[spDropIndexesFias]"))
                    ExecuteCommand(command, "DaldeNiaFIAS");
                else
                    ExecuteCommand(command, Current.DatabaseName);
            }
        }
        /// <summary>
        /// Проверить наличие базы данных FIAS на сервере
        /// </summary>
        /// <returns></returns>
        public bool CheckExistFiasDB()
        {
            int result = 0;
            // Connects through the main database, because the FIAS one may not exist yet.
            using (SqlConnection myConnection = new SqlConnection(BuildConnectionString(Current.DatabaseName)))
            {
                string query = "SELECT COUNT(name) FROM sys.databases WHERE name = N'DaldeNiaFIAS'";
                myConnection.Open();
                result = (int)new SqlCommand(query, myConnection) { CommandTimeout = 10000 }.ExecuteScalar();
                myConnection.Close();
            }
            // True only when exactly one database has that name.
            return result == 1 ? true : false;
        }


        public List<IAddressObject> GetRegionDictrictObjects(string code)
        {
            // These five wrappers differ only in the level passed to GetObjectByParentCode. The
            // code argument is the parent's code, and its first two characters pick the region.
            return GetObjectByParentCode(EnumAddressObjectLevel.District,code).Cast<IAddressObject>().ToList();
        }
        public List<IAddressObject> GetCityObjects(string code)
        {
            return GetObjectByParentCode(EnumAddressObjectLevel.City, code).Cast<IAddressObject>().ToList();
        }
        public List<IAddressObject> GetVillageObjects(string code)
        {
            return GetObjectByParentCode(EnumAddressObjectLevel.Village, code).Cast<IAddressObject>().ToList();
        }
        public List<IAddressObject> GetStreetObjects(string code)
        {
            return GetObjectByParentCode(EnumAddressObjectLevel.Sreet, code).Cast<IAddressObject>().ToList();
        }
        public List<IAddressObject> GetPlanStructuresObjects(string code)
        {
            return GetObjectByParentCode(EnumAddressObjectLevel.PlanStructure, code).Cast<IAddressObject>().ToList();
        }

        public string GetIndex(string code, out string description)
        {
            throw new NotSupportedException();
        }


        #endregion

        private List<string> GetScriptCommand(FileInfo file)
        {
            List<string> commands = new List<string>();
            // The script is read as Windows-1251 text.
            using (StreamReader reader = new StreamReader(file.FullName, Encoding.GetEncoding(1251)))
            {
                StringBuilder builder = new StringBuilder();
                while(!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    // A batch separator must be a line that is exactly GO; lowercase go, or GO
                    // with surrounding spaces, stays inside the batch.
                    if(line=="GO")
                    {
                        // Empty batches, such as those from two GO lines in a row, are skipped.
                        if (!string.IsNullOrWhiteSpace(builder.ToString()))
                            commands.Add(builder.ToString());
                        builder.Clear();
                    }
                    else
                    {
                        // Each line is prefixed with a newline, so the lines A, GO, B give two
                        // batches: newline plus A, and newline plus B.
                        builder.Append(string.Format("\n{0}", line));
                    }
                }
                // Text after the last GO becomes the final batch.
                if (!string.IsNullOrEmpty(builder.ToString()))
                    commands.Add(builder.ToString());
            }
            return commands;
        }

        public List<IAddressObject> GetBuildings(string guid, string mainGuid, string houseNumber)
        {
            //Получить дома/дроения по определеннному guid 
            string query = @"Select hs.AOGUID, hs.PostalCode, hs.HouseNum, est.Name AS Estate, hs.HouseGUID, hs.BuildNum, hs.StrucNum, stst.ShortName AS Structure, hs.Counter, fs.Code + CAST(hs.Counter as varchar) as CODE
                                FROM HouseFiasSet hs
                                LEFT JOIN EstateStatusSet est ON est.EststatId = hs.EstStatus AND est.EststatId <> 0
	                            LEFT JOIN StructureStatusSet stst ON stst.StrStatId = hs.StrStatus AND stst.StrStatId <> 0
                                LEFT JOIN FiasAddressObjectSet fs ON fs.AOGUID = hs.AOGUID ";
            SqlParameter[] parameters;
                              // A non-blank guid selects every house and building of that address
                              // object; otherwise the search narrows to one house number under
                              // mainGuid. With no DISTINCT and no merging, each building row comes
                              // back separately; for example, house 5 with buildings 1 and 2 gives
                              // two entries.
                              if (!string.IsNullOrWhiteSpace(guid))
                              {
                                  // Only the WHERE clause differs between the branches; the values
                                  // still go in as parameters.
                                  query = query + "WHERE hs.AOGUID = @guid";
                                  parameters = new[] { CreateParameter("@guid", guid) };
                              }
                              else
                              {
                                  query = query + "WHERE hs.AOGUID = @mainGuid AND HouseNum=@houseNumber";
                                  parameters = new[] { CreateParameter("@mainGuid", mainGuid), CreateParameter("@houseNumber", houseNumber) };
                              }

            return GetBuildingsFromDataSet(query, null, parameters).Cast<IAddressObject>().ToList();
        }

        private IEnumerable<BuildingeFias> GetBuildingFromDataSet(DataSet ds, FiasAddressObject ParentObject = null)
        {
            // Mirrors the house mapping field for field but keeps every row. This is what lets
            // GetBuildings list several buildings that share one HouseNum. The sequence is lazy
            // and sorted by HouseNum.
            IEnumerable<BuildingeFias> sqlResult = ds.Tables[0].AsEnumerable().Select(m => new BuildingeFias
            {
                AOGUID = m.Table.Columns.Contains("AOGUID") ? m.Field<string>("AOGUID") : null,
                PostalCode = m.Table.Columns.Contains("PostalCode") ? m.Field<string>("PostalCode") : null,
                HouseNum = m.Table.Columns.Contains("HouseNum") ? m.Field<string>("HouseNum") : null,
                EstStatus = m.Table.Columns.Contains("EstStatus") ? m.Field<int?>("EstStatus") : null,
                StrStatus = m.Table.Columns.Contains("StrStatus") ? m.Field<int?>("StrStatus") : null,
                Estate = m.Table.Columns.Contains("Estate") ? m.Field<string>("Estate") : null,
                HouseGUID = m.Table.Columns.Contains("HouseGUID") ? m.Field<string>("HouseGUID") : null,
                BuildNum = m.Table.Columns.Contains("BuildNum") ? m.Field<string>("BuildNum") : null,
                StrucNum = m.Table.Columns.Contains("StrucNum") ? m.Field<string>("StrucNum") : null,
                Structure = m.Table.Columns.Contains("Structure") ? m.Field<string>("Structure") : null,
                Counter = m.Table.Columns.Contains("Counter") ? m.Field<int?>("Counter") : null,
                Code = m.Table.Columns.Contains("Code") ? m.Field<string>("Code") : null,
                ParentFiasAddressObject = ParentObject,
            }).OrderBy(x => x.HouseNum);

            return sqlResult;
        }
    }
}
