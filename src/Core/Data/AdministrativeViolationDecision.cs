namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// The decision on an administrative violation.
    /// </summary>
    public class AdministrativeViolationDecision
    {
        public long Id { get; set; }

        public long? AdministrativeViolation_Id { get; set; }

        public virtual AdministrativeViolation AdministrativeViolation { get; set; }
    }
}
