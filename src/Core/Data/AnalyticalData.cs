namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Stored analytical data of one type for a period type and an inspectorate.
    /// </summary>
    public class AnalyticalData
    {
        public long Id { get; set; }

        public int Type { get; set; }

        public byte PeriodType { get; set; }

        public long? Inspectorate_Id { get; set; }

        public string Data { get; set; }
    }
}
