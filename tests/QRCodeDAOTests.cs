/*
 * Saves a QR code for an inspector of a new inspectorate, a second code for an inspector of
 * another new inspectorate, and a QR code category. It then reads them back in a second unit of
 * work through QRCodeDAO, QRCodeViewDAO and QRCodeCategoryDAO. The second code checks that both
 * readers filter by inspectorate, and the category is looked up by each of its three fields.
 */
using System;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using Xunit;
using static IS.DaldeNia.DAL.NSI.Tests.MarkData;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class QRCodeDAOTests
    {
        [Fact]
        public void CodesOfAnInspectorateAndCategories()
        {
            // Unique values keep these rows apart from rows that other tests leave in the shared
            // database, so Single and the category lookups see only this test's data.
            var code = TestDatabase.Unique("QR");
            var category = TestDatabase.Unique("Категория");
            Inspectorate insp;
            Inspector inspector;
            using (var uow = TestDatabase.Open())
            {
                insp = Inspectorate(uow);
                inspector = Save(uow, new Inspector { Inspectorate_Id = insp.Id });
                Save(uow, new QRCode { Code = code, CreateDate = DateTime.Today, IsPP = true, Inspector_Id = inspector.Id });
                var other = Save(uow, new Inspector { Inspectorate_Id = Inspectorate(uow).Id });
                // This code belongs to a different inspectorate, so Single at the next read fails
                // if Get does not filter by inspectorate id.
                Save(uow, new QRCode { Code = code + "0", CreateDate = DateTime.Today, Inspector_Id = other.Id });
                Save(uow, new QRCodeCategory { Category = category, KBK = category + "К", OperationNameTALTATOR = category + "О" });
            }
            using (var uow = TestDatabase.Open())
            {
                // A fresh unit of work is used so the reads do not reuse entities held by the one
                // that saved them.
                var found = new QRCodeDAO(uow).Get(insp.Id).Single();
                Assert.Equal(code, found.Code);
                Assert.Equal(inspector.Id, found.Inspector.Id);
                // The view DAO takes its inspectorate filter from BaseQueryParam.inspectorate_Id
                // and must carry the IsPP flag set on save.
                var row = new QRCodeViewDAO(uow).Get(new BaseQueryParam { inspectorate_Id = insp.Id }).Single();
                Assert.Equal(code, row.Code);
                Assert.True(row.IsPP);

                var categories = new QRCodeCategoryDAO(uow);
                // The category, KBK and operation name each find exactly the one saved category.
                Assert.Single(categories.GetByCategory(category));
                Assert.Single(categories.GetByKBK(category + "К"));
                Assert.Equal(category, categories.GetByOperation(category + "О").Single().Category);
            }
        }
    }
}
