namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// The check-up plan of an inspectorate (registered cars that need a check-up) and how many of them
    /// passed one in a period.
    /// </summary>
    public class CheckupExecutionPlanData
    {
        public long? Inspectorate_Id { get; set; }

        public int PlanCount { get; set; }

        public int CheckupCount { get; set; }
    }
}
