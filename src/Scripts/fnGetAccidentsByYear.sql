-- Accidents per month of one year; a null inspectorate takes all of them.
CREATE FUNCTION fnGetAccidentsByYear(@inspectorate_Id bigint, @year int)
RETURNS TABLE
AS
RETURN
(
    SELECT CAST(MONTH(a.Date) AS nvarchar(2)) AS Name, COUNT(*) AS [Count]
    FROM AccidentSet a
    WHERE (@inspectorate_Id IS NULL OR a.Inspectorate_Id = @inspectorate_Id)
      AND YEAR(a.Date) = @year
    GROUP BY MONTH(a.Date)
)
