using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A setting of the region, under a fixed id (12: the mark reference is centralized when "1").
    /// </summary>
    public class RegionOption
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }

        public string ValueData { get; set; }
    }
}
