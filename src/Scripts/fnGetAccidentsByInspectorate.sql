-- Accidents per inspectorate between two dates; a null argument does not filter.
CREATE FUNCTION fnGetAccidentsByInspectorate(@inspectorate_Id bigint, @startDate datetime, @endDate datetime)
RETURNS TABLE
AS
RETURN
(
    SELECT i.Name AS Name, COUNT(*) AS [Count]
    FROM AccidentSet a
    INNER JOIN InspectorateSet i ON i.Id = a.Inspectorate_Id
    WHERE (@inspectorate_Id IS NULL OR a.Inspectorate_Id = @inspectorate_Id)
      AND (@startDate IS NULL OR a.Date >= @startDate)
      AND (@endDate IS NULL OR a.Date <= @endDate)
    GROUP BY i.Name
)
