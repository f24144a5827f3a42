using System;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    public class PhysicalPerson : Person
    {
        public string Surname { get; set; }

        public string Firstname { get; set; }

        public string Middlename { get; set; }

        public DateTime? BirthDate { get; set; }

        /// <summary>
        /// The name as the bailiff service's requests are matched on: upper case, without spaces,
        /// quotes, brackets, dashes and the like, Ё as Е.
        /// </summary>
        public string NameForFssp { get; set; }

        public string IdentityDocumentNumber { get; set; }

        public DateTime? IdentityDocumentIssueDate { get; set; }

        public string IdentityDocumentIssued { get; set; }

        public long? IdentityDocumentType_Id { get; set; }

        public virtual IdentityDocumentType IdentityDocumentType { get; set; }

        public long? PhysicalPersonType_Id { get; set; }

        public virtual PhysicalPersonType PhysicalPersonType { get; set; }

        public long? Citizenship_Id { get; set; }

        public virtual Country Citizenship { get; set; }
    }
}
