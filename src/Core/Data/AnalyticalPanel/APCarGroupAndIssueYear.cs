namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Registered cars of an inspectorate by machine group and issue year.
    /// </summary>
    public class APCarGroupAndIssueYear
    {
        public long? Inspectorate_Id { get; set; }

        public long? MarkGroup_Id { get; set; }

        public int? IssueYear { get; set; }

        public int CarCount { get; set; }
    }
}
