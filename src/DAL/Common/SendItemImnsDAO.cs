using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.Common
{
    public class SendItemImnsDAO : AbstractDAO<SendItemImns>
    {
        public SendItemImnsDAO(UnitOfWork context) : base(context)
        {
        }

        /// <summary>
        /// What was sent for the operation and wanted record (none: null); null when nothing was.
        /// </summary>
        public SendItemImns GetItemByOperationIdAndStealingId(long operationId, long? stealingId)
        {
            return DbSet.FirstOrDefault(x => x.Operation_Id == operationId && x.Stealing_Id == stealingId);
        }
    }
}
