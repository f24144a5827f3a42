/*
 * Checks the DAOs around FSSP service requests: listing them by inspectorate and date, finding
 * them by external key or message id, and telling whether a decision was sent. It also covers
 * reading SPI resolutions and cancellations, paging the web view, and finding recipients by region
 * and code. Each test saves its own rows and then reads them back, mostly through a fresh unit of
 * work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts.NSI;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI.FSSPService;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using Xunit;
using static IS.DaldeNia.DAL.NSI.Tests.MarkData;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class FSSPRequestServiceDAOTests
    {
        [Fact]
        public void RequestsAreListedByInspectorateAndDatesAndFoundByKeys()
        {
            var day = new DateTime(2030, 5, 10);
            string key = TestDatabase.Unique("Ключ"), message = TestDatabase.Unique("Сообщение");
            Inspectorate insp;
            Inspector inspector;
            AdministrativeViolationDecision sent, notSent;
            using (var uow = TestDatabase.Open())
            {
                insp = Inspectorate(uow);
                inspector = Save(uow, new Inspector { Inspectorate_Id = insp.Id });
                // The violation carries a paid action with a payment, so the loaded graph can be
                // checked to its end.
                var violation = Save(uow, new AdministrativeViolation { PaidAction = new List<PaidAction> { new PaidAction { Payment = new GISGMPPayment() } } });
                sent = Save(uow, new AdministrativeViolationDecision { AdministrativeViolation_Id = violation.Id });
                notSent = Save(uow, new AdministrativeViolationDecision());
                // Request of the test inspectorate, dated day, with status GotSPI and the keys
                // searched for below.
                Save(uow, new FSSPRequestService { Inspector_Id = inspector.Id, AdministrativeViolationDecision_Id = sent.Id, StatusType = FSSPRequestServiceConsts.GotSPI, OperationDate = day, ExternalKey = key, MessageId = message });
                var other = Save(uow, new Inspector { Inspectorate_Id = Inspectorate(uow).Id });
                // Request of another inspectorate, two months later, with the default status.
                Save(uow, new FSSPRequestService { Inspector_Id = other.Id, AdministrativeViolationDecision_Id = notSent.Id, OperationDate = day.AddMonths(2) });
            }
            using (var uow = TestDatabase.Open())
            {
                var dao = new FSSPRequestServiceDAO(uow);
                // The range from day-1 to day+3 months holds both requests. The inspectorate id
                // keeps one, loaded with its decision, violation, paid action, payment, and
                // inspector with inspectorate.
                var own = dao.GetAll(insp.Id, day.AddDays(-1), day.AddMonths(3)).Single();
                Assert.NotNull(own.AdministrationViolationDecision.AdministrativeViolation.PaidAction.Single().Payment);
                Assert.Equal(insp.Id, own.Inspector.Inspectorate.Id);
                // Without an inspectorate, both requests in the range are returned.
                Assert.Equal(2, dao.GetAll(day.AddDays(-1), day.AddMonths(3)).Count);
                // Both decisions have a request; only the one whose request has status GotSPI
                // counts as sent.
                Assert.True(dao.IsIssueSendedFSSP(sent.Id));
                Assert.False(dao.IsIssueSendedFSSP(notSent.Id));
                // The key must match exactly: adding one character finds nothing.
                Assert.Equal(inspector.Id, dao.GetByExternalKey(key).Inspector.Id);
                Assert.Null(dao.GetByExternalKey(key + "?"));
                Assert.Equal(key, dao.GetByMessageId(message).ExternalKey);

                int count;
                // Rows sort by SendDate, which holds OperationDate. The third argument 1 skips one
                // of the two rows, leaving the later request, while count reports both.
                var rows = new FSSPRequestServiceViewWebDAO(uow).GetWithPaging(day, day.AddMonths(3), 1, 10, "SendDate", out count);
                Assert.Equal(2, count);
                Assert.Equal(day.AddMonths(2), rows.Single().SendDate);
                // A one-day range starting at day holds only the test inspectorate's request.
                rows = new FSSPRequestServiceViewWebDAO(uow).GetWithPaging(day, day.AddDays(1), 0, 10, "SendDate", out count);
                Assert.Equal(insp.Id, rows.Single().Inspectorate_Id);
            }
        }

        [Fact]
        public void ResolutionsAndCancellationsOfARequest()
        {
            var key = TestDatabase.Unique("Отмена");
            FSSPRequestService cancelled, plain;
            using (var uow = TestDatabase.Open())
            {
                // Only this request gets resolutions and a cancellation; plain gets none.
                cancelled = Save(uow, new FSSPRequestService { StatusType = FSSPRequestServiceConsts.CancelProcessing });
                plain = Save(uow, new FSSPRequestService());
                Save(uow, new FSSPResolutionSPI { FSSPRequestService_Id = cancelled.Id, typeSpi = 1 });
                Save(uow, new FSSPResolutionSPI { FSSPRequestService_Id = cancelled.Id, typeSpi = 2 });
                Save(uow, new FSSPRequestServiceCancel { FSSPRequestService_Id = cancelled.Id, ExternalKey = key });
            }
            using (var uow = TestDatabase.Open())
            {
                var spi = new FSSPResolutionSPIDAO(uow);
                // The second argument picks the resolution by its typeSpi.
                Assert.Equal(2, spi.GetSPIOnFSSPRequestId(cancelled.Id, 2).typeSpi);
                Assert.Null(spi.GetSPIOnFSSPRequestId(plain.Id, 1));
                Assert.Equal(2, spi.Get(new FSSPResolutionSPIQueryParam { RequestServiceId = cancelled.Id }).Count);
                // Get needs an FSSPResolutionSPIQueryParam and throws when given the base type.
                Assert.Throws<Exception>(() => spi.Get(new BaseQueryParam()));

                var cancel = new FSSPRequestServiceCancelWebDAO(uow);
                // The cancellation is found by the request id; the 0 argument still finds it.
                Assert.Equal(key, cancel.GetSPIOnFSSPRequestId(cancelled.Id, 0).ExternalKey);
                Assert.Equal(cancelled.Id, cancel.GetFSSPRequestServiceCancelByExternalKey(key).FSSPRequestService.Id);
                Assert.Null(cancel.GetFSSPRequestServiceCancelByExternalKey(key + "?"));
                // True for the request that has a cancellation and the cancel status, false for
                // plain.
                Assert.True(cancel.IsIssueCancel(cancelled.Id));
                Assert.False(cancel.IsIssueCancel(plain.Id));
            }
        }

        [Fact]
        public void RecipientsAreFoundByRegionAndCode()
        {
            // A random six-digit region code.
            var region = new Random().Next(100000, 999999);
            var code = TestDatabase.Unique("ВКСП");
            using (var uow = TestDatabase.Open())
            {
                Save(uow, new FSSPRequestServiceReciepient { CodeVKTO = region.ToString(), CodeVKSP = code });
                // A second recipient whose codes extend the first by "0": with region 123456 it
                // holds 1234560, and neither lookup may match it.
                Save(uow, new FSSPRequestServiceReciepient { CodeVKTO = region + "0", CodeVKSP = code + "0" });
                var dao = new FSSPRequestServiceReciepientDAO(uow);
                Assert.Equal(code, dao.GetAllWithRegionCode(region).Single().CodeVKSP);
                Assert.Equal(region.ToString(), dao.GetByCode(code).CodeVKTO);
            }
        }
    }
}
