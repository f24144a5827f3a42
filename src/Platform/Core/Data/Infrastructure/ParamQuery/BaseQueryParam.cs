namespace IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery
{
    /// <summary>
    /// Base of the filters that the DAOs' Get, Fetch and Count take.
    /// </summary>
    public class BaseQueryParam
    {
        public long? inspectorate_Id { get; set; }
    }
}
