/*
 * Checks the address classifier DAO against rows seeded in a test database. Levels are linked only
 * by code prefixes: region, district, city and village each take the next digits of a 13-digit
 * code. A street code is the first 11 of those digits plus a 4-digit street number and "00". A
 * house code is those 15 digits plus a 4-digit house number. The tests walk that hierarchy through
 * the DAO's own methods and through the classifier interface. They also check house-list
 * expansion, bulk import, deletion by region, and the table being emptied after a failed bulk add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using Xunit;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class KladrDAOTests
    {
        private static IEnumerable<string> Codes(IEnumerable<IAddressObject> list)
        {
            // Anything that is neither Kladr nor Street is cast to House, so another type would
            // throw here.
            return list.Select(x => x is Kladr k ? k.Code : x is Street s ? s.Code : ((House)x).Code);
        }

        [Fact]
        public void LookupsFollowTheCodeLayout()
        {
            var name = TestDatabase.Unique("Район");
            var guid = Guid.NewGuid().ToString();
            var country = TestDatabase.Unique("СТРАНА");
            using (var uow = TestDatabase.Open())
            {
                uow.DbSet<Kladr>().Add(new Kladr { Code = "9100000000000", Name = "Край", Abbreviation = "край", Index = "910000" });
                uow.DbSet<Kladr>().Add(new Kladr { Code = "9100100000000", Name = name, Abbreviation = "р-н" });
                uow.DbSet<Kladr>().Add(new Kladr { Code = "9100100100000", Name = "Город", Abbreviation = "г", Index = "911000" });
                uow.DbSet<Kladr>().Add(new Kladr { Code = "9100100100100", Name = "Село", Abbreviation = "с" });
                uow.DbSet<Street>().Add(new Street { Code = "91001001001000100", AOGUID = guid, Name = "Лесная", Abbreviation = "ул", Index = "911100" });
                uow.DbSet<House>().Add(new House { Code = "9100100100100010001", HouseNumber = "1,3к2" });
                uow.DbSet<Country>().Add(new Country { FullName = country, CountryCode = 991 });
                uow.SaveChanges();
                var dao = new KladrDAO(uow);
                IAddressClassifierDAO classifier = dao;

                // A two-digit region gets eleven zeros appended; a single digit is first
                // zero-padded, so "7" gives 0700000000000.
                var region = dao.GetCodeRegion("91");
                Assert.Equal("9100000000000", region);
                Assert.Equal("0700000000000", dao.GetCodeRegion("7"));
                // Names come back upper-cased, as the street lookup below also shows.
                Assert.Equal(new[] { name.ToUpper() }, dao.GetRegionDictrict(region).Select(x => x.Name));
                Assert.Equal(new[] { "9100100100000" }, dao.GetCity("9100100000000").Select(x => x.Code));
                Assert.Equal(new[] { "9100100100100" }, dao.GetVillage("9100100100000").Select(x => x.Code));
                Assert.Equal(new[] { "ЛЕСНАЯ" }, dao.GetStreet("9100100100100").Select(x => x.Name));
                Assert.Equal("91001001001000100", dao.GetStreetByGUID(guid).Code);

                Assert.Equal(new[] { "9100100000000" }, Codes(classifier.GetRegionDictrictObjects(region)));
                Assert.Equal(new[] { "9100100100000" }, Codes(classifier.GetCityObjects("9100100000000")));
                Assert.Equal(new[] { "9100100100100" }, Codes(classifier.GetVillageObjects("9100100100000")));
                // Unlike GetStreet, which takes a village code, this takes a street code and
                // returns that street itself.
                Assert.Equal(new[] { "91001001001000100" }, Codes(classifier.GetStreetObjects("91001001001000100")));
                // Each comma entry is one house, and к splits off Housing: "1" has an empty
                // housing, and "3к2" becomes number 3 with housing 2.
                Assert.Equal(new[] { "1 ", "3 2" }, classifier.GetHouses("91001001001000100").Cast<House>().Select(x => x.HouseNumber + " " + x.Housing));
                Assert.Empty(classifier.GetRooms("91001001001000100"));
                Assert.Empty(classifier.GetBuildings("91001001001000100", guid, "1"));

                string description;
                // The street has its own index. The village has none, so the city's index is used.
                // The house also gets the city's index, not the street's.
                Assert.Equal("911100", classifier.GetIndex("91001001001000100", out description));
                Assert.Equal("Индекс улицы.", description);
                Assert.Equal("911000", classifier.GetIndex("9100100100100", out description));
                Assert.Equal("Индекс города.", description);
                Assert.Equal("911000", classifier.GetIndex("9100100100100010001", out description));
                Assert.Equal("Индекс города.", description);

                // The country name in the first field is replaced by its numeric code; the other
                // fields pass through unchanged.
                Assert.Equal("991,1,2,3,4,5,6,7,8,9,10", dao.GetAddressOnKLADRFormatByString(country + ",1,2,3,4,5,6,7,8,9,10"));
            }
        }

        [Fact]
        public void HouseRecordExpandsToTheHousesItNames()
        {
            using (var uow = TestDatabase.Open())
            {
                uow.DbSet<House>().Add(new House
                {
                    Code = "9200100100100010001", HouseNumber = "1,Ч(1-7),Н(2-8),12к3,12к4,5стр2,7соор1,влд3,9литА",
                    Abbreviation = "ДОМ", Index = "920000", CodeIFNS = "9201", CodeTerritorialAreaIFNS = "01", CodeOkato = "92401000000"
                });
                uow.SaveChanges();
                var dao = new KladrDAO(uow);

                var houses = dao.GetHouse("92001001001000100", true, null);
                // Ч(1-7) expands to 1,3,5,7 and Н(2-8) to 2,4,6,8. When all houses are requested,
                // 12к3 and 12к4 collapse into one 12. Other suffixes are upper-cased into the
                // number itself.
                Assert.Equal(new[] { "1", "3", "5", "7", "2", "4", "6", "8", "12", "5 СТР2", "7 СООР1", "ВЛД 3", "9 ЛИТА" }, houses.Select(x => x.HouseNumber));
                Assert.Equal("3", houses.Single(x => x.HouseNumber == "12").Housing);
                Assert.True(houses.All(x => x.Code == "9200100100100010001" && x.Index == "920000" && x.CodeOkato == "92401000000"));
                // The village code finds the same houses as the street code.
                Assert.Equal(houses.Select(x => x.HouseNumber), dao.GetHouse("9200100100100", true, null).Select(x => x.HouseNumber));
                // Asking with false and number 12 gives one entry per housing, 3 and 4.
                Assert.Equal(new[] { "3", "4" }, dao.GetHouse("92001001001000100", false, "12").Select(x => x.Housing));
            }
        }

        [Fact]
        public void ImportAddsAndDeletesByRegion()
        {
            using (var uow = TestDatabase.Open())
            {
                var dao = new KladrDAO(uow);
                // The null in the batch is skipped and only the two real rows are stored.
                dao.BulkAddKladr(new[] { new Kladr { Code = "9300000000000", Name = "Край" }, null, new Kladr { Code = "9400000000000", Name = "Край" } });
                dao.BulkAddStreet(new[] { new Street { Code = "93001001001000100", Name = "Лесная" } });
                dao.BulkAddHouse(new[] { new House { Code = "9300100100100010001", HouseNumber = "1" } });
                Assert.Equal(2, uow.DbSet<Kladr>().Count(x => x.Code.StartsWith("93") || x.Code.StartsWith("94")));
                Assert.Equal(1, uow.DbSet<Street>().Count(x => x.Code.StartsWith("93")));
                Assert.Equal(1, uow.DbSet<House>().Count(x => x.Code.StartsWith("93")));

                // With a region number, only codes starting with it are removed; without one,
                // DeleteAll clears the table, and so does TruncateAll.
                dao.DeleteAll("Kladr", 93);
                Assert.Equal(new[] { "9400000000000" }, uow.DbSet<Kladr>().Where(x => x.Code.StartsWith("93") || x.Code.StartsWith("94")).Select(x => x.Code));
                dao.DeleteAll("Street");
                Assert.Equal(0, uow.DbSet<Street>().Count());
                dao.TruncateAll("House");
                Assert.Equal(0, uow.DbSet<House>().Count());
            }
        }

        [Fact]
        public void FailedBulkAddEmptiesTheTableAndSaysSo()
        {
            using (var uow = TestDatabase.Open())
            {
                var dao = new KladrDAO(uow);
                dao.BulkAddStreet(new[] { new Street { Code = "95001001001000100", Name = "Лесная" } });
                // A street without a code makes the batch fail, and the DAO then clears the whole
                // Street table, including the earlier valid row.
                var error = Assert.Throws<ApplicationException>(() => dao.BulkAddStreet(new[] { new Street { Name = "Без кода" } }));
                Assert.StartsWith("При переносе КЛАДР произошла ошибка. Таблица КЛАДР очищена.", error.Message);
                Assert.Equal(0, uow.DbSet<Street>().Count());
            }
        }

        [Fact]
        public void CodeWithNoRowsGivesEmptyList()
        {
            using (var uow = TestDatabase.Open())
            {
                var dao = new KladrDAO(uow);
                // Codes with no matching rows give empty lists at every level.
                Assert.Empty(dao.GetRegionDictrict("9600000000000"));
                Assert.Empty(dao.GetCity("9600100000000"));
                Assert.Empty(dao.GetVillage("9600100100000"));
                Assert.Empty(dao.GetStreet("9600100100100"));
                Assert.Empty(dao.GetHouse("96001001001000100", true, null));
            }
        }
    }
}
