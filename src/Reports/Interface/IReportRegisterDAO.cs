/*
 * Report register checks for a template: whether a report exists or was passed, and which periods
 * are already used.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using System.Collections.Generic;
using System.Data.OleDb;

namespace IS.DaldeNia.DAL.NSI.Reports.Interface
{
    public interface IReportRegisterDAO
    {
        bool IsReportExist(long reportTemplateId);
        bool IsReportWasPassed(long reportTemplateId);
        /// <summary>
        /// year, template and id are all passed in; the template may be null.
        /// </summary>
        bool GetYearReportExist(int year, long? reportTemplateId, long id);
        /// <summary>
        /// Returns the month numbers already used in the given year.
        /// </summary>
        List<int> GetCollectionUsedMonths(int year, long? reportTemplateId, long id);
    }
}
