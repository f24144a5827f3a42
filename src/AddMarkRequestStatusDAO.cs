/*
 * Reads the status history of add-mark requests. DbSetView eagerly loads each status's parent
 * request and status type for queries made through the base DAO. Callers can get all statuses of
 * one request in chronological order with type and inspector loaded, get only the newest status,
 * or get the rows through a raw SQL select on AddMarkRequestStatusSet.
 */
namespace IS.DaldeNia.DAL.NSI
{
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.DAL.Common;
    using IS.DaldeNia.Platform.DAL.Common;

    public class AddMarkRequestStatusDAO : AbstractDAO<AddMarkRequestStatus>
    {
        public AddMarkRequestStatusDAO(UnitOfWorkBase context) : base(context)
        {
        }

        protected override IQueryable<AddMarkRequestStatus> DbSetView
        {
            get
            {
                return DbSet.Include(x => x.AddMarkRequest).Include(y => y.AddMarkRequestStatusType);
            }
        }

        public List<AddMarkRequestStatus> GetAllByRequestIdWithStatus(long addMarkRequest_Id)
        {
            // The sort is ascending by AddDate, so the oldest status comes first. The request
            // itself is not included here, unlike DbSetView.
            return DbSet.Where(z => z.AddMarkRequest_Id == addMarkRequest_Id).Include(y => y.AddMarkRequestStatusType).Include(i => i.Inspector).OrderBy(d => d.AddDate).ToList();
        }

        public AddMarkRequestStatus GetLastStatusOfAddMarkRequest(long addMarkRequestId)
        {
            // Sorting is descending by AddDate, so FirstOrDefault yields the newest status; null
            // when the request has no statuses.
            return DbSet.Where(x => x.AddMarkRequest_Id == addMarkRequestId).OrderByDescending(x => x.AddDate).ToList().FirstOrDefault();
        }

        public List<AddMarkRequestStatus> GetAllByRequestId(long addMarkRequest_Id)
        {
            // The long id is formatted straight into the SQL text. The rows come back from
            // ExecuteQuery, not through the Include chains used by the other methods.
            return _unitOfWork.ExecuteQuery<AddMarkRequestStatus>(string.Format("SELECT * FROM dbo.{0}Set WHERE {1} = {2}", "AddMarkRequestStatus", "AddMarkRequest_Id", addMarkRequest_Id)).ToList();
        }
    }
}
