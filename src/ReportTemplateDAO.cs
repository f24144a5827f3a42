/*
 * Reads and changes report templates together with their cell definitions and template files
 * through the shared unit of work. Cell and file lists are applied as two lists: entries with Id 0
 * are added to the context and entries in the delete list are removed, with nothing saved here.
 * Two SendFile overloads upload template content through the file transfer helper and, on success,
 * replace the caller's path with the value the helper returns. The first overload wraps exceptions
 * with errorMessage, while the byte-array one turns them into an error message and a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.IO;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.NSI.Reports.Interface;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.Platform.DAL.Common;


namespace IS.DaldeNia.DAL.NSI
{
    public class ReportTemplateDAO : AbstractDAO<ReportTemplate>, IReportTemplateDAO
    {
        public ReportTemplateDAO(UnitOfWorkBase context) : base(context) { }

        protected string errorMessage
        {
            get
            {
                return "Ошибка получения данных по шаблону отчёта:";
            }
        }

        /// <summary>
        /// Eagerly loads cell definitions and files with each template read through this view.
        /// </summary>
        protected override IQueryable<ReportTemplate> DbSetView
        {
            get { return DbSet.Include(x => x.ReportTemplateExcel).Include(x => x.ReportTemplateFile); }
        }

        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public List<ReportTemplateExcel> GetExcels(long reportTemplateId)
        {
            try
            {
                return _unitOfWork.DbSet<ReportTemplateExcel>()
                    .Where(x => x.ReportTemplate_Id == reportTemplateId).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }
        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public List<ReportTemplateFile> GetFiles(long reportTemplateId)
        {
            try
            {
                return _unitOfWork.DbSet<ReportTemplateFile>()
                    .Where(x => x.ReportTemplate_Id == reportTemplateId).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }
        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public void SaveExcel(List<ReportTemplateExcel> excelList, List<ReportTemplateExcel> delExcelList)
        {
            try
            {
                // Only entries with Id 0 are added; entries that already exist are expected to be
                // tracked by the context already, so their edits are saved with it.
                foreach (var el in excelList)
                {
                    if (el.Id == 0)
                        _unitOfWork.DbSet<ReportTemplateExcel>().Add(el);
                }
                // Remove needs entities tracked by this context. If one is not tracked, the call
                // throws and the exception is wrapped below.
                foreach (var el in delExcelList)
                {
                    _unitOfWork.DbSet<ReportTemplateExcel>().Remove(el);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }
        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        public void SaveFile(List<ReportTemplateFile> fileList, List<ReportTemplateFile> delfileList)
        {
            try
            {
                // Same add rule as SaveExcel: only new entries (Id 0) are added.
                foreach (var el in fileList)
                {
                    if (el.Id == 0)
                        _unitOfWork.DbSet<ReportTemplateFile>().Add(el);
                    
                }
                // As in SaveExcel, removed files must be tracked by this context.
                foreach (var el in delfileList)
                {
                    _unitOfWork.DbSet<ReportTemplateFile>().Remove(el);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }
        [Obsolete("Метод устарел. Используется только в desktop версии.")]
        //проверяется используется ли шаблон для заполнения отчетов
        public bool GetReportRegister(long reportTemplateId)
        {
            try
            {
                // Loads the first register of the template only to test whether one exists.
                var res = _unitOfWork.DbSet<ReportRegister>().Where(x => x.ReportTemplate_Id == reportTemplateId).FirstOrDefault();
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
        public bool GetReportRegisterState(long reportTemplateId)
        {
            try
            {
                // True only when a register of the template has been delivered.
                var res = _unitOfWork.DbSet<ReportRegister>().Where(x => x.ReportTemplate_Id == reportTemplateId && x.ReportDelivered == true).FirstOrDefault();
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
        /// <summary>
        /// Отправление файла шаблона в смэв
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool SendFile(ref string filePath, out string error)
        {
            try
            {
                // res starts as the local path and is replaced by the value the helper returns
                // after sending.
                string res = filePath;
                SMEVFileTransferHelper smev = new SMEVFileTransferHelper();
                if (smev.IsServiceConfigurated())
                {
                    // Reads the whole local file into memory and sends it with its extension. A
                    // missing file makes the FileStream constructor throw, which the catch wraps.
                    using (FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        byte[] bytes = new byte[0];
                        bytes = new byte[file.Length];
                        file.Read(bytes, 0, bytes.Length);
                        res = smev.SendFile(bytes, "file", Path.GetExtension(filePath), null, EnumFileModelType.file, out error);
                        // An empty result means the send failed. The helper has already filled
                        // error, and filePath keeps the local path.
                        if (String.IsNullOrWhiteSpace(res))
                        {
                            return false;
                        }
                        filePath = res;
                        return true;
                    }
                }
                error = "СМЭВ сервис не настроен";
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }

        public bool SendFile(byte[] byteArray, ref string filePath, out string error)
        {
            // error starts empty so it holds a value even when the helper is never called.
            error = string.Empty;
            try
            {
                SMEVFileTransferHelper smev = new SMEVFileTransferHelper();
                if (smev.IsServiceConfigurated())
                {
                    // Sends the bytes already in memory. The extension is taken from filePath, so
                    // filePath must carry the original file name when the call is made.
                    string res = smev.SendFile(byteArray, "file", Path.GetExtension(filePath), null, EnumFileModelType.file, out error);
                    if (String.IsNullOrWhiteSpace(res))
                    {
                        // The helper's own error text is replaced by a fixed message when no path
                        // comes back.
                        error = "Ошибка сохранения шаблона.";
                        return false;
                    }
                    filePath = res;
                    return true;
                }
                error = "СМЭВ сервис не настроен";
                return false;
            }
            catch (Exception ex)
            {
                // Unlike the first overload, exceptions are not rethrown: their message goes to
                // error and false is returned.
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Поиск отчетов доступных для пользователей
        /// </summary>
        /// <returns></returns>
        public List<ReportTemplate> GetAccessibleReportTemplates()
        {
            try
            {
                // Reads from DbSet rather than DbSetView, so cells and files of the returned
                // templates are not eagerly loaded.
                return DbSet.Where(x => x.AccessForUsers == true).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception(errorMessage, ex);
            }
        }
    }
}
