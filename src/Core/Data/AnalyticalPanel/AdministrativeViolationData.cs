namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Administrative violations of one month.
    /// </summary>
    public class AdministrativeViolationData
    {
        public int Year { get; set; }

        public int Month { get; set; }

        public int ViolationCount { get; set; }
    }
}
