/*
 * Builds the SQL text that the inherited view reader runs for request records. The query takes
 * every column of one view for a single inspectorate and keeps either requests raised by UTM or
 * only the others, chosen by a flag in the query parameters.
 */
using System;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common.DAL.Abstract;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI.FSSP;


namespace IS.DaldeNia.DAL.NSI
{
    public class FSSPRequestViewNewDAO : AbstractViewDAO<FSSPRequestView>
    {
        public FSSPRequestViewNewDAO(DAL.Common.UnitOfWork unitOfWork) : base(unitOfWork) { }

        protected override string GetMainQueryString(BaseQueryParam param)
        {
            // Any other parameter type, null included, fails this check and throws before the
            // cast, because only this type carries the UTM flag.
            if (!(param is FSSPRequestQueryParam))
                throw new Exception("Тип параметров не является FSSPRequestQueryParam.");

            FSSPRequestQueryParam queryParam = (FSSPRequestQueryParam)param;

            // For example, inspectorate 5 with the flag set yields SELECT * FROM vwFSSPRequest
            // WHERE Inspectorate_Id = 5 AND IsRequestByUtm = 1.
            string resultString = "SELECT * FROM vwFSSPRequest "
                + "WHERE Inspectorate_Id = "
                + string.Format("{0}", param.inspectorate_Id);

            // Запросы инициированные УТМ
            if (!queryParam.IsRequestsByUtm)
            {
                // With the flag false, only non-UTM requests are returned, so the two branches
                // never return the same rows.
                resultString+=(" AND IsRequestByUtm = 0");
            }
            else
            {
                resultString+=(" AND IsRequestByUtm = 1");
            }

            return resultString;
        }
    }
}
