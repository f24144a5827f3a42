-- The cars on the register on a date (registered by then, not archived) in an inspectorate
-- (null: all), counted per owner, with his person group (1 physical, 2 juridical) and activity
-- type.
CREATE FUNCTION fnPanelAccountingCarsAndOwnersByGroups(@inspectorate_Id bigint, @date datetime)
RETURNS TABLE
AS
RETURN
(
    SELECT c.Inspectorate_Id, CAST(CASE WHEN j.Id IS NULL THEN 1 ELSE 2 END AS bigint) AS PersonGroup_Id,
        p.ActivityType_Id, COUNT(*) AS TotalCount
    FROM CarSet c
    INNER JOIN PersonSet p ON p.Id = c.Person_Id
    LEFT JOIN PersonSet_JuridicalPerson j ON j.Id = p.Id
    WHERE (@inspectorate_Id IS NULL OR c.Inspectorate_Id = @inspectorate_Id)
      AND c.RegistrationDate <= @date AND c.IsArchive = 0
    GROUP BY c.Inspectorate_Id, p.Id, CASE WHEN j.Id IS NULL THEN 1 ELSE 2 END, p.ActivityType_Id
)
