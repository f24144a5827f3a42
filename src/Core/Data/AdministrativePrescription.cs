using System;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A prescription made to a person or to an official.
    /// </summary>
    public class AdministrativePrescription
    {
        public long Id { get; set; }

        public long? Person_Id { get; set; }

        public long? OfficialPerson_Id { get; set; }

        public DateTime PrescriptionDate { get; set; }
    }
}
