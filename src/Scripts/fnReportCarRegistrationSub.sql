-- The car registrations (operation type 8) of a period in an inspectorate (null: all), counted
-- by machine group, apart for those where a registration certificate was handed in.
CREATE FUNCTION fnReportCarRegistrationSub(@inspectorate_Id bigint, @startDate datetime, @endDate datetime)
RETURNS TABLE
AS
RETURN
(
    SELECT CAST(CASE WHEN o.DiscardSvr IS NULL THEN 0 ELSE 1 END AS bit) AS HasDiscardSvr,
        SUM(CASE WHEN g.MachineGroup_Id = 3 THEN 1 ELSE 0 END) AS TrailerCount,
        SUM(CASE WHEN g.MachineGroup_Id = 2 THEN 1 ELSE 0 END) AS TractorCount,
        SUM(CASE WHEN g.MachineGroup_Id = 4 THEN 1 ELSE 0 END) AS RoadBuildingCount,
        SUM(CASE WHEN g.MachineGroup_Id = 5 THEN 1 ELSE 0 END) AS AgriculturalCount,
        SUM(CASE WHEN g.MachineGroup_Id = 6 THEN 1 ELSE 0 END) AS OtherCount
    FROM OperationSet o
    INNER JOIN CarSet c ON c.Id = o.Car_Id
    LEFT JOIN vwCarMachineGroup g ON g.Car_Id = c.Id
    WHERE o.OperationType_Id = 8 AND o.OperationDate BETWEEN @startDate AND @endDate
      AND (@inspectorate_Id IS NULL OR c.Inspectorate_Id = @inspectorate_Id)
    GROUP BY CASE WHEN o.DiscardSvr IS NULL THEN 0 ELSE 1 END
)
