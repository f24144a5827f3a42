/*
 * Data access for FSSPReplyUtm records whose default view query eagerly loads each record's
 * FSSPReplyItem, so reads through that view return it already attached.
 */
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.UTM;
using IS.DaldeNia.Platform.DAL.Common;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Transactions;

namespace IS.DaldeNia.DAL.NSI
{
    public class FSSPReplyUtmDAO : AbstractDAO<FSSPReplyUtm>
    {
        public FSSPReplyUtmDAO(UnitOfWorkBase context) : base(context) { }

        protected override IQueryable<FSSPReplyUtm> DbSetView
        {
            get { return DbSet.Include(x => x.FSSPReplyItem); }
        }
    }
}
