/*
 * Tests for the person DAOs. They cover physical and juridical persons whose versions share one
 * Number, duplicate checks, deletion guards, deactivation, saving of lists, the address tree, and
 * payment and certificate data. AddRegion creates a region together with an inspectorate of the
 * same name. Physical and Juridical build unsaved persons that take a fresh number from a static
 * counter unless one is given, and Save applies an optional setter before adding and committing.
 * Several reads go through a second TestDatabase.Open, so they see committed rows and must load
 * navigations themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Core.Data.Dto;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using Xunit;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class PersonDAOTests
    {
        /// <summary>
        /// Each person built without a number takes the next counter value: 5000001, 5000002 and so
        /// on, shared by every test of the class.
        /// </summary>
        private static long _number = 5000000;

        /// <summary>
        /// The region and its inspectorate share only a name; the inspectorate's id is returned
        /// through the out argument.
        /// </summary>
        internal static Region AddRegion(DAL.Common.UnitOfWork uow, out long inspectorate)
        {
            var region = uow.DbSet<Region>().Add(new Region { Name = TestDatabase.Unique("Регион") });
            var added = uow.DbSet<Inspectorate>().Add(new Inspectorate { Name = region.Name });
            uow.SaveChanges();
            inspectorate = added.Id;
            return region;
        }

        /// <summary>
        /// Giving an existing number makes another version of that person, while null takes the
        /// next counter value.
        /// </summary>
        internal static PhysicalPerson Physical(Region region, string surname, long? number = null, long? inspectorate = null)
        {
            return new PhysicalPerson
            {
                Region_Id = region.Id, Surname = surname, Firstname = "Иван", Fullname = surname + " Иван", BirthDate = new DateTime(1980, 1, 2),
                Number = number ?? ++_number, IsActive = true, Inspectorate_Id = inspectorate
            };
        }

        internal static JuridicalPerson Juridical(Region region, string name, long? number = null)
        {
            return new JuridicalPerson { Region_Id = region.Id, Name = name, Fullname = name, Number = number ?? ++_number, IsActive = true };
        }

        /// <summary>
        /// The setter runs before Add, so its values and navigations go in with the insert.
        /// </summary>
        internal static T Save<T>(DAL.Common.UnitOfWork uow, T person, Action<T> set = null) where T : Person
        {
            set?.Invoke(person);
            uow.DbSet<T>().Add(person);
            uow.SaveChanges();
            return person;
        }

        [Fact]
        public void PhysicalPersonIsReadWithItsReferencesVersionsAndRepresentative()
        {
            // The ids are kept outside the first block so the second unit of work reads the rows
            // from the database.
            long id, empoweredId, number;
            using (var uow = TestDatabase.Open())
            {
                var region = AddRegion(uow, out var inspectorate);
                var passport = new IdentityDocumentType { Name = "Паспорт" };
                var before = Save(uow, Physical(region, TestDatabase.Unique("Петров")));
                number = before.Number;
                // Same surname and number as before but version 1, with a passport type, so before
                // stays version 0.
                id = Save(uow, Physical(region, before.Surname, number), x => { x.Version = 1; x.IdentityDocumentType = passport; }).Id;
                empoweredId = Save(uow, Physical(region, "Орлов"), x =>
                {
                    x.EmpoweredSurname = "Смирнов";
                    x.EmpoweredFirstname = "Олег";
                    x.EmpoweredMiddlename = "Ильич";
                    x.EmpoweredIdentityDocumentType = passport;
                }).Id;
            }
            using (var uow = TestDatabase.Open())
            {
                var dao = new PhysicalPersonDAO(uow);
                var person = dao.GetById(id);
                Assert.Equal("Паспорт", person.IdentityDocumentType.Name);
                // Read on a fresh context, this getter leaves Region unloaded.
                Assert.Null(new PhysicalPersonDAO(TestDatabase.Open()).GetDbSetById(id).Region);
                // The expected name ends in a space where a middle name would follow; none is set
                // here.
                Assert.Equal(person.Surname + " Иван ", dao.GetOwnerName(id));
                // The version before version 1 of this number is version 0.
                Assert.Equal(0, dao.GetBeforeVersion(number, 1).Version);
                Assert.Equal(new DateTime(1980, 1, 2), new PersonDAO(uow).GetBirthDate(id));

                // Without a representative, the person's own name is returned; with one, the
                // representative's full name and document type.
                dao.GetForEmpowered(id, out var name, out var document, out var issueDate, out var issued, out var type);
                Assert.Equal(person.Surname + " Иван ", name);
                dao.GetForEmpowered(empoweredId, out name, out document, out issueDate, out issued, out type);
                Assert.Equal("Смирнов Олег Ильич", name);
                Assert.Equal("Паспорт", type.Name);
            }
        }

        [Fact]
        public void JuridicalPersonIsReadByIdNumberAndVersion()
        {
            using (var uow = TestDatabase.Open())
            {
                var region = AddRegion(uow, out var inspectorate);
                var head = Save(uow, Juridical(region, TestDatabase.Unique("ООО Головное")));
                // The company shares the head's number as version 1 and points to the head as its
                // subsidiary.
                var person = Save(uow, Juridical(region, "ООО Ромашка", head.Number), x =>
                {
                    x.Version = 1;
                    x.OrganizationTypeChange = true;
                    x.JuridicalPersonSubsidiary = head;
                    x.EmpoweredSurname = "Козлов";
                    x.EmpoweredFirstname = "Пётр";
                });

                // A fresh unit of work makes GetById load the subsidiary from the database.
                var dao = new JuridicalPersonDAO(TestDatabase.Open());
                Assert.Equal(head.Name, dao.GetById(person.Id).JuridicalPersonSubsidiary.Name);
                // Version 1 of the number is the company, and the version before it is the head.
                Assert.Equal(person.Id, dao.GetByNumberAndVersion(head.Number, 1).Id);
                Assert.Equal(head.Id, dao.GetBeforeVersion(head.Number, 1).Id);
                Assert.True(dao.GetChangingOrganizationType(person.Id));
                dao.GetForEmpowered(person.Id, out var name, out var document, out var issueDate, out var issued, out var type);
                // No middle name is set, so the name ends in a space.
                Assert.Equal("Козлов Пётр ", name);
            }
        }

        [Fact]
        public void PhysicalDuplicatesAreFoundByNameBirthDateInnAndDocument()
        {
            // A unique INN keeps the INN lookups to this test's persons.
            var inn = TestDatabase.Unique("77");
            using (var uow = TestDatabase.Open())
            {
                var region = AddRegion(uow, out var inspectorate);
                var first = Save(uow, Physical(region, TestDatabase.Unique("Иванов"), null, inspectorate), x =>
                {
                    x.Inn = inn;
                    x.IdentityDocumentType = new IdentityDocumentType { Name = "Паспорт" };
                    x.IdentityDocumentNumber = "45 10 123456";
                });
                // A second version of first, same number and no INN, so the INN queries below find
                // one person.
                Save(uow, Physical(region, first.Surname, first.Number, inspectorate));
                var dao = new PhysicalPersonWebDAO(uow);

                // A new number with the same name and birth date raises the warning, the same
                // number counts as the person itself, and a person given only a surname raises
                // nothing.
                Assert.Contains("Подобный владелец", dao.CheckPerson(Physical(region, first.Surname)));
                Assert.Null(dao.CheckPerson(Physical(region, first.Surname, first.Number)));
                Assert.Null(dao.CheckPerson(new PhysicalPerson { Surname = first.Surname }));
                // A person given only this INN gets a message containing it.
                Assert.Contains(inn, dao.CheckPerson(new PhysicalPerson { Inn = inn }));
                Assert.Single(dao.GetByPersonInn(inn));
                Assert.Single(dao.GetByPersonInnForCreate(0, inn));
                // Another person with the same INN counts whatever its version.
                Assert.Single(dao.GetByPersonInnForUpdate(0, 0, first.Version, inn));

                // Two versions of one person count as one result; another inspectorate has none.
                Assert.Equal(first.Number, dao.FindPhysicalPersonNumber(Physical(region, first.Surname), false, true, inspectorate, out var count));
                Assert.Equal(1, count);
                // Inspectorate -1 has none of these persons, so no number is found.
                Assert.Null(dao.FindPhysicalPersonNumber(Physical(region, first.Surname), false, true, -1, out count));
                var byDocument = Physical(region, first.Surname);
                byDocument.IdentityDocumentNumber = first.IdentityDocumentNumber;
                // With the other flags and no matching inspectorate, the number is still found
                // through the document number copied from first.
                Assert.Equal(first.Number, dao.FindPhysicalPersonNumber(byDocument, true, false, -1, out count));

                // The stored "45 10 123456" matches "4510123456", so spaces in the document number
                // are ignored.
                Assert.Equal(new[] { first.Id }, new PersonDAO(uow).FindPhysicalIdsForMpgu(first.IdentityDocumentType.Id, "4510123456"));
            }
        }

        [Fact]
        public void JuridicalDuplicatesAreFoundByNameInnKppAndOgrn()
        {
            // A unique INN, with the OGRN built from it, keeps these lookups to this test's
            // company.
            var inn = TestDatabase.Unique("50");
            using (var uow = TestDatabase.Open())
            {
                var region = AddRegion(uow, out var inspectorate);
                var person = Save(uow, Juridical(region, TestDatabase.Unique("АО Луч")), x => { x.Inn = inn; x.Kpp = "501001001"; x.Ogrn = inn + "1"; });
                var dao = new JuridicalPersonWebDAO(uow);

                // A company given only the OGRN gets a message naming the stored company.
                Assert.Contains(person.Name, dao.CheckPerson(new JuridicalPerson { Ogrn = person.Ogrn }));
                // The same INN under the company's own number is no duplicate.
                Assert.Null(dao.CheckPerson(new JuridicalPerson { Inn = inn, Number = person.Number }));
                Assert.Single(dao.GetByJuridicalPersonInnKpp(inn, person.Kpp));
                Assert.Equal(person.Id, dao.GetByNameAndInn(person.Name, inn).Id);
                Assert.Single(dao.GetByJuridicalPersonInnKppForCreate(0, inn, person.Kpp));
                // Passing the company's own id leaves it out; with id 0 it is found.
                Assert.Empty(dao.GetByJuridicalPersonInnKppForUpdate(0, person.Id, 1, inn, person.Kpp));
                Assert.Single(dao.GetByJuridicalPersonInnKppForUpdate(0, 0, person.Version, inn, person.Kpp));
                // The company is found by OGRN alone, or by INN and KPP when the OGRN is blank.
                Assert.Equal(new[] { person.Id }, new PersonDAO(uow).FindJuridicalIdsForMpgu(null, null, person.Ogrn));
                Assert.Equal(new[] { person.Id }, new PersonDAO(uow).FindJuridicalIdsForMpgu(inn, person.Kpp, " "));
            }
        }

        [Fact]
        public void PersonWithOperationsOrPaymentsIsNotDeleted()
        {
            using (var uow = TestDatabase.Open())
            {
                var region = AddRegion(uow, out var inspectorate);
                var withOperation = Save(uow, Physical(region, "Операция"));
                var withPayment = Save(uow, Juridical(region, "Платёж"));
                var plain = Save(uow, Physical(region, "Удаляемый"));
                // One person has an operation, one a payment document, and the third only a
                // photocopy, which does not block deletion.
                uow.DbSet<Operation>().Add(new Operation { Person_Id = withOperation.Id, OperationType_Id = 1, OperationDate = DateTime.Today });
                uow.DbSet<PaymentDocument>().Add(new PaymentDocument { Person = withPayment });
                uow.DbSet<Photocopy>().Add(new Photocopy { Object_Id = plain.Id, ObjectType = "IdentityDocument" });
                uow.SaveChanges();
                var dao = new PersonDAO(uow);

                // Each refusal names its cause in the message; one delete takes an id and the
                // other an entity.
                Assert.Contains("операции", Assert.Throws<ApplicationException>(() => dao.DeleteAndCommit(withOperation.Id)).Message);
                Assert.Contains("платежные", Assert.Throws<ApplicationException>(() => dao.DeleteAndCommit(withPayment)).Message);
                // The refused person is still in the database, read from a fresh context.
                Assert.NotNull(new PhysicalPersonDAO(TestDatabase.Open()).GetDbSetById(withOperation.Id));

                // The plain person is deleted together with the photocopies whose Object_Id is its
                // id.
                new PhysicalPersonDAO(uow).DeleteAndCommit(plain);
                Assert.Null(new PhysicalPersonDAO(TestDatabase.Open()).GetDbSetById(plain.Id));
                Assert.False(uow.DbSet<Photocopy>().Any(x => x.Object_Id == plain.Id));
            }
        }

        [Fact]
        public void PersonsAreDeactivatedAndSavedInLists()
        {
            var surname = TestDatabase.Unique("Списков");
            using (var uow = TestDatabase.Open())
            {
                var region = AddRegion(uow, out var inspectorate);
                var physical = Save(uow, Physical(region, surname));
                var juridical = Save(uow, Juridical(region, surname));
                new PhysicalPersonDAO(uow).DeactivatePerson(physical.Id);
                new JuridicalPersonDAO(uow).DeactivatePerson(juridical.Id);
                using (var other = TestDatabase.Open())
                    Assert.False(other.DbSet<Person>().Any(x => x.Fullname.StartsWith(surname) && x.IsActive));

                // Read before the saves, so the list saved with true below gets max + 1 and max +
                // 2.
                var max = ((IPersonDAO)new PersonDAO(uow)).GetMaxNumber().Value;
                var dao = new PhysicalPersonDAO(uow);
                // Without the flag the given numbers are kept, both 1.
                dao.SavePhysicalList(new List<PhysicalPerson> { Physical(region, surname, 1), Physical(region, surname, 1) });
                // With the flag the counter numbers from Physical are replaced by max + 1 and max
                // + 2.
                dao.SavePhysicalList(new List<PhysicalPerson> { Physical(region, surname), Physical(region, surname) }, true);
                // The test pins the exact number stored for the arguments 77, 5 and 1.
                dao.SavePhysicalList(new List<PhysicalPerson> { Physical(region, surname) }, 77, 5, 1, true);
                new JuridicalPersonDAO(uow).SaveJuridicalList(new List<JuridicalPerson> { Juridical(region, surname + "ООО") });

                var numbers = uow.DbSet<PhysicalPerson>().Where(x => x.Surname == surname && x.IsActive).Select(x => x.Number).OrderBy(x => x).ToList();
                // Sorted active numbers: the two 1s, max + 1, max + 2 and the pinned number; the
                // deactivated person is not counted.
                Assert.Equal(new long[] { 1, 1, max + 1, max + 2, 7700501000001 }, numbers);
                Assert.True(uow.DbSet<JuridicalPerson>().Any(x => x.Name == surname + "ООО"));
            }
        }

        [Fact]
        public void FailureInsideSavePhysicalListSavesNoPerson()
        {
            var surname = TestDatabase.Unique("Сидоров");
            using (var uow = TestDatabase.Open())
            {
                var region = AddRegion(uow, out var inspectorate);
                var list = new List<PhysicalPerson> { Physical(region, surname), Physical(region, surname) };
                // The second person gets region -1, so saving the list throws.
                list[1].Region_Id = -1;
                Assert.ThrowsAny<Exception>(() => new PhysicalPersonDAO(uow).SavePhysicalList(list, true));
                // The first person was not kept either, so the list is saved as a whole or not at
                // all.
                Assert.False(uow.DbSet<PhysicalPerson>().Any(x => x.Surname == surname));
            }
        }

        [Fact]
        public void AddressTreeHoldsTheAddressesOfActivePersons()
        {
            using (var uow = TestDatabase.Open())
            {
                var region = AddRegion(uow, out var inspectorate);
                var city = Save(uow, Physical(region, "Яковлев", null, inspectorate), x => { x.District = "Д1"; x.City = "Город1"; });
                var village = Save(uow, Physical(region, "Абрамов", null, inspectorate), x => { x.RegionDistrict = "РР1"; x.Village = "Посёлок'1"; });
                // The inactive person's district Д2 appears only when inactive persons are
                // included.
                Save(uow, Physical(region, "Белов", null, inspectorate), x => { x.District = "Д2"; x.IsActive = false; });
                var dao = new PersonWebDAO(uow);

                var tree = dao.GetAddressTree(inspectorate, null, true);
                // The order is root, region, the districts Д1 and РР1, then the city and village,
                // and the city hangs under Д1.
                Assert.Equal(new[] { "Все", region.Name, "Д1", "РР1", "Город1", "Посёлок'1" }, tree.Select(x => x.Name));
                Assert.Equal(tree[2].Id, tree[4].ParentId);
                Assert.Contains(dao.GetAddressTree(inspectorate, null, false), x => x.Name == "Д2");
                // Filtering by "Д1" leaves Д1 as the only district node.
                Assert.Equal(new[] { "Д1" }, dao.GetAddressTree(inspectorate, "Д1", true).Where(x => x.Type == KladrType.Район).Select(x => x.Name));

                var checkedIds = new List<long> { city.Id };
                // The region and Д1 nodes with the city person checked give just that person.
                var items = dao.Get(new List<AddressTreeNode> { tree[1], tree[2] }, ref checkedIds, inspectorate, true);
                Assert.Equal(city.Id, items.Single().Id);
                // From the root both persons come back, the village person first.
                Assert.Equal(new[] { village.Id, city.Id }, dao.Get(new List<AddressTreeNode> { tree[0] }, ref checkedIds, inspectorate, true).Select(x => x.Id));

                var html = dao.GetOrderByLevelAddressGroupTree(tree[0], 0, tree, null);
                Assert.StartsWith("<li class=\"level0\">", html);
                // The village type is shown as 'Поселок', and the apostrophe in the name is
                // replaced by the [SingleQuotationMark] marker.
                Assert.Contains("'Поселок', '", html);
                Assert.Contains("[SingleQuotationMark]1')", html);

                // The region node with the РР1 node finds only the village person.
                var found = dao.GetPersonByAddress(new List<AddressTreeNode> { tree[1], tree[3] }, inspectorate);
                Assert.Equal(new[] { village.Id }, found.Select(x => x.PersonId));
                // With false the inactive person is included, and the list is sorted by full name.
                var all = dao.GetPersonByAddress(new List<AddressTreeNode> { tree[0] }, inspectorate, false);
                Assert.Equal(new[] { "Абрамов Иван", "Белов Иван", "Яковлев Иван" }, all.Select(x => x.FullName));

                // "ов и" matches "Абрамов Иван" and "Белов Иван" ignoring case but not "Яковлев
                // Иван"; "FullName DESC" puts Белов first.
                var filtered = dao.GetFilteredAndOrderData(all, new Dictionary<string, SearchItem> { { "FullName", new SearchItem { Value = "ов и" } } },
                    new Dictionary<string, string>(), "FullName DESC", "FullName");
                Assert.Equal(new[] { "Белов Иван", "Абрамов Иван" }, filtered.Select(x => x.FullName));

                // In a district, cities and villages hang once under their region district, and
                // villages without one under the district.
                var other = AddRegion(uow, out var otherInspectorate);
                // Three persons in Д3: a city under РР3, a village under РР4, and a village with
                // no region district.
                foreach (var x in new (string, string, string)[] { ("РР3", "Город3", null), ("РР4", null, "Посёлок4"), (null, null, "Посёлок5") })
                    Save(uow, Physical(other, "Кузнецов", null, otherInspectorate), p => { p.District = "Д3"; p.RegionDistrict = x.Item1; p.City = x.Item2; p.Village = x.Item3; });
                var branch = dao.GetAddressTree(otherInspectorate, null, true);
                // Finds the name of a node's parent; Single requires each name to occur once in
                // this branch.
                string Parent(string name) => branch.Single(n => n.Id == branch.Single(c => c.Name == name).ParentId).Name;
                Assert.Equal(new[] { "РР3", "РР4", "Д3" }, new[] { Parent("Город3"), Parent("Посёлок4"), Parent("Посёлок5") });
            }
        }

        [Fact]
        public void PaymentsCertificatesAndInspectoratePersonsAreListed()
        {
            using (var uow = TestDatabase.Open())
            {
                var region = AddRegion(uow, out var inspectorate);
                var physical = Save(uow, Physical(region, "Платов", null, inspectorate));
                var juridical = Save(uow, Juridical(region, "ЗАО Плата"));
                uow.DbSet<PaymentDocument>().Add(new PaymentDocument { Person = physical });
                uow.DbSet<PaymentDocument>().Add(new PaymentDocument { Person = juridical });
                // Type 19 is added only if missing; the second type's id, 19000 plus the person's
                // id, differs from one person to the next.
                if (uow.DbSet<OperationType>().Find(19L) == null)
                    uow.DbSet<OperationType>().Add(new OperationType { Id = 19 });
                uow.DbSet<OperationType>().Add(new OperationType { Id = 19000 + physical.Id });
                // The earliest operation of type 19 dates the certificate; other types do not count.
                foreach (var day in new[] { 5, 3, 1 })
                    uow.DbSet<Operation>().Add(new Operation { Person_Id = physical.Id, OperationType_Id = day == 1 ? 19000 + physical.Id : 19, OperationDate = new DateTime(2024, 1, day) });
                // Two certificates issued in different years, listed newest first.
                foreach (var year in new[] { 2020, 2023 })
                    uow.DbSet<CommonCertificateOperation>().Add(new CommonCertificateOperation { Person_Id = physical.Id, DateIssued = new DateTime(year, 1, 1) });
                uow.SaveChanges();

                // A fresh context shows GetForPayment loading the payment documents of both kinds
                // of person.
                var forPayment = new PersonDAO(TestDatabase.Open()).GetForPayment();
                Assert.Single(forPayment.Single(x => x.Id == physical.Id).PaymentDocument);
                Assert.Single(forPayment.Single(x => x.Id == juridical.Id).PaymentDocument);

                var dao = new PhysicalPersonWebDAO(uow);
                Assert.Equal(new DateTime(2024, 1, 3), dao.GetListDateCeritficate(physical.Id));
                // The company has no operations, so it has no certificate date.
                Assert.Null(dao.GetListDateCeritficate(juridical.Id));
                Assert.Equal(new[] { 2023, 2020 }, dao.GetPersonsCertificate(physical.Id).Select(x => x.DateIssued.Year));
                // Only the physical person was given the inspectorate.
                Assert.Equal(new[] { physical.Id }, dao.GetByInspectorateId(inspectorate).Select(x => x.Id));
                // Of the two ids, only the physical person's is returned.
                Assert.Equal(new[] { physical.Id }, dao.GetPersonListIds(new List<long> { physical.Id, juridical.Id }).Select(x => x.Id));
            }
        }
    }
}
