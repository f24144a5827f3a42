using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A row of vwFSSPRequest; IsChecked marks the rows a user selected.
    /// </summary>
    [NotMapped]
    public class FSSPRequestView
    {
        public long Id { get; set; }

        public int? Identity { get; set; }

        public DateTime? DateOfRequest { get; set; }

        public string FileName { get; set; }

        public long? Inspectorate_Id { get; set; }

        public bool IsRequestByUtm { get; set; }

        public int ItemCount { get; set; }

        public int ReplyItemCount { get; set; }

        public bool IsChecked { get; set; }
    }
}
