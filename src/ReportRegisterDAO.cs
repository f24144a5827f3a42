/*
 * Answers queries about report registers and the rows hanging off them (inspectorate access,
 * filled cells, template files), and edits access rows in the shared Entity Framework context of
 * the unit of work. Period checks filter registers of one template by period type and begin year,
 * leaving out the register currently being edited, so callers can see which months, quarters or
 * years are taken. Every method wraps any failure in a new exception carrying errorMessage, with
 * the original as inner exception. No method here saves the context. Changes made by
 * SaveInspectoratesAccess reach the database only when the unit of work is saved elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Entity;
using System.IO;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.NSI.Reports.Interface;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class ReportRegisterDAO : AbstractDAO<ReportRegister>, IReportRegisterDAO
    {
        public ReportRegisterDAO(UnitOfWorkBase context) : base(context) { }

        /// <summary>
        /// Fixed text used as the outer exception message by every catch block in this class.
        /// </summary>
        protected string errorMessage
        {
            get
            {
                return "Ошибка получения данных по отчёту:";
            }
        }

        /// <summary>
        /// Eagerly loads the template and the access rows with each register, so entities read
        /// through this view come with those navigations filled.
        /// </summary>
        protected override IQueryable<ReportRegister> DbSetView
        {
            get { return DbSet.Include(x => x.ReportTemplate).Include(x => x.ReportRegisterAccess); }
        }

        public bool IsReportExist(long reportTemplateId)
        {
            try
            {
                // True as soon as one register of any period exists for the template, whether
                // delivered or not.
                return DbSet.Any(x => x.ReportTemplate_Id == reportTemplateId);
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

        public bool IsReportWasPassed(long reportTemplateId)
        {
            try
            {
                // Narrower than IsReportExist: only registers whose ReportDelivered flag is true
                // count.
                return DbSet.Any(x => x.ReportTemplate_Id == reportTemplateId && x.ReportDelivered == true);
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

        #region Работа с формами отчета

        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public List<Inspectorate> GetAllInspectorates()
        {
            try
            {
                return _unitOfWork.DbSet<Inspectorate>().ToList();
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public List<ReportRegisterAccess> GetInspectoratesWithAcess(long reportRegister_Id)
        {
            try
            {
                // Returns the access rows of one register, each linking it to an inspectorate that
                // may work with it.
                return _unitOfWork.DbSet<ReportRegisterAccess>().Where(x => x.ReportRegister_Id == reportRegister_Id).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public List<ReportTemplate> GetReportTemplates()
        {
            try
            {
                // Only templates flagged AccessForUsers are offered.
                return _unitOfWork.DbSet<ReportTemplate>().Where(x => x.AccessForUsers == true).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public void SaveInspectoratesAccess(ReportRegisterAccess reportAccess, bool stateAccess)
        {
            try
            {
                // Takes the context entry so the row can be attached, added or removed by setting
                // its tracked state directly, without a database call.
                var entry = _unitOfWork._context.Entry(reportAccess);

                // Granting access: a detached or deleted row becomes Added when it has never been
                // saved (Id 0), otherwise Unchanged, which cancels a pending delete of an existing
                // row. Rows already Added, Unchanged or Modified are left alone, so granting twice
                // does nothing.
                if (stateAccess == true)
                {
                    switch (entry.State)
                    {
                        case EntityState.Detached:
                        case EntityState.Deleted:
                            if (reportAccess.Id == 0)
                                entry.State = EntityState.Added;
                            else
                                entry.State = EntityState.Unchanged;
                            break;
                    }
                }
                else
                {
                    // Revoking access: a new row (Id 0) is simply detached, since there is nothing
                    // in the database to delete, while a stored row is marked Deleted. Detached or
                    // Deleted rows are left as they are.
                    switch (entry.State)
                    {
                        case EntityState.Unchanged:
                        case EntityState.Added:
                            if (reportAccess.Id == 0)
                                entry.State = EntityState.Detached;
                            else
                                entry.State = EntityState.Deleted;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

        #endregion

        #region Работа с заполнением данных

        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public List<ReportInspectorateExcel> GetInspectorateExcels(long reportRegisterId)
        {
            try
            {
                // Loads each filled cell with its inspectorate entry, that entry's inspectorate
                // and register, and the template cell it fills, so callers can read all of them
                // without further queries.
                return _unitOfWork.DbSet<ReportInspectorateExcel>()
                                  .Include(c => c.ReportInspectorate)
                                  .Include(i => i.ReportInspectorate.Inspectorate)
                                  .Include(r => r.ReportInspectorate.ReportRegister)
                                  .Include(x => x.ReportTemplateExcel)
                                  .Where(x => x.ReportInspectorate.ReportRegister_Id == reportRegisterId).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public List<ReportTemplateExcel> GetTemplateExcel(long? reportTemplateId)
        {
            try
            {
                // Returns the cell definitions of one template.
                return _unitOfWork.DbSet<ReportTemplateExcel>().Where(x => x.ReportTemplate_Id == reportTemplateId).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

        public List<int> GetCollectionUsedMonths(int year, long? reportTemplateId, long id)
        {
            try
            {
                // Lists the begin month of every other monthly register of the template in the
                // given year. Example: monthly registers of the year starting in months 3 and 5,
                // editing register 10 excluded, give [3, 5], so those months are taken.
                return DbSetView.Where(x => x.ReportTemplate_Id == reportTemplateId && x.Id != id && x.PeriodType == (int)ReportPeriod.Month 
                    && x.BeginDate.Value.Year == year).Select(s => s.BeginDate.Value.Month).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

        public List<int> GetCollectionUsedQuarters(int year, long? reportTemplateId, long Id)
        {
            try
            {
                // Quarterly registers are also identified by the month their period begins, so the
                // result holds begin months, not quarter numbers: quarters starting in months 1
                // and 7 give [1, 7].
                return DbSetView.Where(x => x.ReportTemplate_Id == reportTemplateId && x.Id != Id && x.PeriodType == (int)ReportPeriod.Quarter
                    && x.BeginDate.Value.Year == year).Select(s => s.BeginDate.Value.Month).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

        public bool GetYearReportExist(int year, long? reportTemplateId, long Id)
        {
            try
            {
                // A yearly register counts as existing when another register of the template has
                // period type Year and begins in the given year.
                return DbSetView.Any(x => x.ReportTemplate_Id == reportTemplateId && x.Id != Id && x.PeriodType == (int)ReportPeriod.Year
                    && x.BeginDate.Value.Year == year);
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public List<ReportInspectorateExcel> GetReportInspectorateExcelsSum(long reportTemplateId, DateTime date)
        {
            try
            {
                // Collects filled cells of monthly registers of the template from the start of
                // date's year through date's month. Example: a date in month 4 picks registers
                // beginning in months 1 to 4 of that year, ready for a running total.
                return _unitOfWork.DbSet<ReportInspectorateExcel>()
                                  .Include(x => x.ReportInspectorate)
                                  .Include(x => x.ReportTemplateExcel)
                                  .Where(x => x.ReportTemplateExcel.ReportTemplate_Id == reportTemplateId &&
                                              x.ReportInspectorate.ReportRegister.BeginDate.Value.Month <= date.Month &&
                                              x.ReportInspectorate.ReportRegister.BeginDate.Value.Year == date.Year &&
                                              x.ReportInspectorate.ReportRegister.PeriodType == (int)ReportPeriod.Month) 
                                  .ToList();
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public bool GetReportInspectorateExist(long reportRegisterId, long inspectorateId)
        {
            try
            {
                // True when the inspectorate already has an entry in this register.
                return _unitOfWork.DbSet<ReportInspectorate>().Any(x => x.ReportRegister_Id == reportRegisterId && x.Inspectorate_Id == inspectorateId);
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public bool GetReportInspectorate(long reportRegisterId)
        {
            try
            {
                // Fetches the first inspectorate entry of the register only to test whether any
                // exists.
                var res = _unitOfWork.DbSet<ReportInspectorate>().Where(x => x.ReportRegister_Id == reportRegisterId).FirstOrDefault();
                if (res == null)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public bool GetReportTemplatePath(long? reportTemplateId, int reportType, MemoryStream memoryStream, out string error, out string extention)
        {
            try
            {
                // Finds the stored path of the template file for the template and file type.
                // SingleOrDefault throws when several rows match, and that exception is wrapped by
                // the catch below.
                var filePath = _unitOfWork.DbSet<ReportTemplateFile>()
                                .Where(x => x.ReportTemplate_Id == reportTemplateId && x.TemplateType == reportType)
                                .Select(s => s.FilePath).SingleOrDefault();
                // The extension is taken from the stored path; Path.GetExtension returns null for
                // a null path.
                extention = Path.GetExtension(filePath);
                // Fetches the file through the file transfer helper, which reports problems
                // through error instead of throwing.
                var stream = new SMEVFileTransferHelper().GetFile(filePath, EnumFileModelType.file, out error);
                // A non-empty error means failure: any stream returned is closed and the caller's
                // stream is left untouched.
                if (!string.IsNullOrWhiteSpace(error))
                {
                    if (stream != null)
                        stream.Close();
                    return false;
                }
                try
                {
                    // Copies the file into the caller's stream, which afterwards is positioned at
                    // its end, so the caller must rewind it before reading.
                    stream.CopyTo(memoryStream);
                }
                finally
                {
                    // Closes the source stream even if the copy fails.
                    stream.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

        #endregion
    }
}
