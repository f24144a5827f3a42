/*
 * Reads and writes ReportInspectorate records, which link a report register entry to an
 * inspectorate, through the Entity Framework unit of work inherited from AbstractDAO. DbSetView
 * supplies an eager-loaded query that GetAllQueryMain and the list readers filter by register id.
 * The existence checks query DbSet directly because they need no related data. Several readers
 * reach other entity sets, such as Excel cells, template cells and files, and access rows, through
 * _unitOfWork.DbSet. Every method wraps any exception it catches in a new Exception whose message
 * is errorMessage and whose inner exception is the original.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI;
using IS.DaldeNia.DAL.NSI.Reports.Interface;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.IO;
using IS.DaldeNia.Platform.Core.Data.Consts;

namespace IS.DaldeNia.DAL.NSI
{
    public class ReportInspectorateDAO : AbstractDAO<ReportInspectorate>, IReportInspectorateDAO
    {
        public ReportInspectorateDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        /// <summary>
        /// This is the shared message prefix for every wrapped exception thrown below; the detail
        /// of the failure stays in the inner exception.
        /// </summary>
        protected string errorMessage
        {
            get
            {
                return "Ошибка получения данных по отчёту инспекции:";
            }
        }

        /// <summary>
        /// Loads the register, the inspectorate, the Excel cells and each cell's template cell
        /// eagerly. The Select form is how EF6 includes a navigation nested under a collection, so
        /// a query filtered on this view returns the full graph in one round trip.
        /// </summary>
        protected override IQueryable<ReportInspectorate> DbSetView
        {
            get
            {
                return DbSet.Include(x => x.ReportRegister)
                            .Include(x => x.Inspectorate)
                            .Include(x => x.ReportInspectorateExcel)
                            .Include(x => x.ReportInspectorateExcel.Select(y => y.ReportTemplateExcel));
            }
        }

        /// <summary>
        /// This is the filtering hook for the base class. The query is returned unexecuted, so any
        /// error raised later, while it is enumerated, is not wrapped here.
        /// </summary>
        protected override IQueryable<ReportInspectorate> GetAllQueryMain(BaseQueryParam param)
        {

            try
            {
                // Any other parameter type throws here, and so does null, because `is` is false
                // for null. The catch below then wraps that exception in errorMessage as well.
                if (!(param is ReportInspectorateQueryParam))
                    throw new Exception("BaseQueryParam невозможно привести к типу ReportInspectorateQueryParam.");

                var reportRegisterId = ((ReportInspectorateQueryParam)param).ReportRegister_Id;

                // For example, ReportRegister_Id 15 yields every inspectorate's report for
                // register 15 together with its related data.
                return DbSetView
                    .Where(x => x.ReportRegister_Id == reportRegisterId);
            }
            catch (Exception e)
            {
                throw new Exception(errorMessage, e);
            }
        }

        /// <summary>
        /// Returns true when any inspectorate has a report for the register. Any runs as an
        /// existence query on the base set without the includes.
        /// </summary>
        public bool IsReportExist(long reportRegisterId)
        {
            try
            {
                return DbSet
                    .Any(x => x.ReportRegister_Id == reportRegisterId);
            }
            catch (Exception e)
            {
                throw new Exception(errorMessage, e);
            }
        }

        /// <summary>
        /// Narrows the same check to one inspectorate. For example, (15, 3) is true only if
        /// register 15 has a report row for inspectorate 3.
        /// </summary>
        public bool IsReportForInspectorateExist(long reportRegisterId, long inspectorateId)
        {
            try
            {
                return DbSet
                    .Any(x => x.ReportRegister_Id == reportRegisterId && x.Inspectorate_Id == inspectorateId);
            }
            catch (Exception e)
            {
                throw new Exception(errorMessage, e);
            }
        }

        /// <summary>
        /// Applies the same filter as GetAllQueryMain but executes it at once and returns a list.
        /// </summary>
        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public List<ReportInspectorate> GetReportInspectorateByReportRegisterId(long reportRegisterId)
        {
            try
            {
                return DbSetView
                    .Where(x => x.ReportRegister_Id == reportRegisterId)
                    .ToList();
            }
            catch (Exception e)
            {
                throw new Exception(errorMessage, e);
            }
        }

        /// <summary>
        /// Returns the cells of one inspectorate report, each loaded with its owning report, that
        /// report's register and its template cell.
        /// </summary>
        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public List<ReportInspectorateExcel> GetReportInspectorateExcels(long reportInspectorateId)
        {
            try
            {
                return _unitOfWork.DbSet<ReportInspectorateExcel>().Include(x => x.ReportInspectorate)
                                                            .Include(x => x.ReportInspectorate.ReportRegister)
                                                            .Include(x => x.ReportTemplateExcel)
                                                            .Where(x => x.ReportInspectorate_Id == reportInspectorateId)
                                                            .ToList();
            }
            catch (Exception e)
            {
                throw new Exception(errorMessage, e);
            }
        }

        /// <summary>
        /// This method and the next one are plain lookups by template id with no includes.
        /// </summary>
        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public List<ReportTemplateExcel> GetReportTemplateExcels(long reportTemplateId)
        {
            try
            {
                return _unitOfWork.DbSet<ReportTemplateExcel>().
                    Where(x => x.ReportTemplate_Id == reportTemplateId).ToList();
            }
            catch (Exception e)
            {
                throw new Exception(errorMessage, e);
            }
        }

        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public List<ReportTemplateFile> GetReportTemplateFiles(long reportTemplateId)
        {
            try
            {
                return _unitOfWork.DbSet<ReportTemplateFile>().
                    Where(x => x.ReportTemplate_Id == reportTemplateId).ToList();
            }
            catch (Exception e)
            {
                throw new Exception(errorMessage, e);
            }
        }

        /// <summary>
        /// Add only stages each item for insertion in the context, so nothing is written until the
        /// unit of work saves. An empty list does nothing.
        /// </summary>
        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public void SaveReportExcel(List<ReportInspectorateExcel> addReportList)
        {
            try
            {
                foreach (ReportInspectorateExcel item in addReportList)
                    _unitOfWork.DbSet<ReportInspectorateExcel>().Add(item);

            }
            catch (Exception e)
            {
                throw new Exception(errorMessage, e);
            }
        }

        /// <summary>
        /// Returns true when an access row exists for the register and for the inspectorate held in
        /// Current.
        /// </summary>
        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public bool GetAccessState(long reportRegisterId)
        {
            try
            {
                // SingleOrDefault throws if more than one row matches, and that exception is
                // wrapped like any other failure.
                ReportRegisterAccess access = _unitOfWork.DbSet<ReportRegisterAccess>().Where(x => x.ReportRegister_Id == reportRegisterId && x.Inspectorate_Id == Current.Inspectorate_Id).SingleOrDefault();
                return access != null ? true : false;
            }
            catch (Exception e)
            {
                throw new Exception(errorMessage, e);
            }
        }

        /// <summary>
        /// Collects the cells of other monthly reports that share this inspectorate and template
        /// within one year, leaving out the report being built. The window runs from month to
        /// date.Month inclusive, within date.Year. For example, month 3 with a date in June selects
        /// registers that begin in March through June. If month is greater than date.Month, nothing
        /// matches.
        /// </summary>
        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public List<ReportInspectorateExcel> GetReportInspectorateExcelsSum(long inspectorateId, long reportTemplateId, long reportInspectorateId, int month, DateTime date)
        {
            try
            {
                return _unitOfWork.DbSet<ReportInspectorateExcel>().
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

        /// <summary>
        /// Fetches a reply file by path through SMEVFileTransferHelper and copies it into the
        /// caller's memoryStream. Returns false, with the helper's error text in error, when the
        /// helper reports an error, and true once the copy completes. memoryStream stays open and
        /// belongs to the caller, and its position is left at the end of the copied data.
        /// </summary>
        public bool ReciveFile(string filePath, out string error, MemoryStream memoryStream)
        {
            try
            {
                Stream stream = new SMEVFileTransferHelper().GetFile(filePath, EnumFileModelType.REPLY, out error);

                // Any non-blank error counts as a failure even if a stream also came back, so that
                // stream is closed before returning.
                if (!string.IsNullOrWhiteSpace(error))
                {
                    if (stream != null)
                        stream.Close();
                    return false;
                }

                try
                {
                    stream.CopyTo(memoryStream);
                }
                finally
                {
                    stream.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                throw new Exception(errorMessage, e);
            }
        }
    }
}
