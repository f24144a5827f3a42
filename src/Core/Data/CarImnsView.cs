/*
 * A flat row class with no behaviour that carries one operation of a machine together with the
 * machine, owner and address data as plain fields. [NotMapped] keeps Entity Framework from mapping
 * it to a table, so it is only a shape for query results and cannot be saved as an entity. Most
 * fields are nullable; the non-nullable ones (the ids, Number, IsTrailer, IsPhysical) fall back to
 * their defaults when not filled.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A row of the tax-service export (ImnsLoader): one operation on a machine, with the machine,
    /// its owner, the owner's identity document and address, and the wanted record if any.
    /// </summary>
    [NotMapped]
    public class CarImnsView
    {
        /// <summary>
        /// Id identifies the row itself; Car_Id and Operation_Id link it to the machine and the
        /// operation it reports, so one machine can appear in several rows.
        /// </summary>
        public long Id { get; set; }
        public long Car_Id { get; set; }
        public long Number { get; set; }
        public long Operation_Id { get; set; }
        public long OperationType_Id { get; set; }
        public DateTime? OperationDate { get; set; }
        public int? OperationInspectorateCode { get; set; }
        public long? DeregistrationReason_Id { get; set; }
        public bool? IsErrorCorrected { get; set; }
        public bool? IsPersonVersionChanged { get; set; }
        public Guid? Document_Id { get; set; }
        public DateTime? UpdateTimestamp { get; set; }

        /// <summary>
        /// The machine fields below describe the machine as of this row, beside the operation
        /// fields above.
        /// </summary>
        public string CarName { get; set; }
        public string Mark { get; set; }
        public long? MarkGroup_Id { get; set; }
        public string CarType2018 { get; set; }
        public bool IsTrailer { get; set; }
        public string VIN { get; set; }
        public string WorkNumber { get; set; }
        public int? IssueYear { get; set; }
        public decimal? EnginePowerLS { get; set; }
        public decimal? EnginePowerKW { get; set; }
        public DateTime? EnginePowerChangeDate { get; set; }
        /// <summary>
        /// CurrentPsm/PsmBefore, IssuedGrz/GrzBefore and IssuedSvr/IssuedSvrBefore each pair a
        /// current value with an earlier one, and each value has its own nullable date.
        /// </summary>
        public string CurrentPsm { get; set; }
        public DateTime? CurrentPsmDate { get; set; }
        public string PsmBefore { get; set; }
        public DateTime? PsmBeforeDate { get; set; }
        public string IssuedGrz { get; set; }
        public DateTime? GrzIssueDate { get; set; }
        public string GrzBefore { get; set; }
        public DateTime? GrzBeforeDate { get; set; }
        public string IssuedSvr { get; set; }
        public DateTime? SvrIssueDate { get; set; }
        public string IssuedSvrBefore { get; set; }
        public DateTime? SvrIssueDateBefore { get; set; }
        public DateTime? RegistrationDate { get; set; }
        public int? InspectorateCode { get; set; }

        /// <summary>
        /// The stealing fields are all nullable, so a row with no stealing record can carry nulls
        /// here.
        /// </summary>
        public long? Stealing_Id { get; set; }
        public bool? OperationIsStealing { get; set; }
        public DateTime? StealingDate { get; set; }
        public DateTime? ReturnDate { get; set; }

        /// <summary>
        /// The owner fields follow; name parts, tax numbers and identity document are separate
        /// nullable fields, so any of them may be empty in a row.
        /// </summary>
        public long? PersonNumber { get; set; }
        public bool IsPhysical { get; set; }
        public bool? IsForeign { get; set; }
        public string PersonName { get; set; }
        public string Surname { get; set; }
        public string Firstname { get; set; }
        public string Middlename { get; set; }
        public DateTime? BirthDate { get; set; }
        public int? CitizenshipCode { get; set; }
        public string Inn { get; set; }
        public string Kpp { get; set; }
        public string Ogrn { get; set; }
        public int? IdentityDocumentTypeCode { get; set; }
        public string IdentityDocumentNumber { get; set; }
        public DateTime? IdentityDocumentIssueDate { get; set; }
        public string IdentityDocumentIssued { get; set; }

        /// <summary>
        /// PersonAddress holds the address as one string, beside the split-out parts below from
        /// Region to ApartmentNumber.
        /// </summary>
        public string PersonAddress { get; set; }
        /// <summary>
        /// The name of the owner's region (GetDictCarRegionCodeForImns turns it into its code).
        /// </summary>
        public string Region { get; set; }
        public string ZipCode { get; set; }
        public string RegionDistrict { get; set; }
        public string City { get; set; }
        public string Village { get; set; }
        public string Street { get; set; }
        public string HouseNumber { get; set; }
        public string Building { get; set; }
        public string ApartmentNumber { get; set; }
    }
}
