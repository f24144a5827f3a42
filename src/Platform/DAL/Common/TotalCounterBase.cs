namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// The totals of a paged grid: the number of rows, and what the derived counter adds.
    /// </summary>
    public interface ITotalCounter
    {
        int Count { get; }
    }

    public class TotalCounterBase : ITotalCounter
    {
        public int Count { get; set; }
    }
}
