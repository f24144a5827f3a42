namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// One bar of an accident chart: what the accidents are grouped by, and how many there are.
    /// </summary>
    public class AccidentDiagrammView
    {
        public string Name { get; set; }

        public int Count { get; set; }
    }
}
