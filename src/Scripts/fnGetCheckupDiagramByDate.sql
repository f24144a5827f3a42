-- The check-up plan of an inspectorate (null: all): the cars on the register at the end of a
-- period whose mark needs a check-up, and how many of them passed one in the period.
CREATE FUNCTION fnGetCheckupDiagramByDate(@inspectorate_Id bigint, @startDate datetime, @endDate datetime)
RETURNS TABLE
AS
RETURN
(
    SELECT c.Inspectorate_Id, COUNT(DISTINCT c.Id) AS PlanCount, COUNT(DISTINCT k.Car_Id) AS CheckupCount
    FROM CarSet c
    INNER JOIN MarkSet m ON m.Id = c.Mark_Id
    LEFT JOIN CheckupSet k ON k.Car_Id = c.Id AND k.CheckupDate BETWEEN @startDate AND @endDate
    WHERE (@inspectorate_Id IS NULL OR c.Inspectorate_Id = @inspectorate_Id)
      AND c.RegistrationDate <= @endDate AND c.IsArchive = 0 AND m.IsNotCheckUp = 0
    GROUP BY c.Inspectorate_Id
)
