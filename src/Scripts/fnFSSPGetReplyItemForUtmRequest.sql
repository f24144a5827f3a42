-- The tractor-driver licences (UTM) of a person in the columns of a reply; with @onlyCurrent set,
-- only those valid today.
CREATE FUNCTION fnFSSPGetReplyItemForUtmRequest(@person_Id bigint, @onlyCurrent bit)
RETURNS TABLE
AS
RETURN
(
    SELECT u.Id, u.Serie AS UtmSerie, u.Number AS UtmNumber, u.IssueDate AS UtmIssueDate, u.EndDate AS UtmEndDate,
        u.Category, u.SpecialMarks
    FROM UtmSet u
    WHERE u.Person_Id = @person_Id
      AND (@onlyCurrent = 0 OR u.EndDate IS NULL OR u.EndDate >= CAST(GETDATE() AS date))
)
