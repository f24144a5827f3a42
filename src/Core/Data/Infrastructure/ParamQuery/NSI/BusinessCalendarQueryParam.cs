using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI
{
    /// <summary>
    /// Business calendar filter: the days of one month of one year.
    /// </summary>
    public class BusinessCalendarQueryParam : BaseQueryParam
    {
        public int? Month { get; set; }

        public int? Year { get; set; }
    }
}
