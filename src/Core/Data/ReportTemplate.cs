using System.Collections.Generic;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A report template: whether users may fill it, its cells and its files.
    /// </summary>
    public class ReportTemplate
    {
        public long Id { get; set; }

        public bool? AccessForUsers { get; set; }

        public virtual ICollection<ReportTemplateExcel> ReportTemplateExcel { get; set; }

        public virtual ICollection<ReportTemplateFile> ReportTemplateFile { get; set; }
    }
}
