/*
 * Lists QR codes for the inspectorate in the query parameter by reading selected columns of the
 * vwQRCode view through the shared view DAO base.
 */
using IS.DaldeNia.Platform.DAL.Common.DAL.Abstract;
using IS.DaldeNia.Core.Data.Domain.NSI;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class QRCodeViewDAO : AbstractViewDAO<QRCodeView>
    {
        public QRCodeViewDAO(UnitOfWorkBase unitOfWork) : base(unitOfWork) { }

        protected override string GetMainQueryString(Platform.Core.Data.Infrastructure.ParamQuery.BaseQueryParam param)
        {

            // inspectorate_Id is formatted straight into the WHERE clause, so only rows for that
            // one inspectorate are returned.
            return string.Format("SELECT Id, Code, CreateDate, IsPP, FullNameInspector FROM [dbo].[vwQRCode] WHERE InspectorateId = {0}",param.inspectorate_Id);
        }
    }

}
