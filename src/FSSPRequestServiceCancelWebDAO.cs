/*
 * Exposes the inherited request-cancel data access under another type; the constructor just
 * forwards the unit of work.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class FSSPRequestServiceCancelWebDAO : FSSPRequestServiceCancelDAO
    {
        public FSSPRequestServiceCancelWebDAO(DAL.Common.UnitOfWork context) : base(context) { }
    }
}
