-- The cars registered in a period in an inspectorate (null: all), counted by machine group.
CREATE FUNCTION fnCountCarByGroup(@inspectorate_Id bigint, @startDate datetime, @endDate datetime)
RETURNS TABLE
AS
RETURN
(
    SELECT c.Inspectorate_Id,
        SUM(CASE WHEN g.MachineGroup_Id = 3 THEN 1 ELSE 0 END) AS TrailerCount,
        SUM(CASE WHEN g.MachineGroup_Id = 2 THEN 1 ELSE 0 END) AS TractorCount,
        SUM(CASE WHEN g.MachineGroup_Id = 4 THEN 1 ELSE 0 END) AS RoadBuildingCount,
        SUM(CASE WHEN g.MachineGroup_Id = 5 THEN 1 ELSE 0 END) AS AgriculturalCount,
        SUM(CASE WHEN g.MachineGroup_Id = 6 THEN 1 ELSE 0 END) AS OtherCount
    FROM CarSet c
    LEFT JOIN vwCarMachineGroup g ON g.Car_Id = c.Id
    WHERE (@inspectorate_Id IS NULL OR c.Inspectorate_Id = @inspectorate_Id)
      AND c.RegistrationDate BETWEEN @startDate AND @endDate
    GROUP BY c.Inspectorate_Id
)
