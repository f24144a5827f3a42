/*
 * Entity recording one row sent to the tax service. It holds the key ids, the send and answer
 * status, and a flat copy of the car, owner, document and address values. The _New properties
 * mirror the fields from BirthDate to Building in the same order and mostly the same types, while
 * the bookkeeping fields before BirthDate have no twins.
 */
using System;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// What was sent to the tax service for one operation (and wanted record): the values of the
    /// row as sent, and, once the row is sent again as an edit, its new values in the _New twins.
    /// ConfirmStatus is the tax service's answer (0 until it answers).
    /// </summary>
    public class SendItemImns
    {
        public long Id { get; set; }
        /// <summary>
        /// Car_Id, Operation_Id and OperationType_Id are non-nullable while Stealing_Id is
        /// nullable, so every row names a car and an operation but may have no wanted record.
        /// </summary>
        public long Car_Id { get; set; }
        public long Operation_Id { get; set; }
        public long? Stealing_Id { get; set; }
        public long OperationType_Id { get; set; }
        public long? PersonNumber { get; set; }
        public DateTime? UpdateTimestamp { get; set; }
        public DateTime? ImnsExportDate { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// ConfirmStatus is int?, so besides 0 it can hold null, and a check for a missing answer
        /// must decide how null counts.
        /// </summary>
        public int? ConfirmStatus { get; set; }
        public bool? RecordEditType { get; set; }
        public DateTime? BirthDate { get; set; }
        public string CarType2018 { get; set; }
        public int? CitizenshipCode { get; set; }
        public string CurrentPsm { get; set; }
        public DateTime? CurrentPsmDate { get; set; }
        /// <summary>
        /// Document_Id is a Guid? rather than a long id like the other keys.
        /// </summary>
        public Guid? Document_Id { get; set; }
        public DateTime? EnginePowerChangeDate { get; set; }
        /// <summary>
        /// Engine power is held twice, in KW and in LS, each with its own twin; nothing here
        /// derives one value from the other.
        /// </summary>
        public decimal? EnginePowerKW { get; set; }
        public decimal? EnginePowerLS { get; set; }
        public string Firstname { get; set; }
        /// <summary>
        /// GrzBefore, PsmBefore and IssuedSvrBefore hold earlier values beside IssuedGrz,
        /// CurrentPsm and IssuedSvr, and each has its own date field.
        /// </summary>
        public string GrzBefore { get; set; }
        public DateTime? GrzBeforeDate { get; set; }
        public DateTime? GrzIssueDate { get; set; }
        public string IdentityDocumentNumber { get; set; }
        public string Inn { get; set; }
        public bool? IsErrorCorrected { get; set; }
        public bool? IsForeign { get; set; }
        /// <summary>
        /// IsPhysical is a plain bool and always has a value, but its twin IsPhysical_New is bool?,
        /// the only twin whose type differs, so comparing the pair has to handle a null twin.
        /// </summary>
        public bool IsPhysical { get; set; }
        public string IssuedGrz { get; set; }
        public string IssuedSvr { get; set; }
        public string IssuedSvrBefore { get; set; }
        public int? IssueYear { get; set; }
        public string Kpp { get; set; }
        /// <summary>
        /// Mark is the mark as text, not a key to the Mark entity.
        /// </summary>
        public string Mark { get; set; }
        public string Middlename { get; set; }
        public string Ogrn { get; set; }
        public DateTime? OperationDate { get; set; }
        public bool? OperationIsStealing { get; set; }
        /// <summary>
        /// PersonAddress is one string beside the split address fields at the end of the list, from
        /// RegionDistrict to Building.
        /// </summary>
        public string PersonAddress { get; set; }
        /// <summary>
        /// PersonName sits beside Surname, Firstname and Middlename, and nothing here says which of
        /// them a row fills.
        /// </summary>
        public string PersonName { get; set; }
        public string PsmBefore { get; set; }
        public DateTime? PsmBeforeDate { get; set; }
        public DateTime? RegistrationDate { get; set; }
        public DateTime? ReturnDate { get; set; }
        public DateTime? StealingDate { get; set; }
        public string Surname { get; set; }
        public DateTime? SvrIssueDate { get; set; }
        public DateTime? SvrIssueDateBefore { get; set; }
        public string WorkNumber { get; set; }
        public string VIN { get; set; }
        public int? IdentityDocumentTypeCode { get; set; }
        public DateTime? IdentityDocumentIssueDate { get; set; }
        public string IdentityDocumentIssued { get; set; }
        public string RegionDistrict { get; set; }
        public string Village { get; set; }
        public string Street { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string HouseNumber { get; set; }
        public string ApartmentNumber { get; set; }
        public string Building { get; set; }
        /// <summary>
        /// Each _New field takes the value of its twin above when the row is re-sent as an edit. A
        /// null _New value cannot be told apart from a value that was cleared to null.
        /// </summary>
        public DateTime? BirthDate_New { get; set; }
        public string CarType2018_New { get; set; }
        public int? CitizenshipCode_New { get; set; }
        public string CurrentPsm_New { get; set; }
        public DateTime? CurrentPsmDate_New { get; set; }
        public Guid? Document_Id_New { get; set; }
        public DateTime? EnginePowerChangeDate_New { get; set; }
        public decimal? EnginePowerKW_New { get; set; }
        public decimal? EnginePowerLS_New { get; set; }
        public string Firstname_New { get; set; }
        public string GrzBefore_New { get; set; }
        public DateTime? GrzBeforeDate_New { get; set; }
        public DateTime? GrzIssueDate_New { get; set; }
        public string IdentityDocumentNumber_New { get; set; }
        public string Inn_New { get; set; }
        public bool? IsErrorCorrected_New { get; set; }
        public bool? IsForeign_New { get; set; }
        public bool? IsPhysical_New { get; set; }
        public string IssuedGrz_New { get; set; }
        public string IssuedSvr_New { get; set; }
        public string IssuedSvrBefore_New { get; set; }
        public int? IssueYear_New { get; set; }
        public string Kpp_New { get; set; }
        public string Mark_New { get; set; }
        public string Middlename_New { get; set; }
        public string Ogrn_New { get; set; }
        public DateTime? OperationDate_New { get; set; }
        public bool? OperationIsStealing_New { get; set; }
        public string PersonAddress_New { get; set; }
        public string PersonName_New { get; set; }
        public string PsmBefore_New { get; set; }
        public DateTime? PsmBeforeDate_New { get; set; }
        public DateTime? RegistrationDate_New { get; set; }
        public DateTime? ReturnDate_New { get; set; }
        public DateTime? StealingDate_New { get; set; }
        public string Surname_New { get; set; }
        public DateTime? SvrIssueDate_New { get; set; }
        public DateTime? SvrIssueDateBefore_New { get; set; }
        public string WorkNumber_New { get; set; }
        public string VIN_New { get; set; }
        public int? IdentityDocumentTypeCode_New { get; set; }
        public DateTime? IdentityDocumentIssueDate_New { get; set; }
        public string IdentityDocumentIssued_New { get; set; }
        public string RegionDistrict_New { get; set; }
        public string Village_New { get; set; }
        public string Street_New { get; set; }
        public string ZipCode_New { get; set; }
        public string City_New { get; set; }
        public string HouseNumber_New { get; set; }
        public string ApartmentNumber_New { get; set; }
        public string Building_New { get; set; }
    }
}
