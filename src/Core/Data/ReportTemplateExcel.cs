namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A cell of a report template.
    /// </summary>
    public class ReportTemplateExcel
    {
        public long Id { get; set; }

        public long? ReportTemplate_Id { get; set; }

        public virtual ReportTemplate ReportTemplate { get; set; }
    }
}
