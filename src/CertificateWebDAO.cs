/*
 * Lists the active certificates of one origin factory for a web view. The view set is filtered by
 * factory id and the active flag, then narrowed by the caller's search criteria, ordered by the
 * sort string with the default sort as fallback, and returned as a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class CertificateWebDAO
        : CertificateDAO
    {
        public CertificateWebDAO(UnitOfWorkBase context)
            : base(context)
        {

        }
        public List<Certificate> GetCertificateByFactory(long factory_id, string sortString, IDictionary<String, SearchItem> searchBy, IDictionary<String, String> searchByType, String defaultSortBy)
        {
            return DbSetView.Where(x => x.OriginFactory.Id == factory_id && x.IsActive).WhereDynamic(searchBy, searchByType).OrderDynamic(sortString, defaultSortBy).ToList();
        }
    }
}
