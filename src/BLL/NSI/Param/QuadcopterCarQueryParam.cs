using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.BLL.NSI.Param.SRService
{
    /// <summary>
    /// Selects the drone-inspection cars of one list.
    /// </summary>
    public class QuadcopterCarQueryParam : BaseQueryParam
    {
        public QuadcopterCarSelectType SelectType { get; set; }
    }

    public enum QuadcopterCarSelectType
    {
        ScheduledInspection,
        NonScheduledInspection,
        Archived
    }
}
