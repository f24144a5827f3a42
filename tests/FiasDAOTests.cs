/*
 * Checks the FIAS address classifier DAO on its own database: creating, keeping, dropping and
 * switching that database; the bulk-load helpers for indexes and per-region deletes; and lookups
 * that walk the address object tree down to houses and rooms. Address objects are written through
 * the DAO and its unit of work, while houses, rooms and status lookups are inserted with plain SQL
 * on the DAO's connection string. Tests that need data start from a recreated database through
 * Open. SqlConnection.ClearAllPools runs before the database is dropped or recreated.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using Xunit;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class FiasDAOTests
    {
        /// <summary>
        /// Folder of the FIAS creation script, next to the test binaries.
        /// </summary>
        private static readonly string Scripts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts");
        /// <summary>
        /// Random source for the lookup ids and address codes.
        /// </summary>
        private static readonly Random Ids = new Random();

        /// <summary>
        /// A DAO on DaldeNiaFIAS, made from the script when it is missing.
        /// </summary>
        private static FiasDAO Open(FiasUnitOfWork uow)
        {
            // Each test starts on a new FIAS database: the cluster keeps it between runs.
            var dao = new FiasDAO(uow);
            // Pooled connections to the old database are cleared before it is replaced.
            SqlConnection.ClearAllPools();
            // When the database exists, true recreates it empty; when it is missing, false creates
            // it from the script, as the administration test shows.
            dao.CreateFiasDataBase(dao.CheckExistFiasDB(), Scripts);
            return dao;
        }

        /// <summary>
        /// Overwrites the start of a new GUID string with the prefix and keeps its length of 36:
        /// the prefix "ab12cd34" gives "ab12cd34" followed by the GUID's last 28 characters.
        /// </summary>
        private static string Guid(string prefix = "")
        {
            return prefix + System.Guid.NewGuid().ToString().Substring(prefix.Length);
        }

        /// <summary>
        /// RegionCode is the first two digits of the code; the object is written only when the
        /// caller saves the unit of work.
        /// </summary>
        private static FiasAddressObject Add(FiasDAO dao, int level, string code, FiasAddressObject parent, int actStatus = 1, string prefix = "")
        {
            var item = new FiasAddressObject
            {
                AOId = Guid(), AOGUID = Guid(prefix), AOLevel = level, RegionCode = code.Substring(0, 2), Code = code,
                FormalName = "Объект " + level, ShortName = "ул", ParentGUID = parent?.AOGUID, PostalCode = "770000", ActStatus = actStatus
            };
            return dao.Add(item);
        }

        private static void Sql(FiasDAO dao, string sql, params object[] values)
        {
            using (var connection = new SqlConnection(dao.BuildConnectionString()))
            {
                connection.Open();
                var command = new SqlCommand(sql, connection);
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts a house with BuildNum к1 and Counter 5 and returns its GUID; estate and
        /// structure may be null.
        /// </summary>
        private static string House(FiasDAO dao, string aoGuid, string number, int? estate = null, int? structure = null, string prefix = "")
        {
            var guid = Guid(prefix);
            Sql(dao, "INSERT INTO HouseFiasSet (HouseId, HouseGUID, AOGUID, HouseNum, BuildNum, EstStatus, StrStatus, PostalCode, Counter) VALUES (@p0, @p1, @p2, @p3, N'к1', @p4, @p5, N'770001', 5)",
                Guid(), guid, aoGuid, number, estate, structure);
            return guid;
        }

        /// <summary>
        /// Inserts a room with flat number 12 and returns its GUID; a random house GUID is
        /// accepted, as the administration test shows.
        /// </summary>
        private static string Room(FiasDAO dao, string houseGuid, string region, int? flatType = null, int? roomType = null, string prefix = "")
        {
            var guid = Guid(prefix);
            Sql(dao, "INSERT INTO RoomFiasSet (RoomGUID, HouseGUID, RegionCode, FlatNumber, FlatType, RoomType) VALUES (@p0, @p1, @p2, N'12', @p3, @p4)",
                guid, houseGuid, region, flatType, roomType);
            return guid;
        }

        [Fact]
        public void AdministrationMakesKeepsDropsAndSwitchesTheDatabase()
        {
            using (var main = TestDatabase.Open())
            using (var uow = new FiasUnitOfWork())
            {
                var dao = new FiasDAO(uow);
                SqlConnection.ClearAllPools();
                // The FIAS database is dropped, so the test starts without one.
                Database.Delete(FiasUnitOfWork.ConnectionString);
                Assert.False(dao.CheckExistFiasDB());
                // Kladr, street and house rows in the main database, which switching to FIAS must
                // empty.
                main.DbSet<Kladr>().Add(new Kladr { Code = "9700000000000", Name = "Край" });
                main.DbSet<Street>().Add(new Street { Code = "97001001001000100", Name = "Лесная" });
                main.DbSet<House>().Add(new House { Code = "9700100100100010001", HouseNumber = "1" });
                main.SaveChanges();

                // Switching off when no FIAS database exists does not create one.
                dao.ChangeClassifier(false);
                Assert.False(dao.CheckExistFiasDB());
                var empty = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), TestDatabase.Unique("fias")));
                // An empty folder holds no creation script, so creation fails with this message
                // and leaves no database behind.
                var error = Assert.Throws<Exception>(() => dao.CreateFiasDataBase(false, empty.FullName));
                Assert.Equal("Не найден скрипт создания ФИАС. Проверьте опцию ScriptsPath в web.config", error.Message);
                Assert.False(dao.CheckExistFiasDB());

                // Switching on creates the database from the script and empties Kladr, Street and
                // House in the main database.
                dao.ChangeClassifier(true, false, Scripts);
                Assert.True(dao.CheckExistFiasDB());
                Assert.Equal(0, main.DbSet<Kladr>().Count() + main.DbSet<Street>().Count() + main.DbSet<House>().Count());

                var item = Add(dao, 1, "97000000000000000", null);
                uow.SaveChanges();
                House(dao, item.AOGUID, "1");
                Room(dao, Guid(), "97");
                // With false, an existing database keeps its rows.
                dao.CreateFiasDataBase(false, Scripts);
                Assert.Equal(new[] { item.AOGUID }, dao.GetAll().Select(x => x.AOGUID));

                // After switching off, no address objects are listed, and region 97 has no houses
                // or rooms.
                dao.ChangeClassifier(false);
                Assert.Empty(dao.GetAll());
                Assert.False(dao.CheckHouseByRegion(97) || dao.CheckRoomsByRegion(97));

                Add(dao, 1, "97000000000000000", null);
                uow.SaveChanges();
                SqlConnection.ClearAllPools();
                // With true, the existing database is recreated empty.
                dao.CreateFiasDataBase(true, Scripts);
                Assert.True(dao.CheckExistFiasDB());
                Assert.Empty(dao.GetAll());
            }
        }

        [Fact]
        public void BulkLoadSupportWorksByTableAndRegion()
        {
            using (TestDatabase.Open())
            using (var uow = new FiasUnitOfWork())
            {
                var dao = Open(uow);
                // A fresh database already has the house indexes, so creating them again fails.
                Assert.Throws<SqlException>(() => dao.CreateIndexesByTable("HouseFiasSet"));
                dao.DropIndexesByTable("HouseFiasSet");
                dao.CreateIndexesByTable("HouseFiasSet");
                Assert.Throws<SqlException>(() => dao.CreateIndexesByTable("HouseFiasSet"));

                var active = Add(dao, 7, "78000000000000100", null);
                // ActStatus 0 makes this object inactive for the region checks.
                var inactive = Add(dao, 7, "78000000000000200", null, 0);
                uow.SaveChanges();
                // A house under the inactive object is not seen by the region check, as the next
                // assert shows.
                var kept = House(dao, inactive.AOGUID, "1");
                Assert.False(dao.CheckHouseByRegion(78));
                var removed = House(dao, active.AOGUID, "2");
                Assert.True(dao.CheckHouseByRegion(78));
                // Only the house under the active object is deleted.
                dao.DeleteHousesByRegion(78);
                Assert.False(dao.CheckHouseByRegion(78));
                Assert.Null(dao.GetHouseByGuid(removed));
                Assert.NotNull(dao.GetHouseByGuid(kept));

                // Rooms are checked and deleted by their own RegionCode column, even when they sit
                // under a house of an inactive object.
                Room(dao, kept, "78");
                Assert.True(dao.CheckRoomsByRegion(78));
                dao.DeleteRoomsByRegion(78);
                Assert.False(dao.CheckRoomsByRegion(78));

                Room(dao, kept, "79");
                // TruncateAll empties the whole table, region 79 included.
                dao.TruncateAll("RoomFiasSet");
                Assert.False(dao.CheckRoomsByRegion(79));
            }
        }

        [Fact]
        public void LookupsFollowTheObjectTree()
        {
            using (TestDatabase.Open())
            using (var uow = new FiasUnitOfWork())
            {
                var dao = Open(uow);
                // Eight hex characters shared by every GUID this test makes, so GetGuids can find
                // them.
                var p = System.Guid.NewGuid().ToString("N").Substring(0, 8);
                // A 17-digit code in region 77; each child keeps its first 16 digits and ends in
                // its own digit.
                var code = "77" + Ids.Next(100000000, 999999999).ToString() + "000000";
                var region = Add(dao, 1, code, null, prefix: p);
                var district = Add(dao, 3, code.Substring(0, 16) + "1", region, prefix: p);
                var city = Add(dao, 4, code.Substring(0, 16) + "2", district, prefix: p);
                var village = Add(dao, 6, code.Substring(0, 16) + "3", city, prefix: p);
                var plan = Add(dao, 65, code.Substring(0, 16) + "4", village, prefix: p);
                var street = Add(dao, 7, code.Substring(0, 16) + "5", plan, prefix: p);
                uow.SaveChanges();
                // Random ids for the status and type lookup rows that the house and room point to.
                int estate = Ids.Next(), structure = Ids.Next(), flat = Ids.Next(), roomType = Ids.Next();
                Sql(dao, "INSERT INTO EstateStatusSet (EststatId, Name) VALUES (@p0, N'Дом')", estate);
                Sql(dao, "INSERT INTO StructureStatusSet (StrStatId, ShortName) VALUES (@p0, N'стр')", structure);
                Sql(dao, "INSERT INTO FlatTypeSet (FlTypeId, ShortName) VALUES (@p0, N'кв')", flat);
                Sql(dao, "INSERT INTO RoomTypeSet (RmTypeId, ShortName) VALUES (@p0, N'ком')", roomType);
                var house = House(dao, street.AOGUID, "1", estate, structure, p);
                // Two houses with the same number 2 under the street.
                var twins = new[] { House(dao, street.AOGUID, "2", prefix: p), House(dao, street.AOGUID, "2", prefix: p) };
                var room = Room(dao, house, "77", flat, roomType, p);

                Assert.Contains(district.AOGUID, dao.GetObjectByLevel(EnumAddressObjectLevel.District).Select(x => x.AOGUID));
                Assert.Equal(new[] { city.AOGUID }, dao.GetObjectByParent(district).Select(x => x.AOGUID));
                // The formal name comes back in upper case, though it was saved in mixed case.
                Assert.Equal("ОБЪЕКТ 4", dao.GetAddressObjectByGuid(city.AOGUID).FormalName);
                Assert.Equal(district.AOGUID, dao.GetParent(city).AOGUID);
                // Each Get…Objects call takes the parent's code and returns the one child a level
                // below it in the chain.
                Assert.Equal(new[] { district.AOGUID }, dao.GetRegionDictrictObjects(region.Code).Cast<FiasAddressObject>().Select(x => x.AOGUID));
                Assert.Equal(new[] { city.AOGUID }, dao.GetCityObjects(district.Code).Cast<FiasAddressObject>().Select(x => x.AOGUID));
                Assert.Equal(new[] { village.AOGUID }, dao.GetVillageObjects(city.Code).Cast<FiasAddressObject>().Select(x => x.AOGUID));
                Assert.Equal(new[] { plan.AOGUID }, dao.GetPlanStructuresObjects(village.Code).Cast<FiasAddressObject>().Select(x => x.AOGUID));
                Assert.Equal(new[] { street.AOGUID }, dao.GetStreetObjects(plan.Code).Cast<FiasAddressObject>().Select(x => x.AOGUID));

                // The house reads its estate and structure names from the lookup rows.
                var found = dao.GetHouseByGuid(house);
                Assert.Equal(new[] { "Дом", "стр", "к1" }, new[] { found.Estate, found.Structure, found.BuildNum });
                // Houses that share a number collapse into one with an empty GUID.
                Assert.Equal(new[] { house, "" }, dao.GetHouseByParentGuid(street).Select(x => x.HouseGUID));
                // A house code is the street code followed by Counter, here 5; the collapsed twins
                // get an empty code.
                Assert.Equal(new[] { street.Code + "5", "" }, dao.GetHouses(street.AOGUID).Cast<HouseFias>().Select(x => x.Code));
                // GetBuildings by street does not collapse the twins, so all three houses come
                // back.
                Assert.Equal(3, dao.GetBuildings(street.AOGUID, null, null).Count);
                // With a parent GUID and a number, only house 1 matches.
                Assert.Equal(house, ((BuildingeFias)Assert.Single(dao.GetBuildings(null, street.AOGUID, "1"))).HouseGUID);
                // Flat and room types come back as the short names of their lookup rows.
                Assert.Equal(new[] { "кв", "ком" }, new[] { dao.GetRoomByGuid(room).FlatTypeString, dao.GetRoomByGuid(room).RoomTypeString });
                Assert.Equal(new[] { room }, dao.GetRoomsByParentGuid(house).Select(x => x.RoomGUID));
                Assert.Equal(new[] { room }, dao.GetRooms(house).Cast<RoomFias>().Select(x => x.RoomGUID));
                string description;
                // GetIndex is not supported and throws.
                Assert.Throws<NotSupportedException>(() => dao.GetIndex(street.Code, out description));

                var levels = new List<string> { region.AOGUID, district.AOGUID, city.AOGUID, village.AOGUID, street.AOGUID, plan.AOGUID };
                // The chain comes back from the region down, with the plan structure placed after
                // the street although it is the street's parent.
                Assert.Equal(levels, dao.GetAllAddressLevelsByGUID(street.AOGUID).Cast<FiasAddressObject>().Select(x => x.AOGUID));
                // From a room, the list adds the house and then the room after the six objects.
                var all = dao.GetAllAddressLevelsByGUID(room);
                Assert.Equal(levels, all.Take(6).Cast<FiasAddressObject>().Select(x => x.AOGUID));
                Assert.Equal(new object[] { house, room }, new object[] { ((HouseFias)all[6]).HouseGUID, ((RoomFias)all[7]).RoomGUID });
                // An unknown GUID yields an empty list.
                Assert.Empty(dao.GetAllAddressLevelsByGUID(Guid()));

                var address = dao.GetAddressByGuid(room);
                Assert.Equal(new[] { district.AOGUID, city.AOGUID, village.AOGUID, plan.AOGUID, street.AOGUID, house, room },
                    new[] { address.District.AOGUID, address.City.AOGUID, address.Village.AOGUID, address.PlanStructure.AOGUID, address.Street.AOGUID, address.House.HouseGUID, address.Room.RoomGUID });

                // By prefix, the list gives the six objects first, then the three houses, then the
                // room; each group is sorted before it is compared.
                var guids = dao.GetGuids(p);
                Assert.Equal(levels.OrderBy(x => x), guids.Take(6).OrderBy(x => x));
                Assert.Equal(new[] { house, twins[0], twins[1] }.OrderBy(x => x), guids.Skip(6).Take(3).OrderBy(x => x));
                Assert.Equal(room, guids.Skip(9).Single());
            }
        }
    }
}
