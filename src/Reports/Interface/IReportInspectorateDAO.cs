using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using System.Data.OleDb;
using System.IO;

namespace IS.DaldeNia.DAL.NSI.Reports.Interface
{
    public interface IReportInspectorateDAO
    {
        /// <summary>
        /// Подготавливает excel файл для выгрузки через интернет. <param name="filePath"> -  путь к файлу на сервере</param> 
        /// </summary>
        bool ReciveFile(string filePath, out string error, MemoryStream memoryStream);

        bool IsReportExist(long reportRegisterId);

        /// <summary>
        /// Checks a report for one inspectorate, whereas IsReportExist checks it for all.
        /// </summary>
        bool IsReportForInspectorateExist(long reportRegisterId, long inspectorateId);
    }
}
