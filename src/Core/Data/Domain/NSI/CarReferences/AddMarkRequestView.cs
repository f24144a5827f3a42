using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data.Domain.NSI.CarReferences
{
    /// <summary>
    /// An add-mark request with its mark, the requesting inspectorate and its latest status
    /// (vwAddMarkRequestActual).
    /// </summary>
    [NotMapped]
    public class AddMarkRequestView
    {
        public long Id { get; set; }

        public string Mark { get; set; }

        public long? RequestInspectorate { get; set; }

        public string Status { get; set; }

        public DateTime? StatusLastDate { get; set; }
    }
}
