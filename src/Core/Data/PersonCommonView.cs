/*
 * Row shape for the common person view. It is marked NotMapped, so Entity Framework keeps it out
 * of the model and creates no table, and it carries a smaller column set than PersonView.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A row of vwPersonCommon: a person with its group, inspectorate, name parts and documents.
    /// </summary>
    [NotMapped]
    public class PersonCommonView
    {
        public long Id { get; set; }
        /// <summary>
        /// Number and Version are non-nullable here, unlike in PersonView, so each row read into
        /// this type needs them.
        /// </summary>
        public long Number { get; set; }
        public int Version { get; set; }
        public bool IsActive { get; set; }
        public long? Inspectorate_Id { get; set; }
        public long? PersonGroup_Id { get; set; }
        public string PersonGroupName { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Firstname { get; set; }
        public string Middlename { get; set; }
        public DateTime? BirthDate { get; set; }
        public string Inn { get; set; }
        public string Ogrn { get; set; }
        public string Address { get; set; }
    }
}
