using System;

namespace IS.DaldeNia.Core.Data.UTM
{
    /// <summary>
    /// A tractor-driver licence (UTM) issued to a person by an inspectorate, valid until EndDate
    /// (no end: without limit).
    /// </summary>
    public class Utm
    {
        public long Id { get; set; }

        public long Person_Id { get; set; }

        public long? Inspectorate_Id { get; set; }

        public DateTime IssueDate { get; set; }

        public DateTime? EndDate { get; set; }

        public string Serie { get; set; }

        public int? Number { get; set; }

        /// <summary>
        /// The categories the licence opens.
        /// </summary>
        public string Category { get; set; }

        public string SpecialMarks { get; set; }
    }
}
