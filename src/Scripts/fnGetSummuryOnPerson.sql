-- The cars registered by a date to a person (every version of its number): how many, with a
-- check-up, without a state number plate. No row when the person has none.
CREATE FUNCTION fnGetSummuryOnPerson(@date datetime, @personNumber bigint)
RETURNS TABLE
AS
RETURN
(
    SELECT COUNT(*) AS [Count], CAST(NULL AS int) AS TempRegistration,
        COUNT(CASE WHEN c.HasNoCheckup = 0 THEN 1 END) AS WithCheckup, CAST(NULL AS int) AS WithCheckupTempRegistration,
        COUNT(CASE WHEN c.GrzNumber IS NULL THEN 1 END) AS WithoutGRZ, CAST(NULL AS int) AS CheckupShownCount
    FROM CarSet c
    INNER JOIN PersonSet p ON p.Id = c.Person_Id
    WHERE p.Number = @personNumber AND c.IsArchive = 0 AND c.RegistrationDate <= @date
    GROUP BY p.Number
)
