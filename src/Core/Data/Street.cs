using System.ComponentModel.DataAnnotations;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A KLADR street; the 17-character Code is the locality code with the street part inserted.
    /// </summary>
    public class Street : IAddressObject
    {
        public long Id { get; set; }

        public string AOGUID { get; set; }

        [Required]
        public string Code { get; set; }

        public string Name { get; set; }

        public string Abbreviation { get; set; }

        public string Index { get; set; }
    }
}
