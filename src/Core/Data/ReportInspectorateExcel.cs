namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A filled cell of an inspectorate's report and its value, linked to the template cell.
    /// </summary>
    public class ReportInspectorateExcel
    {
        public long Id { get; set; }

        public decimal? Value { get; set; }

        public long? ReportInspectorate_Id { get; set; }

        public virtual ReportInspectorate ReportInspectorate { get; set; }

        public long? ReportTemplateExcel_Id { get; set; }

        public virtual ReportTemplateExcel ReportTemplateExcel { get; set; }
    }
}
