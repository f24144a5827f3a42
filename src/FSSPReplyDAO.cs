/*
 * Handles FSSP replies. Every read through DbSetView eager-loads the inspector. Deleting a reply
 * first deletes its reply items through a reply-item DAO that shares this unit of work, then
 * deletes the reply itself.
 */
using System.Data.Entity;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
  public class FSSPReplyDAO : AbstractDAO<FSSPReply>
    {
        public FSSPReplyDAO(UnitOfWorkBase context) : base(context)
        {
        }

        protected override IQueryable<FSSPReply> DbSetView
        {
            get { return DbSet.Include(x => x.Inspector); }
        }

        public override void Delete(long id)
        {

            FSSPReply fsspReply = GetById(id);
            if (fsspReply != null)
            {
                FSSPReplyItemDAO fsspReplyItemDAO = new FSSPReplyItemDAO(_unitOfWork);
                // ToList copies the collection first, because deleting items can change the
                // navigation collection while it is being enumerated.
                foreach (FSSPReplyItem fsspReplyItem in fsspReply.FSSPReplyItem.ToList())
                {
                    fsspReplyItemDAO.Delete(fsspReplyItem);
                }
            }

          // Runs even when GetById found no reply, in which case no items were removed beforehand.
          base.Delete(id);

        }
    }
}
