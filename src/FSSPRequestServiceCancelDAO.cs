/*
 * Looks up FSSP request cancellations, and each one comes with its request service and inspector
 * loaded. Both lookups expect at most one row. When SingleOrDefault throws
 * InvalidOperationException because of several matches, it becomes a general exception with a
 * message. The existence check reads the plain set.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System;
using System.Linq;
using System.Data.Entity;

namespace IS.DaldeNia.DAL.NSI
{
    public class FSSPRequestServiceCancelDAO : AbstractDAO<FSSPRequestServiceCancel>
    {
        public FSSPRequestServiceCancelDAO(UnitOfWorkBase context) : base(context) { }

        

        public FSSPRequestServiceCancel GetSPIOnFSSPRequestId(long id, int type)
        {
            try
            {
                // Returns null when no cancellation points to this request id; a second match
                // throws and is caught below.
                return DbSetView
                    .SingleOrDefault(x => x.FSSPRequestService.Id == id);
            }
            catch (Exception ex)
            {
                // InvalidOperationException is replaced by the new message; any other exception is
                // thrown again.
                if (ex is InvalidOperationException)
                {
                    throw new Exception("Найдено более одной отмены в ФССП по СПИ!");
                }
                else throw ex;
            }
            
        }
        public FSSPRequestServiceCancel GetFSSPRequestServiceCancelByExternalKey(String externalkey)
        {
            try
            {
                return DbSetView
                .SingleOrDefault(x => x.ExternalKey == externalkey);
            }
            catch (InvalidOperationException ex)
            {
                throw new Exception("Найдено более одной отмены в ФССП по СПИ!");
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Both navigation properties are included, so the returned entities come with their
        /// request service and inspector filled in.
        /// </summary>
        protected override IQueryable<FSSPRequestServiceCancel> DbSetView
        {
            get
            {
                return DbSet.Include(x => x.FSSPRequestService).Include(x => x.Inspector);
            }
        }

        /// <summary>
        /// True when at least one cancellation references the request id; the check loads no
        /// related entities.
        /// </summary>
        public bool IsIssueCancel(long fssprequest_Id)
        {
            return (DbSet.Where(x => x.FSSPRequestService.Id == fssprequest_Id).FirstOrDefault() !=null);
        }
    }


}
