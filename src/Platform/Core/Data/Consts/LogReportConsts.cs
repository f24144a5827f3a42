namespace IS.DaldeNia.Platform.Core.Data.Consts
{
    /// <summary>
    /// The registers whose selections are logged (LogSelectDAO).
    /// </summary>
    public static class LogReportConsts
    {
        public const string Person = "Владельцы";
    }
}
