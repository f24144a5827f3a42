using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI
{
    /// <summary>
    /// Inspectorate reports filter: the reports of one register entry.
    /// </summary>
    public class ReportInspectorateQueryParam : BaseQueryParam
    {
        public long ReportRegister_Id { get; set; }
    }
}
