-- The cars on the register on a date in an inspectorate (null: all), by machine group and
-- issue year.
CREATE FUNCTION fnPanelAgeAndGroupsOfCars(@inspectorate_Id bigint, @endDate datetime)
RETURNS TABLE
AS
RETURN
(
    SELECT c.Inspectorate_Id, g.MachineGroup_Id AS MarkGroup_Id, c.IssueYear, COUNT(*) AS CarCount
    FROM CarSet c
    LEFT JOIN vwCarMachineGroup g ON g.Car_Id = c.Id
    WHERE (@inspectorate_Id IS NULL OR c.Inspectorate_Id = @inspectorate_Id)
      AND c.RegistrationDate <= @endDate AND c.IsArchive = 0
    GROUP BY c.Inspectorate_Id, g.MachineGroup_Id, c.IssueYear
)
