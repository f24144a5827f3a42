namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Cars of an inspectorate counted by machine group (the top group of their model,
    /// MarkGroupConsts).
    /// </summary>
    public class CarReportView
    {
        public long? Inspectorate_Id { get; set; }

        public int TrailerCount { get; set; }

        public int TractorCount { get; set; }

        public int RoadBuildingCount { get; set; }

        public int AgriculturalCount { get; set; }

        public int OtherCount { get; set; }
    }
}
