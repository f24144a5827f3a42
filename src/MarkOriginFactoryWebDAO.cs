/*
 * Reads mark-to-origin-factory links for one mark for a web grid, and checks whether a given mark
 * and factory pair is already linked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using System.Linq.Expressions;

namespace IS.DaldeNia.DAL.NSI
{
    public class MarkOriginFactoryWebDAO : MarkOriginFactoryDAO
    {
        public MarkOriginFactoryWebDAO(UnitOfWorkBase context) 
            : base(context)
        { }

        public List<MarkOriginFactory> Get(Mark mark, IDictionary<string, SearchItem> searchBy, IDictionary<string, string> searchByType, 
            string sortBy, string defaultSortBy)
        {
            if (mark == null)
            {
                return new List<MarkOriginFactory>();
            }

            // Only links to active factories are loaded, and the first ToList runs the database
            // query, so the dynamic filter and sort then work on the loaded list in memory.
            return DbSetView
                .Where(x => x.Mark.Id == mark.Id && x.OriginFactory.IsActive == true)
                .ToList()
                .WhereDynamic(searchBy, searchByType)
                .OrderDynamic(sortBy, defaultSortBy)
                .ToList();
        }

        public bool Exists(long m_id, long of_id)
        {
            // True when at least one row joins mark m_id with factory of_id.
            return DbSetView.Where(x => x.OriginFactory_Id == of_id && x.Mark_Id == m_id).Count() > 0;
        }
    }
}
