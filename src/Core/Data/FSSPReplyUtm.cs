using System;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// The tractor-driver licence (UTM) of a debtor in a reply of the bailiff service.
    /// </summary>
    public class FSSPReplyUtm
    {
        public long Id { get; set; }

        public virtual FSSPReplyItem FSSPReplyItem { get; set; }

        public string UtmSerie { get; set; }

        public int? UtmNumber { get; set; }

        public DateTime? UtmIssueDate { get; set; }

        public DateTime? UtmEndDate { get; set; }

        public string Category { get; set; }

        public string SpecialMarks { get; set; }
    }
}
