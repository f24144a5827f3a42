/*
 * Configures an inherited view-register reader through two overrides that supply the base class
 * with the database view to read and the column to filter dates on. Renaming the view or its date
 * column only needs changes here.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common.DAL.Abstract;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI.FSSP;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using System.Data.SqlClient;


namespace IS.DaldeNia.DAL.NSI
{
   public class FSSPRequestServiceViewWebDAO : AbstractViewRegisterDAO<FSSPRequestServiceView>
    {
       public FSSPRequestServiceViewWebDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

       protected override string viewName
       {
           get { return "vwFSSPRequestService"; }
       }

       /// <summary>
       /// Date-range filtering for this register uses the send date of each request.
       /// </summary>
       protected override string dateFilterName
       {
           get { return "SendDate"; }
       }

    }
}
