/*
 * Returns the Excel entries of one report template by its id.
 */
using IS.DaldeNia.Core.Data;
using System.Collections.Generic;

namespace IS.DaldeNia.DAL.NSI.Reports.Interface
{
    public interface IReportTemplateExcelDAO
    {
        List<ReportTemplateExcel> GetByTemplateId(long reportTemplateId);
    }
}
