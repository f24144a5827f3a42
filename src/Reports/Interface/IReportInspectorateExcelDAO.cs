/*
 * Reads Excel records of inspectorate reports, either by report inspectorate or by report
 * register, and provides summed versions for a template.
 */
using IS.DaldeNia.Core.Data;
using System;
using System.Collections.Generic;

namespace IS.DaldeNia.DAL.NSI.Reports.Interface{
    public interface IReportInspectorateExcelDAO
    {
        List<ReportInspectorateExcel> GetByReportInspectorateId(long reportInspectorateId);

        List<ReportInspectorateExcel> GetByReportRegisterId(long reportRegisterId);

        List<ReportInspectorateExcel> GetReportInspectorateExcelsSum(long reportTemplateId, DateTime date);

        /// <summary>
        /// This summing overload also narrows by inspectorate, report inspectorate and a month
        /// number, besides the template and the date.
        /// </summary>
        List<ReportInspectorateExcel> GetReportInspectorateExcelsSum(long inspectorateId, long reportTemplateId, long reportInspectorateId, int month, DateTime date);
    }
}
