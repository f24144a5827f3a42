/*
 * Checks the lookups of DistrictDAO, CityDistrictDAO, RegionDistrictDAO and RuralSettlementDAO in
 * the shared test database. Names and OKATO codes get unique suffixes, and each test uses its own
 * fixed BTI codes, so lookups that expect a single row find only this test's row.
 */
using System;
using System.Linq;
using IS.DaldeNia.Core.Data;
using Xunit;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class TerritoryDAOTests
    {
        [Fact]
        public void DistrictIsFoundByBTICodeAndNames()
        {
            // A unique name keeps GetByName and the BTI-name lookups from matching districts saved
            // by earlier runs.
            var name = TestDatabase.Unique("Округ");
            using (var uow = TestDatabase.Open())
            {
                uow.DbSet<District>().Add(new District { Name = name, BTIName = name + "БТИ", BTICode = 9101 });
                uow.SaveChanges();
                var dao = new DistrictDAO(uow);
                Assert.Equal(name, dao.GetByBTICode(9101).Name);
                Assert.Equal(name, dao.GetByBTIName(name + "БТИ").Name);
                Assert.Equal(name, dao.GetByName(name).Name);
                // The combined lookup is given the BTI name, so it must also search that field,
                // not only Name.
                Assert.Equal(name, dao.GetByNameOrBTIName(name + "БТИ").Name);
                // An unknown code gives null rather than an exception.
                Assert.Null(dao.GetByBTICode(-1));
            }
        }

        [Fact]
        public void BTINameOfTwoDistrictsThrows()
        {
            var btiName = TestDatabase.Unique("Общий");
            using (var uow = TestDatabase.Open())
            {
                // Two districts share one BTI name but have different codes and names.
                uow.DbSet<District>().Add(new District { Name = btiName + "1", BTIName = btiName, BTICode = 9201 });
                uow.DbSet<District>().Add(new District { Name = btiName + "2", BTIName = btiName, BTICode = 9202 });
                uow.SaveChanges();
                // The lookup fails on the ambiguous name, and the DAO wraps the
                // InvalidOperationException in a plain Exception.
                var error = Assert.Throws<Exception>(() => new DistrictDAO(uow).GetByBTIName(btiName));
                Assert.IsType<InvalidOperationException>(error.InnerException);
            }
        }

        [Fact]
        public void CityAndRegionDistrictsAreFoundByTheirCodes()
        {
            // The OKATO is unique so GetByOkato finds only this city district.
            var okato = TestDatabase.Unique("45");
            using (var uow = TestDatabase.Open())
            {
                uow.DbSet<CityDistrict>().Add(new CityDistrict { Name = "Центральный", Okato = okato });
                uow.DbSet<RegionDistrict>().Add(new RegionDistrict { Name = "Северный", Code = 9301 });
                uow.SaveChanges();
                Assert.Equal("Центральный", new CityDistrictDAO(uow).GetByOkato(okato).Name);
                Assert.Equal("Северный", new RegionDistrictDAO(uow).GetByBTICode(9301).Name);
                // An unknown region code gives null as well.
                Assert.Null(new RegionDistrictDAO(uow).GetByBTICode(-1));
            }
        }

        [Fact]
        public void RuralSettlementsAreSortedByName()
        {
            using (var uow = TestDatabase.Open())
            {
                // The settlements are added in reverse alphabetical order, so a sorted result
                // shows that the DAO does the ordering.
                uow.DbSet<RuralSettlement>().Add(new RuralSettlement { Name = "Яблоневое" });
                uow.DbSet<RuralSettlement>().Add(new RuralSettlement { Name = "Берёзовка" });
                uow.SaveChanges();
                var names = new RuralSettlementDAO(uow).GetAll().Select(x => x.Name).ToList();
                // The whole list, including other tests' settlements, must equal its own sorted
                // copy.
                Assert.Equal(names.OrderBy(x => x).ToList(), names);
                Assert.Contains("Яблоневое", names);
            }
        }
    }
}
