namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Cars and enterprises of an inspectorate, in all and in agriculture (activity type 6).
    /// </summary>
    public class APCarsAndEnterprisesAPK
    {
        public long? Inspectorate_Id { get; set; }

        public int CarsApkCount { get; set; }

        public int TotalCarsCount { get; set; }

        public int EnterprisesApkCount { get; set; }

        public int EnterprisesTotalCount { get; set; }
    }
}
