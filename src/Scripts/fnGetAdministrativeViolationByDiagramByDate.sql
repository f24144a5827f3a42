-- The administrative violations of a period of the persons of an inspectorate (null: all),
-- by month.
CREATE FUNCTION fnGetAdministrativeViolationByDiagramByDate(@inspectorate_Id bigint, @startDate datetime, @endDate datetime)
RETURNS TABLE
AS
RETURN
(
    SELECT YEAR(v.ViolationDate) AS [Year], MONTH(v.ViolationDate) AS [Month], COUNT(*) AS ViolationCount
    FROM AdministrativeViolationSet v
    INNER JOIN PersonSet p ON p.Id = v.Person_Id
    WHERE (@inspectorate_Id IS NULL OR p.Inspectorate_Id = @inspectorate_Id)
      AND v.ViolationDate BETWEEN @startDate AND @endDate
    GROUP BY YEAR(v.ViolationDate), MONTH(v.ViolationDate)
)
