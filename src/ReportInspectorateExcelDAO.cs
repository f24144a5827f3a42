/*
 * Reads ReportInspectorateExcel rows, the per-cell values of an inspectorate report, each linked
 * to a template cell and to its report and register. DbSetView eager-loads those links for the
 * lookups by report and by register. The two summing queries start from DbSet and include only
 * what they need. Each method returns a materialized list and wraps any failure with errorMessage.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI;
using IS.DaldeNia.DAL.NSI.Reports.Interface;
using IS.DaldeNia.Platform.DAL.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;

namespace IS.DaldeNia.DAL.NSI
{
    public class ReportInspectorateExcelDAO : AbstractDAO<ReportInspectorateExcel>, IReportInspectorateExcelDAO
    {
        public ReportInspectorateExcelDAO(UnitOfWorkBase context) 
            : base (context)
        {
        }

        protected string errorMessage
        {
            get
            {
                return "Ошибка получения данных по ячейкам отчёта инспекции:";
            }
        }
        
        /// <summary>
        /// Loads each cell's template cell, its report and that report's register, so the cells can
        /// be read without further queries.
        /// </summary>
        protected override IQueryable<ReportInspectorateExcel> DbSetView
        {
            get
            {
                return DbSet.Include(x => x.ReportTemplateExcel)
                        .Include(x => x.ReportInspectorate)
                        .Include(x => x.ReportInspectorate.ReportRegister);
            }
        }

        public List<ReportInspectorateExcel> GetByReportInspectorateId(long reportInspectorateId)
        {
            try
            {
                return DbSetView.Where(x => x.ReportInspectorate_Id == reportInspectorateId).ToList();
            }
            catch (Exception e)
            {
                throw new Exception(errorMessage, e);
            }
        }

        public List<ReportInspectorateExcel> GetByReportRegisterId(long reportRegisterId)
        {
            try
            {
                // Adds the inspectorate on top of DbSetView, so each cell returned for the
                // register also carries the inspectorate whose report holds it.
                return DbSetView
                        .Include(x => x.ReportInspectorate.Inspectorate).
                        Where(x => x.ReportInspectorate.ReportRegister_Id == reportRegisterId).ToList();
            }
            catch (Exception e)
            {
                throw new Exception(errorMessage, e);
            }
        }

        /// <summary>
        /// Returns cells of monthly reports for one template across all inspectorates, from January
        /// through date.Month of date.Year; a date in June covers registers that begin January
        /// through June. The template is matched through the cell's template cell, not through the
        /// register.
        /// </summary>
        public List<ReportInspectorateExcel> GetReportInspectorateExcelsSum(long reportTemplateId, DateTime date)
        {
            try
            {
                return DbSet.
                    Where(x =>
                            x.ReportTemplateExcel.ReportTemplate_Id == reportTemplateId &&
                            x.ReportInspectorate.ReportRegister.BeginDate.Value.Month <= date.Month &&
                            x.ReportInspectorate.ReportRegister.BeginDate.Value.Year == date.Year &&
                            x.ReportInspectorate.ReportRegister.PeriodType == (int)ReportRegisterPeriodType.Month).
                            Include(x => x.ReportInspectorate).
                            Include(x => x.ReportTemplateExcel).ToList();
            }
            catch (Exception e)
            {
                throw new Exception(errorMessage, e);
            }
        }

        /// <summary>
        /// Uses the same filter as the method of the same name in ReportInspectorateDAO: one
        /// inspectorate, the template matched through the register, the given report excluded, and
        /// months from month to date.Month in date.Year.
        /// </summary>
        public List<ReportInspectorateExcel> GetReportInspectorateExcelsSum(long inspectorateId, long reportTemplateId, long reportInspectorateId, int month, DateTime date)
        {
            try
            {
                return DbSet.
                    Where(x =>
                            x.ReportInspectorate.Inspectorate_Id == inspectorateId &&
                            x.ReportInspectorate.ReportRegister.ReportTemplate_Id == reportTemplateId &&
                            x.ReportInspectorate_Id != reportInspectorateId &&
                            x.ReportInspectorate.ReportRegister.PeriodType == (int)ReportRegisterPeriodType.Month &&
                            x.ReportInspectorate.ReportRegister.BeginDate.Value.Month >= month &&
                            x.ReportInspectorate.ReportRegister.BeginDate.Value.Month <= date.Month &&
                            x.ReportInspectorate.ReportRegister.BeginDate.Value.Year == date.Year)
                    .Include(x => x.ReportTemplateExcel).ToList();
            }
            catch (Exception e)
            {
                throw new Exception(errorMessage, e);
            }
        }
    }
}
