namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Registered cars of an inspectorate per owner, with his person group and activity type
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
