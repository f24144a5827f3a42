/*
 * Handles FSSP reply items. The view includes each item's inspector, and the DAO can look up the
 * FSSPReplyUtm tied to a request item.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using System.Data.Entity;
using System.Linq;

namespace IS.DaldeNia.DAL.NSI
{
  public class FSSPReplyItemDAO : AbstractDAO<FSSPReplyItem>
    {
        public FSSPReplyItemDAO(UnitOfWorkBase context) : base(context)
        {
        }

        protected override IQueryable<FSSPReplyItem> DbSetView
        {
            get { return DbSet.Include(x => x.Inspector); }
        }
        public FSSPReplyUtm GetReplyUtmByRequestItem(FSSPRequestItem request)
        {
                // SingleOrDefault returns null when no reply item refers to the request, and it
                // throws when more than one does.
                return DbSet.Where(x => x.FSSPRequestItem.Id == request.Id).Select(x => x.FSSPReplyUtm).SingleOrDefault();
        }
    }
}
