namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// The period of a report register entry; the same values as ReportRegisterPeriodType.
    /// </summary>
    public enum ReportPeriod
    {
        Month = ReportRegisterPeriodType.Month,
        Quarter = ReportRegisterPeriodType.Quarter,
        Year = ReportRegisterPeriodType.Year
    }
}
