using System;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A registered vehicle.
    /// </summary>
    public class Car
    {
        public long Id { get; set; }

        public long Mark_Id { get; set; }

        public long? Inspectorate_Id { get; set; }

        /// <summary>
        /// The owner.
        /// </summary>
        public long? Person_Id { get; set; }

        public DateTime? RegistrationDate { get; set; }

        public int? IssueYear { get; set; }

        public string WorkNumber { get; set; }

        public string EngineNumber { get; set; }

        public string SvrSerie { get; set; }

        public int? SvrNumber { get; set; }

        public string GrzSerie { get; set; }

        public int? GrzNumber { get; set; }

        public string CurrentPsm { get; set; }

        public bool IsArchive { get; set; }

        public bool HasNoCheckup { get; set; }

        /// <summary>
        /// The certificate of the mark's factory the car was registered under.
        /// </summary>
        public long? MarkOriginFactoryCertificate_Id { get; set; }
    }
}
