/*
 * Builds the engine model list for a web view. It first chooses which inspectorate's models to
 * read, then applies the caller's search criteria, keeps only active models, and sorts the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common;


namespace IS.DaldeNia.DAL.NSI
{
    public class EngineModelWebDAO : EngineModelDAO
    {
        public EngineModelWebDAO(UnitOfWorkBase context) : base(context)
        {

        }

        public List<EngineModel> GetAll(string sortBy, string defaultSortBy, IDictionary<string, SearchItem> searchBy, IDictionary<string, string> searchByType, Inspectorate curretnInsp, bool isMain, bool centralizedMarkReference)
        {
            IQueryable<EngineModel> ex = null;

            // When isMain is false, centralizedMarkReference chooses between the current
            // inspectorate's own models and those of the inspectorate with code 0, and the first
            // case reads curretnInsp.Id, so it needs a non-null curretnInsp. When isMain is true,
            // the current inspectorate is used if one is given, otherwise code 0.
            if (isMain == false)
            {
                if(centralizedMarkReference == false)
                    ex = DbSetView.Where(x => x.Inspectorate.Id == curretnInsp.Id);
                else
                    ex = DbSetView.Where(x => x.Inspectorate.Code == 0);
            }            
            else
            {
                if (curretnInsp != null)
                    ex = DbSetView.Where(x=>x.Inspectorate.Id == curretnInsp.Id);
                else
                    ex = DbSetView.Where( x=> x.Inspectorate.Code == 0);                
            }               
            

            if (ex != null)
            {
                return ex.WhereDynamic(searchBy, searchByType).Where(x => x.IsActive).OrderDynamic(sortBy, defaultSortBy).ToList();
            }

            return new List<EngineModel>();
        }        
    }
}
