/*
 * Returns the files attached to one report template, looked up by template id.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using System.Collections.Generic;
using System.Data.OleDb;

namespace IS.DaldeNia.DAL.NSI.Reports.Interface
{
    public interface IReportTemplateFileDAO
    {
        List<ReportTemplateFile> GetByTemplateId(long reportTemplateId);
    }
}
