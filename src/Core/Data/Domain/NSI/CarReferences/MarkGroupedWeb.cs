namespace IS.DaldeNia.Core.Data.Domain.NSI.CarReferences
{
    /// <summary>
    /// A mark name under a group and model name, as the universal search lists it.
    /// </summary>
    public class MarkGroupedWeb
    {
        public long MarkGroupId { get; set; }

        public string Name { get; set; }

        public string CarName { get; set; }

        public bool IsSelectedForSearch { get; set; }
    }
}
