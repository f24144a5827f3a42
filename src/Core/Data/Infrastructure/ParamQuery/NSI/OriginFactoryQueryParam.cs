using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI
{
    /// <summary>
    /// Origin factory grid filter: the session's inspectorate, whether it is the main one and
    /// whether the mark reference is centralized.
    /// </summary>
    public class OriginFactoryQueryParam : BaseQueryParam
    {
        public long? inspectorate_Id { get; set; }

        public bool IsMain { get; set; }

        public bool IsCentralizedMarkReference { get; set; }
    }
}
