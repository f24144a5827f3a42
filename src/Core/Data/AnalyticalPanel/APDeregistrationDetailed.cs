namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Cars deregistered in a period by an inspectorate, by reason and issue year.
    /// </summary>
    public class APDeregistrationDetailed
    {
        public long? Inspectorate_Id { get; set; }

        public long? DeregistrationReason_Id { get; set; }

        public int? IssueYear { get; set; }

        public int CarCount { get; set; }
    }
}
