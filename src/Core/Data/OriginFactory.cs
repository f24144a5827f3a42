using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A factory that makes vehicles, with its certificates, kept by an inspectorate.
    /// </summary>
    public class OriginFactory
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }

        public long? Inspectorate_Id { get; set; }

        public virtual Inspectorate Inspectorate { get; set; }

        public virtual ICollection<Certificate> Certificate { get; set; }
    }
}
