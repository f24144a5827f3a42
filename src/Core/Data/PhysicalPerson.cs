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
