using System;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Core.Data.Infrastructure.ParamQuery
{
    /// <summary>
    /// Accident register filter; a null member does not filter.
    /// </summary>
    public class AccidentQueryParam : BaseQueryParam
    {
        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public long? accidentType_Id { get; set; }
    }
}
