using System.ComponentModel.DataAnnotations;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A KLADR address object (region, district, city, locality); the 13-character Code holds
    /// the parts of each level.
    /// </summary>
    public class Kladr : IAddressObject
    {
        public long Id { get; set; }

        [Required]
        public string Code { get; set; }

        public string Name { get; set; }

        public string Abbreviation { get; set; }

        public string Index { get; set; }
    }
}
