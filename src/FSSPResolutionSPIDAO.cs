/*
 * Reads resolutions for FSSP requests. It either finds one by request and typeSpi value, or gives
 * all of them for a request service through the paged-query hook. When the single lookup finds
 * more than one match, it turns the error into an exception with a message.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System;
using System.Linq;
using System.Data.Entity;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI.FSSPService;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.DAL.NSI
{
    public class FSSPResolutionSPIDAO : AbstractDAO<FSSPResolutionSPI>
    {
        public FSSPResolutionSPIDAO(UnitOfWorkBase context) : base(context) { }

        public FSSPResolutionSPI GetSPIOnFSSPRequestId(long id, int type)
        {
            try
            {
                // Both the request id and typeSpi must match. No row gives null; two or more throw
                // InvalidOperationException.
                return DbSetView.SingleOrDefault(x => x.FSSPRequestService.Id == id && x.typeSpi ==type);
            }
            catch (InvalidOperationException ex)
            {
                throw new Exception("Найдено более одного запроса в ФССП по СПИ!");
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        protected override IQueryable<FSSPResolutionSPI> GetAllQueryMain(BaseQueryParam param)
        {
            var p = param as FSSPResolutionSPIQueryParam;
            // A null parameter or one of another type stops the query before it is built.
            if (p == null)
            {
                throw new Exception("param не является типом FSSPResolutionSPIQueryParam.");
            }

            return DbSetView.Where(x => x.FSSPRequestService.Id == p.RequestServiceId);
        }


    }


}
