-- The persons holding a tractor-driver licence valid on a date, by the inspectorate that
-- issued it.
CREATE FUNCTION fnPanelDriversDetailed(@endDate datetime)
RETURNS TABLE
AS
RETURN
(
    SELECT u.Inspectorate_Id, COUNT(DISTINCT u.Person_Id) AS DriverCount
    FROM UtmSet u
    WHERE u.IssueDate <= @endDate AND (u.EndDate IS NULL OR u.EndDate >= @endDate)
    GROUP BY u.Inspectorate_Id
)
