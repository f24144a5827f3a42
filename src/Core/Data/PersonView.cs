/*
 * Row shape shared by several person views, marked NotMapped so Entity Framework creates no table
 * for it. Each query fills only the columns it selects, so most properties are nullable: a null
 * may mean the column was not selected rather than an empty value. The non-nullable Id, IsActive
 * and IsChecked fall back to 0 and false instead.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A row of the person register views (vwPersonCommon, vwPersonLight, vwPersonLightFull,
    /// vwPerson); each query fills the columns it selects.
    /// </summary>
    [NotMapped]
    public class PersonView
    {
        /// <summary>
        /// Nothing in this type sets IsChecked, so it reads false unless a query supplies a column
        /// of that name.
        /// </summary>
        public bool IsChecked { get; set; }
        public long Id { get; set; }
        public long? Number { get; set; }
        public int? Version { get; set; }
        public bool IsActive { get; set; }
        public long? Inspectorate_Id { get; set; }
        public int? InspectorateCode { get; set; }
        public string InspectorateName { get; set; }
        /// <summary>
        /// CreatedInspectorate_Id and CreatedInspectorateCode form a second inspectorate pair
        /// beside Inspectorate_Id and InspectorateCode, so the two pairs may name different
        /// inspectorates.
        /// </summary>
        public long? CreatedInspectorate_Id { get; set; }
        public int? CreatedInspectorateCode { get; set; }
        public long? PersonGroup_Id { get; set; }
        public string PersonGroupName { get; set; }
        public long? PhysicalPersonType_Id { get; set; }
        public long? ActivityType_Id { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Firstname { get; set; }
        public string Middlename { get; set; }
        public string Inn { get; set; }
        public string Ogrn { get; set; }
        public string Kpp { get; set; }
        public string KppAdditional { get; set; }
        public string Okopf { get; set; }
        public string OkatoCode { get; set; }
        public string OrganizationType { get; set; }
        public long? JuridicalPersonParentCompany_Id { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Address is one string beside the split parts that follow, from ZipCode to
        /// ApartmentNumber, and nothing here keeps them in step. FactualAdres is a separate address
        /// again.
        /// </summary>
        public string Address { get; set; }
        public string FactualAdres { get; set; }
        public string ZipCode { get; set; }
        public string Region { get; set; }
        public string RegionCode { get; set; }
        public string RegionDistrict { get; set; }
        public string District { get; set; }
        public string City { get; set; }
        public string CityDistrict { get; set; }
        public string Village { get; set; }
        public string RuralSettlement { get; set; }
        public string Street { get; set; }
        public string HouseNumber { get; set; }
        public string Building { get; set; }
        public string ApartmentNumber { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Fax { get; set; }
        /// <summary>
        /// Sex is a bool? whose text comes separately in SexLabel, and its null covers both an
        /// unknown value and an unselected column.
        /// </summary>
        public bool? Sex { get; set; }
        public string SexLabel { get; set; }
        public DateTime? BirthDate { get; set; }
        public string Birthplace { get; set; }
        public string Citizenship { get; set; }
        public string Snils { get; set; }
        public string DriverLicense { get; set; }
        /// <summary>
        /// IdentityDocument is a single string beside the split type id, number, issuer and issue
        /// date, in the same way as Address.
        /// </summary>
        public string IdentityDocument { get; set; }
        public long? IdentityDocumentType_Id { get; set; }
        public string IdentityDocumentNumber { get; set; }
        public string IdentityDocumentIssued { get; set; }
        public DateTime? IdentityDocumentIssueDate { get; set; }
        public string RegistrationPlace { get; set; }
        public DateTime? RegistrationDate { get; set; }
        /// <summary>
        /// The Empowered* columns carry their own name and identity document apart from the
        /// person's own, plus an authority document with a begin and an end date.
        /// </summary>
        public string EmpoweredFullName { get; set; }
        public string EmpoweredIdentityDocument { get; set; }
        public string EmpoweredIdentityDocumentIssued { get; set; }
        public DateTime? EmpoweredIdentityDocumentIssueDate { get; set; }
        public string EmpoweredAuthorityDocumentNumber { get; set; }
        public string EmpoweredAuthorityDocumentType { get; set; }
        public DateTime? EmpoweredAuthorityDocumentBeginDate { get; set; }
        public DateTime? EmpoweredAuthorityDocumentEndDate { get; set; }
        /// <summary>
        /// The counts are int?, so a row that does not fill them holds null, which differs from a
        /// real count of 0.
        /// </summary>
        public int? RegisteredCarCount { get; set; }
        public int? ArchivedCarCount { get; set; }
        public int? RegisteredAttractionCount { get; set; }
        public int? ArchivedAttractionCount { get; set; }
        public int? TempRegistrationCount { get; set; }
        public string CertificateSerieNumber { get; set; }
        public string TempCertificateSerieNumber { get; set; }
        public string TimeResolutionSerieNumber { get; set; }
        /// <summary>
        /// These flags are bool?, so null means not filled and should not be read as false.
        /// </summary>
        public bool? HasNoGostax { get; set; }
        public bool? IsDeprivation { get; set; }
        public bool? IsInvalidDeprivation { get; set; }
        public bool? IsLost { get; set; }
        public bool? IsOverdue { get; set; }
        public bool? IsNotValid { get; set; }
        public bool? IsInConstraint { get; set; }
        public bool? IsInMortgage { get; set; }
        public bool? IsInLeasing { get; set; }
        public bool? IsLiquidated { get; set; }
        public bool? IsReceivership { get; set; }
        public DateTime? ReceivershipRemovingDate { get; set; }
        public string ReceivershipCause { get; set; }
        public bool? UTMLimitationByFSSP { get; set; }
        public bool? GuardControl { get; set; }
    }
}
