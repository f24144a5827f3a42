-- Accidents per day of one month of one year; a null inspectorate takes all of them.
CREATE FUNCTION fnGetAccidentsByMonth(@inspectorate_Id bigint, @month int, @year int)
RETURNS TABLE
AS
RETURN
(
    SELECT CAST(DAY(a.Date) AS nvarchar(2)) AS Name, COUNT(*) AS [Count]
    FROM AccidentSet a
    WHERE (@inspectorate_Id IS NULL OR a.Inspectorate_Id = @inspectorate_Id)
      AND MONTH(a.Date) = @month AND YEAR(a.Date) = @year
    GROUP BY DAY(a.Date)
)
