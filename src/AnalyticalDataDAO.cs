/*
 * Reads stored analytical records and report rows for an inspectorate. AnalyticalData rows are
 * looked up through the entity set by period type and inspectorate, and optionally by type. The
 * car, checkup plan, registration and administrative violation data come from table-valued
 * database functions run as raw SQL through the unit of work. Each of these results is turned into
 * a list.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace IS.DaldeNia.DAL.NSI
{
    public class AnalyticalDataDAO : AbstractDAO<AnalyticalData>
    {
        public AnalyticalDataDAO(UnitOfWork unitOfWork)
            : base(unitOfWork)
        {
            
        }

        public AnalyticalData GetByTypeAndPeriodAndInspectorateId(int type, Byte periodType, long inspectorateId)
        {
            // SingleOrDefault returns null when nothing matches and throws when more than one row
            // shares this type, period type and inspectorate.
            return DbSet.SingleOrDefault(x => x.Type == type
                && x.PeriodType == periodType
                && x.Inspectorate_Id == inspectorateId);
        }

        /// <summary>
        /// This overload has no type argument, so it returns the rows of every type for the period
        /// type and inspectorate.
        /// </summary>
        public List<AnalyticalData> GetByTypeAndPeriodAndInspectorateId(Byte periodType, long inspectorateId)
        {
            return DbSet.Where(x =>
                x.PeriodType == periodType
                && x.Inspectorate_Id == inspectorateId).ToList();
        }

        public List<CarReportView> GetDataOnCarByGroup(DateTime startDate, DateTime endDate, long? inspectorateId)
        {
            // The method takes the dates first, but the SQL call passes the inspectorate id as
            // {0}, which matches the function's argument order.
            return _unitOfWork.ExecuteQuery<CarReportView>("SELECT * FROM dbo.fnCountCarByGroup ({0}, {1}, {2})",
                inspectorateId, startDate, endDate).ToList();
        }

        public List<CheckupExecutionPlanData> GetDataCheckupExecutionPlan(DateTime startDate, DateTime endDate, long? inspectorate_Id)
        {
            // The arguments are reordered in the same way here: the inspectorate id goes first,
            // then the start and end dates.
            return _unitOfWork.ExecuteQuery<CheckupExecutionPlanData>("SELECT * FROM dbo.fnGetCheckupDiagramByDate({0}, {1}, {2})",
                inspectorate_Id, startDate, endDate).ToList();
        }

        public List<CarRegistrationAndDeregistrationData> GetDataCarRegistrationAndDeregistration(long? inspectorate_Id, DateTime startDate, DateTime endDate)
        {
            return _unitOfWork.ExecuteQuery<CarRegistrationAndDeregistrationData>("SELECT * FROM dbo.fnGetCarRegistrationAndDeregistrationDiagramByDate({0}, {1}, {2})",
                inspectorate_Id, startDate, endDate).ToList();
        }

        public List<AdministrativeViolationData> GetDataAdministrativeViolation(long? inspectorate_Id, DateTime startDate, DateTime endDate)
        {
            return _unitOfWork.ExecuteQuery<AdministrativeViolationData>("SELECT * FROM dbo.fnGetAdministrativeViolationByDiagramByDate({0}, {1}, {2})",
                inspectorate_Id, startDate, endDate).ToList();
        }
    }
}
