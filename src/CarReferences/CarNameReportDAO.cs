/*
 * Runs the vehicle report grouped by car name by calling the SQL table function
 * dbo.fnCarnameReport with an inspectorate, a report date, a person group name and an activity
 * type name. The results are ordered by CarName and returned as a list.
 */
using IS.DaldeNia.Core.Data.Domain.Reports;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IS.DaldeNia.DAL.NSI.CarReferences
{
    /// <summary>
    /// Отчет по "Список транспортных средств, состоящих на учете в отделении Госавтоинспекции"
    /// </summary>
    public class CarNameReportDAO : AbstractDAO
    {
        public CarNameReportDAO(UnitOfWork unitOfWork)
            : base(unitOfWork)
        {

        }

        public List<CarNameReportView> GetReport(long? inspectorate_Id, DateTime? reportDate, string personGroupName, string activityTypeName)
        {
            // Quotes are doubled so each name stays inside its SQL literal. A null name is passed
            // to the function as an empty string.
            personGroupName = personGroupName == null ? null : personGroupName.Replace("'", "''");
            activityTypeName = activityTypeName == null ? null : activityTypeName.Replace("'", "''");
            var query = string.Format(@"SELECT * FROM dbo.fnCarnameReport({0}, '{1:yyyyMMdd}','{2}','{3}') ORDER BY CarName", inspectorate_Id, reportDate, personGroupName, activityTypeName);
            // A null inspectorate would format as an empty first argument, so a literal NULL is
            // written and the other placeholders renumber from {0}.
            if (!inspectorate_Id.HasValue)
            {
                query = string.Format(@"SELECT * FROM dbo.fnCarnameReport(NULL, '{0:yyyyMMdd}','{1}','{2}') ORDER BY CarName", reportDate, personGroupName, activityTypeName);
            }
            return _unitOfWork.ExecuteQuery<CarNameReportView>(query).ToList();
        }

    }
}
