using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A FIAS address object (region, district, city, locality, planning structure, street) of the
    /// database DaldeNiaFIAS. AOId identifies the record, AOGUID the object; ParentGUID points at the
    /// parent's AOGUID. It has no Id, so it stays out of the main database's model: FiasUnitOfWork
    /// maps it.
    /// </summary>
    public class FiasAddressObject : IAddressObject
    {
        [Key]
        public string AOId { get; set; }

        public string AOGUID { get; set; }

        /// <summary>
        /// The FIAS AOLEVEL (see EnumAddressObjectLevel).
        /// </summary>
        public int? AOLevel { get; set; }

        public string RegionCode { get; set; }

        public string Code { get; set; }

        public string FormalName { get; set; }

        public string ShortName { get; set; }

        public string ParentGUID { get; set; }

        public string PostalCode { get; set; }

        /// <summary>
        /// 1 for the current (active) record of the object.
        /// </summary>
        public int ActStatus { get; set; }

        [NotMapped]
        public FiasAddressObject ParentFiasAddressObject { get; set; }

        [NotMapped]
        public List<FiasAddressObject> ChildFiasAddressObject { get; set; }
    }
}
