using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// An inspectorate's access to a report register entry.
    /// </summary>
    public class ReportRegisterAccess
    {
        public long Id { get; set; }

        public long? ReportRegister_Id { get; set; }

        public virtual ReportRegister ReportRegister { get; set; }

        public long? Inspectorate_Id { get; set; }

        public virtual Inspectorate Inspectorate { get; set; }
    }
}
