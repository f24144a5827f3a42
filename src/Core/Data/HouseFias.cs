namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A FIAS house (row of HouseFiasSet) under the address object AOGUID; Estate and Structure are
    /// the names of its estate and structure statuses, Code the parent object's code with Counter.
    /// </summary>
    public class HouseFias : IAddressObject
    {
        public string AOGUID { get; set; }

        public string PostalCode { get; set; }

        public string HouseNum { get; set; }

        public int? EstStatus { get; set; }

        public int? StrStatus { get; set; }

        public string Estate { get; set; }

        public string HouseGUID { get; set; }

        public string BuildNum { get; set; }

        public string StrucNum { get; set; }

        public string Structure { get; set; }

        public int? Counter { get; set; }

        public string Code { get; set; }

        public FiasAddressObject ParentFiasAddressObject { get; set; }
    }
}
