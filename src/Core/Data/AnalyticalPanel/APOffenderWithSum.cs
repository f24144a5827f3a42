namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Offenders and the sum of their violations of one person type, article and protocol solution in
    /// an inspectorate.
    /// </summary>
    public class APOffenderWithSum
    {
        public long? Inspectorate_Id { get; set; }

        public long TypePerson_Id { get; set; }

        public string ArticleViolations { get; set; }

        public long ProtocolSolution_Id { get; set; }

        public int OffenderCount { get; set; }

        public decimal Sum { get; set; }
    }
}
