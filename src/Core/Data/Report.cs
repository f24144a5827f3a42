using System;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A report file produced for a user (by the user's id) or by an inspector.
    /// </summary>
    public class Report
    {
        public long Id { get; set; }

        public string IdReportForUser { get; set; }

        public string NameFile { get; set; }

        public DateTime DateReport { get; set; }

        public long? Inspector_Id { get; set; }

        public virtual Inspector Inspector { get; set; }
    }
}
