using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A GIS GMP charge as the client shows it.
    /// </summary>
    [NotMapped]
    public class GISGMPChargeView
    {
        public long Id { get; set; }
    }
}
