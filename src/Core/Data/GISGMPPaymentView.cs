using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A GIS GMP payment as the client shows it.
    /// </summary>
    [NotMapped]
    public class GISGMPPaymentView
    {
        public long Id { get; set; }
    }
}
