-- The check-ups of a period in an inspectorate (null: all), by machine group of the car.
CREATE FUNCTION fnPanelCheckupsDetailed(@inspectorate_Id bigint, @startDate datetime, @endDate datetime)
RETURNS TABLE
AS
RETURN
(
    SELECT c.Inspectorate_Id, g.MachineGroup_Id AS MarkGroup_Id, COUNT(*) AS CheckupCount
    FROM CheckupSet k
    INNER JOIN CarSet c ON c.Id = k.Car_Id
    LEFT JOIN vwCarMachineGroup g ON g.Car_Id = c.Id
    WHERE (@inspectorate_Id IS NULL OR c.Inspectorate_Id = @inspectorate_Id)
      AND k.CheckupDate BETWEEN @startDate AND @endDate
    GROUP BY c.Inspectorate_Id, g.MachineGroup_Id
)
