/*
 * Data access for FSSP request entities, built on AbstractDAO. Single entities are read through
 * the eager-loading DbSetView query, which GetById and GetMaxIdentity use. Grid lists come instead
 * from raw SQL over vwFSSPRequest and are filtered, sorted and paged in memory. Deleting a request
 * first deletes any attached reply through an FSSPReplyDAO that shares this unit of work, then
 * deletes a stub entity carrying only the Id.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.DAL.NSI
{
    public class FSSPRequestDAO : AbstractDAO<FSSPRequest>
    {
        public FSSPRequestDAO(UnitOfWorkBase context)
            : base(context)
        {
        }
        protected override IQueryable<FSSPRequest> DbSetView
        {
            get
            {
                // The chained Includes load the inspector's inspectorate, the request items with
                // their cars, and the reply items with their cars and UTM rows, so the graph
                // returned by GetById is loaded in one query.
                return DbSet.Include(x => x.Inspector.Inspectorate).
                    Include(x => x.FSSPRequestItem).
                    Include(x => x.FSSPReply.FSSPReplyItem.Select(e => e.FSSPReplyCar)).
                    Include(x => x.FSSPReply.FSSPReplyItem.Select(d => d.FSSPReplyUtm)).
                    Include(x => x.FSSPRequestItem.Select(z => z.FSSPRequestItemCar)).
                    Include(x => x.FSSPRequestItem.Select(z => z.FSSPReplyItem.FSSPReplyCar.Select(y => y.FSSPRequestItemCar)));
            }
        }

        public List<FSSPRequestView> GetAllView(long inspectorate_Id)
        {
           // All rows for the inspectorate are materialized here, ordered by DateOfrequest; later
           // paging works on this list in memory.
           return _unitOfWork.ExecuteQuery<FSSPRequestView>(@"SELECT * FROM vwFSSPRequest WHERE Inspectorate_Id = {0} ORDER BY DateOfrequest", inspectorate_Id).ToList();            
        }

        public int GetMaxIdentity()
        {
            // Identity is nullable, so Max returns null on an empty set, which the next line turns
            // into 0. For identities 3 and 7 the result is 7.
            var maxNumber = DbSetView.Max(x => x.Identity);
            return maxNumber.HasValue ? maxNumber.Value : 0;
        }

        public void Delete(FSSPRequestView item)
        {
            var result = GetById(item.Id);
            if (result.FSSPReply != null)
            {
                new FSSPReplyDAO(this._unitOfWork).Delete(result.FSSPReply.Id);
            }
            DeleteAndCommit(new FSSPRequest() { Id = item.Id });
        }

        public void DeleteEntity(FSSPRequest entity)
        {
            DeleteAndCommit(new FSSPRequest() { Id = entity.Id });
        }

        /// <summary>
        /// The request is reloaded through DbSetView so that its reply is known. That reply is
        /// deleted before the request itself is removed.
        /// </summary>
        public override void DeleteAndCommit(FSSPRequest entity)
        {
            var result = GetById(entity.Id);
            if (result.FSSPReply != null)
            {
                new FSSPReplyDAO(this._unitOfWork).Delete(result.FSSPReply.Id);
            }
            base.DeleteAndCommit(new FSSPRequest() { Id = entity.Id });
        }

        /// <summary>
        /// Rows are first split by the UTM flag. IsChecked is then set from listSelectedIds, and
        /// the search filters are applied. After that the rows are sorted and a page is cut out of
        /// them. For example, with 45 matching rows, start 20 and limit 10, count is 45 and rows 21
        /// to 30 are returned.
        /// </summary>
        public List<FSSPRequestView> GetAllWithPaging(long inspectorate_Id, bool isRequestsByUtm, int start, int limit, string sortBy, string defaultSortBy, out int count, IDictionary<string, SearchItem> searchBy, IDictionary<string, string> searchByType, List<long> listSelectedIds)
        {
            var items = GetAllView(inspectorate_Id);

            if (isRequestsByUtm)
            {
                items = items.Where(x => x.IsRequestByUtm).ToList();
            }
            else
            {
                items = items.Where(x => x.IsRequestByUtm == false).ToList();
            }

            if (listSelectedIds != null && listSelectedIds.Count > 0)
            {
                // The count is taken after filtering but before Skip and Take, so it gives the
                // total for the pager and not the page size.
                count = items.Select(x =>
                {
                    x.IsChecked = listSelectedIds.Contains(x.Id);
                    return x;
                }).WhereDynamic(searchBy, searchByType).ToList().Count;

                items = items.Select(x =>
                {
                    x.IsChecked = listSelectedIds.Contains(x.Id);
                    return x;
                }).WhereDynamic(searchBy, searchByType).OrderDynamic(sortBy, defaultSortBy).Skip(start).Take(limit).ToList();
            }
            else
            {
                count = items.Select(x =>
                {
                    x.IsChecked = false;
                    return x;
                }).WhereDynamic(searchBy, searchByType).ToList().Count;

                items = items.Select(x =>
                {
                    x.IsChecked = false;
                    return x;
                }).WhereDynamic(searchBy, searchByType).OrderDynamic(sortBy, defaultSortBy).Skip(start).Take(limit).ToList();
            }

            return items;
        }

        public FSSPRequestView GetViewById(long id)
        {
            var items = _unitOfWork.ExecuteQuery<FSSPRequestView>(@"SELECT * FROM vwFSSPRequest WHERE Id = {0}", id).ToList();
            // SingleOrDefault returns null when no row matches and throws if the view yields more
            // than one row for the Id.
            return items.SingleOrDefault();
        }

        public string GetFileNameFsspRequest(long id)
        {
            var request = DbSet.FirstOrDefault(x => x.Id == id);
            if (request != null && !String.IsNullOrWhiteSpace(request.FileName))
            {
                return request?.FileName;
            }
            // The fallback name is built from the id when FileName is missing or blank; for
            // example, id 15 gives "fsspRequest_15".
            return $"fsspRequest_{id}";
        }

        public override FSSPRequest GetById(long id)
        {
            return this.DbSetView.FirstOrDefault(x => x.Id == id);
        }


        /// <summary>
        /// Remove only marks the entities as Deleted in the context. Nothing is committed here, so
        /// the caller must save the changes.
        /// </summary>
        public void DeleteEntities(List<FSSPRequest> fSSPRequests)
        {
            foreach (var item in fSSPRequests)
            {
                this.DbSet.Remove(item);
            }
        }

        public List<FSSPRequest> GetByIds(List<long> ids)
        {
            // Only FSSPReply is included. Ids that match no request are simply absent from the
            // result.
            return this.DbSet.Include(x => x.FSSPReply).Where(z => ids.Contains(z.Id)).ToList();
        }

    }
}
