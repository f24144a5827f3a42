/*
 * Tests for origin factories, for mark-to-factory links and for certificates linked to those
 * links. The local helpers save a factory in an inspectorate and a certificate that takes its
 * factory's inspectorate. The last test follows the chain factory, mark link, certificate link,
 * car and shows that a certificate link counts as in use once a car refers to it. Inactive rows
 * and a factory of a code-0 inspectorate are added alongside so each query shows which of them it
 * leaves out.
 */
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using Xunit;
using static IS.DaldeNia.DAL.NSI.Tests.MarkData;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class OriginFactoryDAOTests
    {
        static OriginFactory Factory(UnitOfWork uow, Inspectorate insp, string name = null, bool isActive = true)
        {
            return Save(uow, new OriginFactory { Name = name ?? TestDatabase.Unique("Завод"), Inspectorate_Id = insp.Id, IsActive = isActive });
        }

        static Certificate Certificate(UnitOfWork uow, OriginFactory factory, bool isActive = true)
        {
            // The certificate takes the factory's inspectorate, so both belong to the same office.
            return Save(uow, new Certificate { OriginFactory_Id = factory.Id, Inspectorate_Id = factory.Inspectorate_Id, IsActive = isActive });
        }

        [Fact]
        public void OriginFactoriesAreListedFoundByNameAndDeactivated()
        {
            using (var uow = TestDatabase.Open())
            {
                var insp = Inspectorate(uow);
                var name = TestDatabase.Unique("Завод");
                // Two factories share a name and one of them is inactive, so the name lookups
                // below must choose the active one.
                var a = Factory(uow, insp, name);
                var off = Factory(uow, insp, name, false);
                var central = Factory(uow, Inspectorate(uow, 0));
                var certificate = Certificate(uow, a);
                var dao = new OriginFactoryDAO(uow);

                // With both flags off, the active and the inactive factory of the inspectorate
                // come back, and the code-0 one does not.
                Assert.Equal(new[] { a.Id, off.Id }, Ids(dao.Get(insp, false, false), x => x.Id));
                // The first flag limits the result to the active factory; the last flag adds the
                // code-0 factory.
                Assert.Equal(new[] { a.Id }, dao.GetActiveOriginFactory(insp, true, false).Select(x => x.Id));
                Assert.Contains(central.Id, dao.GetActiveOriginFactory(insp, false, true).Select(x => x.Id));
                // Only the active factory comes back here.
                Assert.Equal(new[] { a.Id }, dao.GetAll(insp.RegionCode, insp.Code).Select(x => x.Id));
                // The lookup returns a factory, not a mark, and picks the active one of the two
                // with this name.
                Assert.Equal(a.Id, dao.GetMarkByNameAndInspectorate(name, insp.Id).Id);
                Assert.Equal(a.Id, dao.GetMarkByNameAndInspectorateCode(name, insp.Code).Id);
                // The certificate collection is loaded with the factory.
                Assert.Equal(certificate.Id, dao.GetWithCertificate(a.Id).Certificate.Single().Id);

                // By default only the inspectorate's own active factory; IsMain together with the
                // centralized flag still gives only it, and the centralized flag alone adds the
                // code-0 factory.
                Assert.Equal(new[] { a.Id }, dao.Get(new OriginFactoryQueryParam { inspectorate_Id = insp.Id }).Select(x => x.Id));
                Assert.Equal(new[] { a.Id }, dao.Get(new OriginFactoryQueryParam { inspectorate_Id = insp.Id, IsMain = true, IsCentralizedMarkReference = true }).Select(x => x.Id));
                Assert.Contains(central.Id, dao.Get(new OriginFactoryQueryParam { inspectorate_Id = insp.Id, IsCentralizedMarkReference = true }).Select(x => x.Id));

                // The other factory was inactive from the start, so none stays active after this.
                dao.DeactivateAndCommit(a.Id);
                Assert.Empty(dao.GetActiveOriginFactory(insp, false, false));
            }
        }

        [Fact]
        public void MarkOriginFactoryLinksAreUniqueWithOneDefault()
        {
            using (var uow = TestDatabase.Open())
            {
                var insp = Inspectorate(uow);
                var mark = Mark(uow, CarName(uow, Group(uow), insp), insp);
                var first = Factory(uow, insp);
                var second = Factory(uow, insp);
                var off = Factory(uow, insp, null, false);
                var dao = new MarkOriginFactoryWebDAO(uow);
                // Each link names its factory by id only, through a new OriginFactory; the fourth
                // call repeats the first factory, and the total stays 3, so the duplicate is not
                // added.
                var a = dao.AddOriginFactoryToMark(mark, new MarkOriginFactory { OriginFactory = new OriginFactory { Id = first.Id } });
                var b = dao.AddOriginFactoryToMark(mark, new MarkOriginFactory { OriginFactory = new OriginFactory { Id = second.Id } });
                var c = dao.AddOriginFactoryToMark(mark, new MarkOriginFactory { OriginFactory = new OriginFactory { Id = off.Id } });
                dao.AddOriginFactoryToMark(mark, new MarkOriginFactory { OriginFactory = new OriginFactory { Id = first.Id } });

                Assert.Equal(3, dao.GetAllByMark(mark).Count);
                // Get leaves out the link to the inactive factory.
                Assert.Equal(new[] { a.Id, b.Id }, Ids(dao.Get(mark), x => x.Id));
                // Looking up by the inactive factory still finds its link.
                Assert.Equal(new[] { c.Id }, dao.GetByOriginFactory(off).Select(x => x.Id));
                Assert.Equal(b.Id, dao.GetItemByFactoryAndMark(second.Id, mark.Id).Id);
                Assert.True(dao.Exists(mark, first));
                // A factory saved just now has no link to the mark.
                Assert.False(dao.Exists(mark.Id, Factory(uow, insp).Id));

                // Saving after each call and keeping only the second as default shows a mark has
                // one default link.
                dao.SetDefault(a.Id, mark.Id);
                uow.SaveChanges();
                dao.SetDefault(b.Id, mark.Id);
                uow.SaveChanges();
                Assert.Equal(new[] { b.Id }, dao.GetAllByMark(mark).Where(x => x.IsDefault).Select(x => x.Id));

                // Filtering IsDefault equal to false leaves the former default a.
                var web = dao.Get(mark, SearchBy("IsDefault", "false"), SearchType("IsDefault", "eq"), "Id:true", "Id");
                Assert.Equal(new[] { a.Id }, web.Select(x => x.Id));
            }
        }

        [Fact]
        public void CertificatesAreLinkedToMarkFactoriesAndFreeUntilACarUsesThem()
        {
            using (var uow = TestDatabase.Open())
            {
                var insp = Inspectorate(uow);
                var mark = Mark(uow, CarName(uow, Group(uow), insp), insp);
                var factory = Factory(uow, insp);
                var a = Certificate(uow, factory);
                var b = Certificate(uow, factory);
                var off = Certificate(uow, factory, false);
                var dao = new CertificateWebDAO(uow);

                // Both lists leave out the inactive certificate.
                Assert.Equal(new[] { a.Id, b.Id }, Ids(dao.GetCertificateByFactory(factory), x => x.Id));
                Assert.Equal(new[] { a.Id, b.Id }, Ids(dao.GetActiveCertificate(factory), x => x.Id));
                // The sort string orders by descending id, b before a.
                Assert.Equal(new[] { b.Id, a.Id }, dao.GetCertificateByFactory(factory.Id, "Id DESC", null, null, "Id").Select(x => x.Id));
                // The search keeps only the certificate whose Id equals b's.
                Assert.Equal(new[] { b.Id }, dao.GetCertificateByFactory(factory.Id, null, SearchBy("Id", b.Id.ToString()), SearchType("Id", "eq"), "Id").Select(x => x.Id));

                var link = new MarkOriginFactoryDAO(uow).AddOriginFactoryToMark(mark, new MarkOriginFactory { OriginFactory = factory });
                var linkDao = new MarkOriginFactoryCertificateDAO(uow);
                // The certificate a is offered twice and added once; the inactive certificate's
                // link is added but left out of Get, and b is never linked.
                foreach (var certificate in new[] { a, off, a })
                    linkDao.AddCertificateToMarkOriginFactoryCertificate(certificate, new MarkOriginFactoryCertificate { MarkOriginFactory = new MarkOriginFactory { Id = link.Id } });
                var used = linkDao.GetOnMarkOriginFactoryAndCertificate(link.Id, a.Id);
                Assert.Equal(new[] { used.Id }, linkDao.Get(link).Select(x => x.Id));
                Assert.True(linkDao.Exists(off.Id, link.Id));
                Assert.False(linkDao.Exists(b.Id, link.Id));

                // The link is free until a car refers to it.
                Assert.True(linkDao.NotInUse(used.Id));
                var car = Car(uow, mark, insp);
                car.MarkOriginFactoryCertificate_Id = used.Id;
                uow.SaveChanges();
                Assert.False(linkDao.NotInUse(used.Id));

                // Deactivating a leaves b as the only active certificate, and a's link drops out
                // of Get.
                dao.DiactivateAndCommit(a.Id);
                Assert.Equal(new[] { b.Id }, dao.GetActiveCertificate(factory).Select(x => x.Id));
                Assert.Empty(linkDao.Get(link));
            }
        }
    }
}
