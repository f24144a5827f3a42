namespace IS.DaldeNia.Core.Data.Domain.Reports
{
    /// <summary>
    /// The number of registered cars of a model name (fnCarnameReport).
    /// </summary>
    public class CarNameReportView
    {
        public string CarName { get; set; }
        public int Count { get; set; }
    }
}
