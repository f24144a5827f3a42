/*
 * Report template contract that lists accessible templates and sends file bytes.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.NSI;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.DAL.Common;
using System.Collections.Generic;
using System.Data.OleDb;

namespace IS.DaldeNia.DAL.NSI.Reports.Interface
{
    public interface IReportTemplateDAO
    {
        List<ReportTemplate> GetAccessibleReportTemplates();
        /// <summary>
        /// filePath is passed by ref so the implementation can change it, and an error text comes
        /// back through out.
        /// </summary>
        bool SendFile(byte[] byteArray, ref string filePath, out string error);

    }

}
