using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI
{
    /// <summary>
    /// Origin factory grid filter (with the base's inspectorate): whether the session's inspectorate
    /// is the main one and whether the mark reference is centralized.
    /// </summary>
    public class OriginFactoryQueryParam : BaseQueryParam
    {
        public bool IsMain { get; set; }

        public bool IsCentralizedMarkReference { get; set; }
    }
}
