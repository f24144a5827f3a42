/*
 * Reads the files of a report template, implementing IReportTemplateFileDAO on top of the generic
 * DAO. Any query failure is rethrown as an Exception with a fixed message, keeping the original
 * exception as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.NSI.Reports.Interface;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
  public class ReportTemplateFileDAO : AbstractDAO<ReportTemplateFile>, IReportTemplateFileDAO
    {
        public ReportTemplateFileDAO(UnitOfWorkBase context) : base(context)
        {
        }

        protected string errorMessage
        {
            get { return "Ошибка получения данных по файлам шаблона отчёта:"; }
        }

        public List<ReportTemplateFile> GetByTemplateId(long reportTemplateId)
        {
            try
            {
                // Returns an empty list when the template has no files.
                return DbSetView.Where(x => x.ReportTemplate_Id == reportTemplateId).ToList();
            }
            catch (Exception e)
            {
                throw new Exception(errorMessage, e);
            }
        }
    }
}
