/*
 * Gives read access to the cell definitions of report templates, returning all cells of one
 * template through the inherited view and wrapping failures in an exception with a fixed message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.NSI.Reports.Interface;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class ReportTemplateExcelDAO : AbstractDAO<ReportTemplateExcel>, IReportTemplateExcelDAO
    {
        public ReportTemplateExcelDAO(UnitOfWorkBase context) : base(context) { }
        
        protected string errorMessage
        {
            get { return "Ошибка получения данных по ячейкам шаблона отчёта:"; }
        }

       public List<ReportTemplateExcel> GetByTemplateId(long reportTemplateId)
       {
           try
            {
                // Returns an empty list when the template has no cells.
                return DbSetView.Where(x => x.ReportTemplate_Id == reportTemplateId).ToList(); 
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

    }
}
