namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A file of a report template: its type and its reference in the SMEV file exchange.
    /// </summary>
    public class ReportTemplateFile
    {
        public long Id { get; set; }

        public int TemplateType { get; set; }

        public string FilePath { get; set; }

        public long? ReportTemplate_Id { get; set; }

        public virtual ReportTemplate ReportTemplate { get; set; }
    }
}
