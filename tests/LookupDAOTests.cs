/*
 * Covers the smaller reference-data DAOs: each test seeds rows through the unit of work, saves,
 * then queries through the DAO. Category, ActivityType and PhysicalPersonType lookups are preceded
 * by Load, since they read from the loaded list. CarType is checked across separate units of work,
 * so adding, finding and deleting are each seen after commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using Xunit;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class LookupDAOTests
    {
        [Fact]
        public void PlainLookupIsAddedListedFoundAndDeleted()
        {
            var name = TestDatabase.Unique("Трактор");
            long id;
            using (var uow = TestDatabase.Open())
            {
                var dao = new CarTypeDAO(uow);
                var added = dao.Add(new CarType { Name = name });
                uow.SaveChanges();
                // Id is read after SaveChanges and reused by the later units of work.
                id = added.Id;
                Assert.Contains(dao.GetAll(), x => x.Name == name);
            }
            using (var uow = TestDatabase.Open())
            {
                var dao = new CarTypeDAO(uow);
                var found = dao.GetById(id);
                Assert.Equal(name, found.Name);
                // DeleteAndCommit saves by itself, so the next unit of work no longer finds the
                // row.
                dao.DeleteAndCommit(found);
            }
            using (var uow = TestDatabase.Open())
            {
                Assert.Null(new CarTypeDAO(uow).GetById(id));
            }
        }

        [Fact]
        public void CategoryIsFoundByCodeInTheLoadedList()
        {
            var code = TestDatabase.Unique("C");
            using (var uow = TestDatabase.Open())
            {
                uow.DbSet<Category>().Add(new Category { Code = code });
                uow.SaveChanges();
                var dao = new CategoryDAO(uow);
                dao.Load();
                // GetByName matches on Code within the list filled by Load; an unknown code gives
                // null.
                Assert.Equal(code, dao.GetByName(code).Code);
                Assert.Null(dao.GetByName(code + "X"));
            }
        }

        [Fact]
        public void CountryIsFoundByCodeAndFullName()
        {
            var fullName = TestDatabase.Unique("Республика ");
            using (var uow = TestDatabase.Open())
            {
                uow.DbSet<Country>().Add(new Country { FullName = fullName, CountryCode = 643 });
                uow.SaveChanges();
                var dao = new CountryDAO(uow);
                Assert.Equal(fullName, dao.GetByCode(643).FullName);
                // One country row answers both lookups, by numeric code and by full name.
                Assert.Equal(643, dao.GetByFullName(fullName).CountryCode);
            }
        }

        [Fact]
        public void ActivityTypesComeFromTheLoadedListSortedByName()
        {
            var prefix = TestDatabase.Unique("Вид");
            using (var uow = TestDatabase.Open())
            {
                uow.DbSet<ActivityType>().Add(new ActivityType { Name = prefix + "Б" });
                uow.DbSet<ActivityType>().Add(new ActivityType { Name = prefix + "А" });
                uow.SaveChanges();
                var dao = new ActivityTypeDAO(uow);
                dao.Load();
                var names = dao.GetAll().Select(x => x.Name).Where(x => x.StartsWith(prefix)).ToList();
                // Names come back sorted, although the Б row was added first.
                Assert.Equal(new[] { prefix + "А", prefix + "Б" }, names);
            }
        }

        [Fact]
        public void IdentityDocumentTypeIsFoundByCodeAndGivesItsCode()
        {
            var name = TestDatabase.Unique("Паспорт");
            using (var uow = TestDatabase.Open())
            {
                var type = uow.DbSet<IdentityDocumentType>().Add(new IdentityDocumentType { Name = name, Code = 21 });
                var noCode = uow.DbSet<IdentityDocumentType>().Add(new IdentityDocumentType { Name = name + "2" });
                uow.SaveChanges();
                var dao = new IdentityDocumentTypeDAO(uow);
                Assert.Equal(name, dao.GetByCode(21).Name);
                Assert.Equal(21, dao.GetCodeById(type.Id));
                // A type with no Code makes GetCodeById throw InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => dao.GetCodeById(noCode.Id));
                // An unknown code makes the name lookup throw a plain Exception.
                Assert.Throws<Exception>(() => dao.GetIdentityDocumentTypeNameByCode(-1));
            }
        }

        [Fact]
        public void OnlyIndividualBusinessmenLeaveOutTheFirstType()
        {
            using (var uow = TestDatabase.Open())
            {
                var set = uow.DbSet<PhysicalPersonType>();
                // Seeds the two types only when the table is empty; otherwise the type with Id 1
                // is whatever the table already holds.
                if (!set.Any())
                {
                    set.Add(new PhysicalPersonType { Name = "Физическое лицо" });
                    set.Add(new PhysicalPersonType { Name = "Индивидуальный предприниматель" });
                    uow.SaveChanges();
                }
                var dao = new PhysicalPersonTypeDAO(uow);
                dao.Load();
                var types = dao.GetOnlyIndividualBusinessmen();
                Assert.DoesNotContain(types, x => x.Id == 1);
                // Exactly one type is left out, the one with Id 1.
                Assert.Equal(set.Count() - 1, types.Count);
            }
        }

        [Fact]
        public void ImportDataIsTakenByIdListAndAnEmptyListGivesNothing()
        {
            using (var uow = TestDatabase.Open())
            {
                var first = uow.DbSet<ImportData>().Add(new ImportData { Name = "1" });
                uow.DbSet<ImportData>().Add(new ImportData { Name = "2" });
                uow.SaveChanges();
                var dao = new ImportDataDAO(uow);
                // Unknown ids such as -5 are ignored, and an empty list returns no rows at all.
                Assert.Equal(new[] { first.Id }, dao.GetAllByListId(new List<long> { first.Id, -5 }).Select(x => x.Id));
                Assert.Empty(dao.GetAllByListId(new List<long>()));
                Assert.Empty(dao.GetAllByListId(new List<long> { -5 }));
            }
        }
    }
}
