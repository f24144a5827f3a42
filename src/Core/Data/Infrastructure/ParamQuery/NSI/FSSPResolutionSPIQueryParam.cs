using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI.FSSPService
{
    /// <summary>
    /// Selects the SPI resolutions of one request.
    /// </summary>
    public class FSSPResolutionSPIQueryParam : BaseQueryParam
    {
        public long RequestServiceId { get; set; }
    }
}
