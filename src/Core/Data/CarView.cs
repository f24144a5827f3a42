/*
 * A flat row class with no behaviour; [NotMapped] keeps Entity Framework from mapping it to a
 * table, so it only gives shape to query results and cannot be saved as an entity. It gathers, on
 * one row, a car with its owner number, mark and model, its documents, check-up, constraint and
 * stealing state, certificate and technical data.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A row of vwCar: a car with its owner, mark, model and documents.
    /// </summary>
    [NotMapped]
    public class CarView
    {
        public long Id { get; set; }

        /// <summary>
        /// Car_Id is the car's id, separate from the row's own Id.
        /// </summary>
        public long Car_Id { get; set; }

        public long? PersonNumber { get; set; }

        public string Mark { get; set; }

        public string CarName { get; set; }

        public long? MarkGroup_Id { get; set; }

        public string Category { get; set; }

        public int? IssueYear { get; set; }

        public string VIN { get; set; }

        public string WorkNumberText { get; set; }

        public string EngineNumberText { get; set; }

        public string EngineModel { get; set; }

        public string TransmissionNumberText { get; set; }

        public string AllAxleNumbersText { get; set; }

        public string OtherAxleNumbersText { get; set; }

        public string Color { get; set; }

        public string IssuedGrz { get; set; }

        public string IssuedSvr { get; set; }

        public string DiscardSvr { get; set; }

        /// <summary>
        /// SvrSerie and SvrNumber have the same shapes as in Car: a string series and a nullable
        /// int number.
        /// </summary>
        public string SvrSerie { get; set; }

        public int? SvrNumber { get; set; }

        public string IssuedPsm { get; set; }

        public string DiscardPsm { get; set; }

        public string PSMSerieNumber { get; set; }

        public string CheckupSerieNumber { get; set; }

        public DateTime? CheckupDate { get; set; }

        public DateTime? RegistrationDate { get; set; }

        public bool IsArchive { get; set; }

        /// <summary>
        /// IsInConstraint and IsInStealing are nullable, so null is a third state beside true and
        /// false that readers must handle.
        /// </summary>
        public bool? IsInConstraint { get; set; }

        public string ConstraintReason { get; set; }

        public DateTime? ConstraintDate { get; set; }

        public bool? IsInStealing { get; set; }

        public DateTime? DateStealing { get; set; }

        public string LeasingIsMortgageeText { get; set; }

        public string SpecialNotes { get; set; }

        public string Certificate { get; set; }

        public string CertificateNumber { get; set; }

        public string CertificateIssued { get; set; }

        public string OriginFactoryName { get; set; }

        public int? MaxSpeed { get; set; }

        public int? Mass { get; set; }

        public decimal? EngineVolume { get; set; }

        /// <summary>
        /// Only rounded power values are carried here; CarImnsView carries the unrounded ones.
        /// </summary>
        public decimal? EnginePowerLSRounded { get; set; }

        public decimal? EnginePowerKWRounded { get; set; }
    }
}
