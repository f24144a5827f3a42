namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// The period of a report register entry, as stored in ReportRegister.PeriodType.
    /// </summary>
    public enum ReportRegisterPeriodType
    {
        Month = 1,
        Quarter = 2,
        Year = 3
    }
}
