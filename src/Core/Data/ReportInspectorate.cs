using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// An inspectorate's filled report for a register entry, with its cells.
    /// </summary>
    public class ReportInspectorate
    {
        public long Id { get; set; }

        public long? ReportRegister_Id { get; set; }

        public virtual ReportRegister ReportRegister { get; set; }

        public long? Inspectorate_Id { get; set; }

        public virtual Inspectorate Inspectorate { get; set; }

        public virtual ICollection<ReportInspectorateExcel> ReportInspectorateExcel { get; set; }
    }
}
