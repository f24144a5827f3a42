/*
 * Returns the engine model links of one mark for a web view. It applies the caller's search, keeps
 * links of that mark whose engine model is active, then sorts the result.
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
    public class MarkEngineModelWebDAO
        : MarkEngineModelDAO
    {
        public MarkEngineModelWebDAO(UnitOfWorkBase context) : base(context)
        {

        }
        public List<MarkEngineModel> Get(Mark mark, IDictionary<String, SearchItem> searchBy, IDictionary<String, String> searchByType, String sortBy, String defaultSortBy)
        {
            // A null mark yields an empty list without querying.
            if (mark == null)
                return new List<MarkEngineModel>();

            return DbSetView.WhereDynamic(searchBy, searchByType)
                .Where(x => x.Mark.Id == mark.Id && x.EngineModel.IsActive == true)
                .OrderDynamic(sortBy, defaultSortBy).ToList();
        }
    }
}
