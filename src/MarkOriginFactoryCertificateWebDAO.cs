/*
 * Lists the certificates linked to one mark-origin-factory record for a web grid, keeping only
 * active certificates and then applying the caller's dynamic filters and sort order.
 */
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.DAL.NSI
{
    public class MarkOriginFactoryCertificateWebDAO : MarkOriginFactoryCertificateDAO
    {
        public MarkOriginFactoryCertificateWebDAO(UnitOfWorkBase context)
            : base(context)
        { }

        public List<MarkOriginFactoryCertificate> Get(MarkOriginFactory markOriginFactory, string sortString,
            IDictionary<string, SearchItem> searchBy, IDictionary<string, string> searchByType, string defaultSortBy)
        {
            // A null record returns an empty list without querying, so callers can bind the result
            // directly.
            if (markOriginFactory == null)
            {
                return new List<MarkOriginFactoryCertificate>();
            }

            return DbSetView
                .Where(x => x.MarkOriginFactory.Id == markOriginFactory.Id && x.Certificate.IsActive)
                .WhereDynamic(searchBy, searchByType)
                .OrderDynamic(sortString, defaultSortBy)
                .ToList();
        }
    }
}
