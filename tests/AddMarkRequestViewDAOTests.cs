/*
 * Checks the add-mark request register. Two requests of one inspectorate get status rows from two
 * inspectors, and AddMarkRequestViewWebDAO must show each request with the date and type of its
 * latest status. The rows are sorted by that date, newest first, and the DAO supports paging, a
 * raw filter and a count.
 */
using System;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using Xunit;
using static IS.DaldeNia.DAL.NSI.Tests.MarkData;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class AddMarkRequestViewDAOTests
    {
        [Fact]
        public void RequestRegisterShowsTheLatestStatusNewestFirst()
        {
            using (var uow = TestDatabase.Open())
            {
                EnsureStatusTypes(uow);
                var insp = Inspectorate(uow);
                var inspector = Save(uow, new Inspector { Inspectorate_Id = insp.Id });
                var other = Save(uow, new Inspector { Inspectorate_Id = Inspectorate(uow).Id });
                var mark = Mark(uow, CarName(uow, Group(uow), insp), insp);
                var older = Save(uow, new AddMarkRequest { Mark_Id = mark.Id });
                var newer = Save(uow, new AddMarkRequest());
                // Each tuple is (request, inspector, days before today, status type). The older
                // request's last status is one day old, has type 2 and was set by an inspector of
                // another inspectorate. The newer request's only status is three days old.
                foreach (var s in new[] { Tuple.Create(older, inspector, -5, 1L), Tuple.Create(older, other, -1, 2L), Tuple.Create(newer, inspector, -3, 1L) })
                    Save(uow, new AddMarkRequestStatus { AddMarkRequest = s.Item1, Inspector_Id = s.Item2.Id, AddDate = DateTime.Today.AddDays(s.Item3), AddMarkRequestStatusType_Id = s.Item4 });
                var dao = new AddMarkRequestViewWebDAO(uow);

                int count;
                var page = dao.GetWithPaging(0, 10, null, null, insp.Id, out count);
                Assert.Equal(2, count);
                // Both requests count for insp. The older one comes first because its latest
                // status, one day old, is newer than the other's three days.
                Assert.Equal(new[] { older.Id, newer.Id }, page.Select(x => x.Id));
                // With StatusLastDate DESC, skipping one row and taking one leaves the newer
                // request.
                Assert.Equal(newer.Id, dao.GetWithPaging(1, 1, "StatusLastDate DESC", null, insp.Id, out count).Single().Id);
                // The filter text is appended as it stands. Only the newer request has no mark,
                // and the count follows the filter.
                Assert.Equal(newer.Id, dao.GetWithPaging(0, 10, null, " AND Mark IS NULL", insp.Id, out count).Single().Id);
                Assert.Equal(1, count);

                var row = dao.GetById(older.Id);
                Assert.Equal(mark.Name, row.Mark);
                // The row takes the date and type name of the latest status, type 2, not those of
                // the first status.
                Assert.Equal(DateTime.Today.AddDays(-1), row.StatusLastDate);
                Assert.Equal(uow.DbSet<AddMarkRequestStatusType>().Find(2L).Name, row.Status);
                Assert.Equal(2, new AddMarkRequestViewDAO(uow).GetAll().Count(x => x.RequestInspectorate == insp.Id));
            }
        }
    }
}
