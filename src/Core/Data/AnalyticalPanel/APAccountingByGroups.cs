namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Registered cars of an inspectorate by the person group and activity type of their owners
    /// (fnPanelAccountingCarsAndOwnersByGroups).
    /// </summary>
    public class APAccountingByGroups
    {
        public long? Inspectorate_Id { get; set; }

        public long PersonGroup_Id { get; set; }

        public long? ActivityType_Id { get; set; }

        public int TotalCount { get; set; }
    }
}
