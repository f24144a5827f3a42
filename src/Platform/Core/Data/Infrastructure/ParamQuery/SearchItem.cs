namespace IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery
{
    /// <summary>
    /// The value a grid column is searched for (jqGrid's filter data).
    /// </summary>
    public class SearchItem
    {
        public string Value { get; set; }
    }
}
