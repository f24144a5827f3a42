using System;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// The log of selections from the registers.
    /// </summary>
    public static class LogSelectDAO
    {
        /// <summary>
        /// Writes who (the current inspector) selected what (a LogReportConsts value, with its
        /// parameters) and when, in a unit of work of its own.
        /// </summary>
        public static void WriteLog(string report, string parameters)
        {
            using (var unitOfWork = new UnitOfWork(false))
            {
                unitOfWork.DbSet<LogSelect>().Add(new LogSelect { Date = DateTime.Now, Inspector_Id = Current.Inspector_Id, Report = report, Parameters = parameters });
                unitOfWork.SaveChanges();
            }
        }
    }
}
