-- The person register, from the narrowest view to the widest; each adds columns to the one
-- before. A column whose data the model does not hold is a typed NULL.

-- Persons with their group (1 physical, 2 juridical), type, inspectorate, address and documents.
CREATE VIEW vwPersonCommon
AS
SELECT p.Id, p.Number, p.Version, p.IsActive, p.Inspectorate_Id, i.Code AS InspectorateCode, i.Name AS InspectorateName,
    CAST(CASE WHEN ph.Id IS NOT NULL THEN 1 WHEN j.Id IS NOT NULL THEN 2 END AS bigint) AS PersonGroup_Id,
    CASE WHEN j.Id IS NOT NULL THEN N'ЮЛ' ELSE ppt.Name END AS PersonGroupName,
    ph.PhysicalPersonType_Id, p.ActivityType_Id, p.Name, ISNULL(ph.NameForFssp, j.NameForFssp) AS NameForFssp, ph.Surname, ph.Firstname, ph.Middlename, ph.BirthDate,
    p.Inn, j.Ogrn, j.Kpp, p.OkatoCode, p.Note, j.JuridicalPersonSubsidiary_Id AS JuridicalPersonParentCompany_Id,
    r.Name AS Region, p.RegionDistrict, p.City, p.District, p.Village,
    r.Name + ISNULL(N', ' + p.RegionDistrict, N'') + ISNULL(N', ' + p.City, N'') + ISNULL(N', ' + p.District, N'') + ISNULL(N', ' + p.Village, N'') AS Address,
    idt.Name AS IdentityDocument, idt.Code AS IdentityDocumentTypeCode, ph.IdentityDocumentType_Id, ph.IdentityDocumentNumber,
    ph.IdentityDocumentIssued, ph.IdentityDocumentIssueDate, cz.FullName AS Citizenship,
    CAST(NULL AS nvarchar(20)) AS Snils, CAST(NULL AS nvarchar(100)) AS PhoneNumber, CAST(NULL AS nvarchar(100)) AS Email,
    CAST(NULL AS bit) AS HasNoGostax, CAST(NULL AS bit) AS IsLiquidated, CAST(NULL AS bit) AS IsReceivership
FROM PersonSet p
LEFT JOIN PersonSet_PhysicalPerson ph ON ph.Id = p.Id
LEFT JOIN PersonSet_JuridicalPerson j ON j.Id = p.Id
LEFT JOIN InspectorateSet i ON i.Id = p.Inspectorate_Id
LEFT JOIN RegionSet r ON r.Id = p.Region_Id
LEFT JOIN PhysicalPersonTypeSet ppt ON ppt.Id = ph.PhysicalPersonType_Id
LEFT JOIN IdentityDocumentTypeSet idt ON idt.Id = ph.IdentityDocumentType_Id
LEFT JOIN CountrySet cz ON cz.Id = ph.Citizenship_Id
GO

-- With the counts of registered and archived cars.
CREATE VIEW vwPersonLight
AS
SELECT pc.*,
    (SELECT COUNT(*) FROM CarSet c WHERE c.Person_Id = pc.Id AND c.IsArchive = 0) AS RegisteredCarCount,
    (SELECT COUNT(*) FROM CarSet c WHERE c.Person_Id = pc.Id AND c.IsArchive = 1) AS ArchivedCarCount,
    CAST(NULL AS bit) AS Sex, CAST(NULL AS bigint) AS CreatedInspectorate_Id, CAST(NULL AS nvarchar(100)) AS Fax,
    CAST(NULL AS nvarchar(1000)) AS FactualAdres, CAST(NULL AS nvarchar(20)) AS KppAdditional, CAST(NULL AS nvarchar(20)) AS Okopf,
    CAST(NULL AS nvarchar(250)) AS OrganizationType, CAST(NULL AS bit) AS IsDeprivation, CAST(NULL AS bit) AS IsInvalidDeprivation,
    CAST(NULL AS datetime) AS ReceivershipRemovingDate, CAST(NULL AS nvarchar(1000)) AS ReceivershipCause,
    CAST(NULL AS bit) AS UTMLimitationByFSSP
FROM vwPersonCommon pc
GO

-- With the representative.
CREATE VIEW vwPersonLightFull
AS
SELECT pl.*,
    p.EmpoweredSurname + ISNULL(N' ' + p.EmpoweredFirstname, N'') + ISNULL(N' ' + p.EmpoweredMiddlename, N'') AS EmpoweredFullName,
    et.Name AS EmpoweredIdentityDocument, p.EmpoweredIdentityDocumentIssued, p.EmpoweredIdentityDocumentIssueDate,
    CAST(NULL AS nvarchar(20)) AS SexLabel, CAST(NULL AS int) AS CreatedInspectorateCode, CAST(NULL AS nvarchar(250)) AS RuralSettlement,
    CAST(NULL AS nvarchar(1000)) AS Birthplace, CAST(NULL AS nvarchar(1000)) AS RegistrationPlace, CAST(NULL AS datetime) AS RegistrationDate,
    CAST(NULL AS nvarchar(100)) AS EmpoweredAuthorityDocumentNumber, CAST(NULL AS nvarchar(250)) AS EmpoweredAuthorityDocumentType,
    CAST(NULL AS datetime) AS EmpoweredAuthorityDocumentBeginDate, CAST(NULL AS datetime) AS EmpoweredAuthorityDocumentEndDate
FROM vwPersonLight pl
INNER JOIN PersonSet p ON p.Id = pl.Id
LEFT JOIN IdentityDocumentTypeSet et ON et.Id = p.EmpoweredIdentityDocumentType_Id
GO

-- The whole card of a person, with the serie and number of the newest tractor-driver licence.
CREATE VIEW vwPerson
AS
SELECT plf.*,
    CAST(NULL AS int) AS RegisteredAttractionCount, CAST(NULL AS int) AS ArchivedAttractionCount, CAST(NULL AS int) AS TempRegistrationCount,
    (SELECT TOP 1 u.Serie + ' ' + RIGHT('000000' + CAST(u.Number AS nvarchar(10)), 6) FROM UtmSet u WHERE u.Person_Id = plf.Id ORDER BY u.IssueDate DESC) AS CertificateSerieNumber,
    CAST(NULL AS nvarchar(50)) AS TempCertificateSerieNumber,
    CAST(NULL AS nvarchar(50)) AS TimeResolutionSerieNumber, CAST(NULL AS nvarchar(50)) AS DriverLicense,
    CAST(NULL AS bit) AS IsInConstraint, CAST(NULL AS bit) AS IsInMortgage, CAST(NULL AS bit) AS IsInLeasing,
    CAST(NULL AS bit) AS IsLost, CAST(NULL AS bit) AS IsOverdue, CAST(NULL AS bit) AS IsNotValid, CAST(NULL AS bit) AS GuardControl,
    CAST(NULL AS nvarchar(10)) AS ZipCode, CAST(NULL AS nvarchar(10)) AS RegionCode, CAST(NULL AS nvarchar(250)) AS CityDistrict,
    CAST(NULL AS nvarchar(250)) AS Street, CAST(NULL AS nvarchar(20)) AS HouseNumber, CAST(NULL AS nvarchar(20)) AS Building,
    CAST(NULL AS nvarchar(20)) AS ApartmentNumber
FROM vwPersonLightFull plf
