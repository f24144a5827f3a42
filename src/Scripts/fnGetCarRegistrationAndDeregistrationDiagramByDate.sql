-- The car registrations (operation type 8) and deregistrations (14) of a period in an
-- inspectorate (null: all), by month.
CREATE FUNCTION fnGetCarRegistrationAndDeregistrationDiagramByDate(@inspectorate_Id bigint, @startDate datetime, @endDate datetime)
RETURNS TABLE
AS
RETURN
(
    SELECT YEAR(o.OperationDate) AS [Year], MONTH(o.OperationDate) AS [Month],
        SUM(CASE WHEN o.OperationType_Id = 8 THEN 1 ELSE 0 END) AS RegistrationCount,
        SUM(CASE WHEN o.OperationType_Id = 14 THEN 1 ELSE 0 END) AS DeregistrationCount
    FROM OperationSet o
    INNER JOIN CarSet c ON c.Id = o.Car_Id
    WHERE o.OperationType_Id IN (8, 14) AND o.OperationDate BETWEEN @startDate AND @endDate
      AND (@inspectorate_Id IS NULL OR c.Inspectorate_Id = @inspectorate_Id)
    GROUP BY YEAR(o.OperationDate), MONTH(o.OperationDate)
)
