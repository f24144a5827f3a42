using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI.FSSP
{
    /// <summary>
    /// Selects an inspectorate's requests of the bailiff service: by UTM or the others.
    /// </summary>
    public class FSSPRequestQueryParam : BaseQueryParam
    {
        public bool IsRequestsByUtm { get; set; }
    }
}
