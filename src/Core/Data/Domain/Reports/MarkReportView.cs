namespace IS.DaldeNia.Core.Data.Domain.Reports
{
    /// <summary>
    /// The number of registered cars of a mark (fnMarkReport).
    /// </summary>
    public class MarkReportView
    {
        public string CarName { get; set; }
        public string Mark { get; set; }
        public int Count { get; set; }
    }
}
