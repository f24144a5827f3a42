-- The car deregistrations (operation type 14) of a period in an inspectorate (null: all), by
-- reason and issue year of the car.
CREATE FUNCTION fnPanelDeregistrationWithReasonAndIssueYear(@inspectorate_Id bigint, @startDate datetime, @endDate datetime)
RETURNS TABLE
AS
RETURN
(
    SELECT c.Inspectorate_Id, o.DeregistrationReason_Id, c.IssueYear, COUNT(*) AS CarCount
    FROM OperationSet o
    INNER JOIN CarSet c ON c.Id = o.Car_Id
    WHERE o.OperationType_Id = 14 AND o.OperationDate BETWEEN @startDate AND @endDate
      AND (@inspectorate_Id IS NULL OR c.Inspectorate_Id = @inspectorate_Id)
    GROUP BY c.Inspectorate_Id, o.DeregistrationReason_Id, c.IssueYear
)
