using System.Collections.Generic;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// An administrative violation of a person.
    /// </summary>
    public class AdministrativeViolation
    {
        public long Id { get; set; }

        public long? Person_Id { get; set; }

        public virtual ICollection<PaidAction> PaidAction { get; set; }
    }
}
