/*
 * Answers whether a ReportRegisterAccess row links a report register to an inspectorate, querying
 * the DbSet from AbstractDAO. Any failure is rethrown wrapped with errorMessage.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI;
using IS.DaldeNia.DAL.NSI.Reports.Interface;
using IS.DaldeNia.Platform.DAL.Common;
using System;
using System.Linq;

namespace IS.DaldeNia.DAL.NSI
{
    public class ReportRegisterAccessDAO : AbstractDAO<ReportRegisterAccess>, IReportRegisterAccessDAO
    {
        public ReportRegisterAccessDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        protected string errorMessage
        {
            get
            {
                return "Ошибка получения данных по доступу к отчёту:";
            }
        }

        /// <summary>
        /// Any returns true for one or more matching rows, so duplicate access rows cause no error
        /// in this check.
        /// </summary>
        public bool IsAccessToReportExist(long reportRegisterId, long inspectorateId)
        {
            try
            {
                return DbSet
                    .Any(x => x.ReportRegister_Id == reportRegisterId && x.Inspectorate_Id == inspectorateId);
            }
            catch (Exception e)
            {
                throw new Exception(errorMessage, e);
            }
        }
    }
}
