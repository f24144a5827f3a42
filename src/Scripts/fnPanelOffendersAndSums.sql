-- The offenders and the sum of the violations of a period of one person type, article and
-- protocol solution, by the inspectorate of the person (null: all); no rows when none match.
CREATE FUNCTION fnPanelOffendersAndSums(@inspectorate_Id bigint, @startDate datetime, @endDate datetime,
    @typePerson_Id bigint, @articleViolations nvarchar(50), @protocolSolution_Id bigint)
RETURNS TABLE
AS
RETURN
(
    SELECT p.Inspectorate_Id, v.TypePerson_Id, v.ArticleViolations, v.ProtocolSolution_Id,
        COUNT(DISTINCT v.Person_Id) AS OffenderCount, SUM(v.Sum) AS Sum
    FROM AdministrativeViolationSet v
    INNER JOIN PersonSet p ON p.Id = v.Person_Id
    WHERE (@inspectorate_Id IS NULL OR p.Inspectorate_Id = @inspectorate_Id)
      AND v.ViolationDate BETWEEN @startDate AND @endDate
      AND v.TypePerson_Id = @typePerson_Id AND v.ArticleViolations = @articleViolations
      AND v.ProtocolSolution_Id = @protocolSolution_Id
    GROUP BY p.Inspectorate_Id, v.TypePerson_Id, v.ArticleViolations, v.ProtocolSolution_Id
)
