-- The tractor-driver licences issued in a period by an inspectorate (null: all).
CREATE FUNCTION fnReportMediumOperation(@inspectorate_Id bigint, @startDate datetime, @endDate datetime)
RETURNS TABLE
AS
RETURN
(
    SELECT u.Inspectorate_Id, COUNT(*) AS CertificateCount
    FROM UtmSet u
    WHERE (@inspectorate_Id IS NULL OR u.Inspectorate_Id = @inspectorate_Id)
      AND u.IssueDate BETWEEN @startDate AND @endDate
    GROUP BY u.Inspectorate_Id
)
