using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A KLADR house record: HouseNumber lists the houses of one street part (numbers, ranges,
    /// housings) separated by commas.
    /// </summary>
    public class House : IAddressObject
    {
        public House()
        {
        }

        /// <summary>
        /// One house expanded from a record, with the parent object's GUID and its own.
        /// </summary>
        public House(string houseNumber, string housing, string abbreviation, string code, string index,
            string codeIFNS, string codeTerritorialAreaIFNS, string codeOkato, string aoGuid, string houseGuid)
        {
            HouseNumber = houseNumber;
            Housing = housing;
            Abbreviation = abbreviation;
            Code = code;
            Index = index;
            CodeIFNS = codeIFNS;
            CodeTerritorialAreaIFNS = codeTerritorialAreaIFNS;
            CodeOkato = codeOkato;
            AOGUID = aoGuid;
            HouseGUID = houseGuid;
        }

        public long Id { get; set; }

        [Required]
        public string Code { get; set; }

        public string HouseNumber { get; set; }

        public string Housing { get; set; }

        public string Abbreviation { get; set; }

        public string Index { get; set; }

        public string CodeIFNS { get; set; }

        public string CodeTerritorialAreaIFNS { get; set; }

        public string CodeOkato { get; set; }

        [NotMapped]
        public string AOGUID { get; set; }

        [NotMapped]
        public string HouseGUID { get; set; }
    }
}
