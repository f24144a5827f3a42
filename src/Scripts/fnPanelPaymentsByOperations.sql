-- The payment documents of the operations of a period of the persons of an inspectorate
-- (null: all): their number and sum by operation type.
CREATE FUNCTION fnPanelPaymentsByOperations(@inspectorate_Id bigint, @startDate datetime, @endDate datetime)
RETURNS TABLE
AS
RETURN
(
    SELECT o.OperationType_Id, COUNT(*) AS PaymentCount, SUM(d.Sum) AS Sum
    FROM PaymentDocumentSet d
    INNER JOIN OperationSet o ON o.Id = d.Operation_Id
    INNER JOIN PersonSet p ON p.Id = o.Person_Id
    WHERE (@inspectorate_Id IS NULL OR p.Inspectorate_Id = @inspectorate_Id)
      AND o.OperationDate BETWEEN @startDate AND @endDate
    GROUP BY o.OperationType_Id
)
