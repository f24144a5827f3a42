-- Cars with their owner, inspectorate, mark, model, maker and numbers. A column whose data the
-- model does not hold is a typed NULL.
CREATE VIEW vwCar
AS
SELECT c.Id, c.Id AS Car_Id, c.Person_Id, p.Number AS PersonNumber, p.Inn, c.Inspectorate_Id, c.RegistrationDate,
    c.WorkNumber, c.EngineNumber, c.IsArchive,
    m.Name AS Mark, cn.Name AS CarName, cn.MarkGroup_Id, c.IssueYear, m.MaxSpeed, m.Mass, f.Name AS OriginFactoryName,
    c.WorkNumber AS WorkNumberText, c.EngineNumber AS EngineNumberText, c.GrzSerie + ' ' + CAST(c.GrzNumber AS nvarchar(10)) AS IssuedGrz,
    c.SvrSerie, c.SvrNumber, c.SvrSerie + ' ' + CAST(c.SvrNumber AS nvarchar(10)) AS IssuedSvr, CAST(NULL AS nvarchar(50)) AS DiscardSvr,
    c.CurrentPsm AS IssuedPsm, c.CurrentPsm AS PSMSerieNumber, CAST(NULL AS nvarchar(50)) AS DiscardPsm,
    CAST(NULL AS nvarchar(50)) AS Category, CAST(NULL AS nvarchar(50)) AS VIN, CAST(NULL AS nvarchar(250)) AS EngineModel,
    CAST(NULL AS nvarchar(50)) AS TransmissionNumberText, CAST(NULL AS nvarchar(100)) AS AllAxleNumbersText,
    CAST(NULL AS nvarchar(100)) AS OtherAxleNumbersText, CAST(NULL AS nvarchar(50)) AS Color,
    CAST(NULL AS nvarchar(50)) AS CheckupSerieNumber, (SELECT MAX(k.CheckupDate) FROM CheckupSet k WHERE k.Car_Id = c.Id) AS CheckupDate,
    CAST(NULL AS bit) AS IsInConstraint, CAST(NULL AS nvarchar(1000)) AS ConstraintReason, CAST(NULL AS datetime) AS ConstraintDate,
    CAST(NULL AS bit) AS IsInStealing, CAST(NULL AS datetime) AS DateStealing, CAST(NULL AS nvarchar(250)) AS LeasingIsMortgageeText,
    CAST(NULL AS nvarchar(1000)) AS SpecialNotes, CAST(NULL AS nvarchar(250)) AS Certificate, CAST(NULL AS nvarchar(50)) AS CertificateNumber,
    CAST(NULL AS nvarchar(250)) AS CertificateIssued, CAST(NULL AS decimal(18, 2)) AS EngineVolume,
    CAST(NULL AS decimal(18, 0)) AS EnginePowerLSRounded, CAST(NULL AS decimal(18, 0)) AS EnginePowerKWRounded
FROM CarSet c
LEFT JOIN PersonSet p ON p.Id = c.Person_Id
LEFT JOIN MarkSet m ON m.Id = c.Mark_Id
LEFT JOIN CarNameSet cn ON cn.Id = m.CarName_Id
LEFT JOIN MarkOriginFactoryCertificateSet mc ON mc.Id = c.MarkOriginFactoryCertificate_Id
LEFT JOIN MarkOriginFactorySet mf ON mf.Id = mc.MarkOriginFactory_Id
LEFT JOIN OriginFactorySet f ON f.Id = mf.OriginFactory_Id
