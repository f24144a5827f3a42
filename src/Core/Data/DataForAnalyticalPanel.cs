namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A cached value of the analytics panel: its section (page), the type of the value and the
    /// value itself.
    /// </summary>
    public class DataForAnalyticalPanel
    {
        public long Id { get; set; }

        public string Section { get; set; }

        public string TypeOfValue { get; set; }

        public string Value { get; set; }
    }
}
