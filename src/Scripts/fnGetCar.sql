-- The cars registered by a date in an inspectorate (null: all), of an owner and of a mark
-- (null: all), with their owner's name, address and group, mark, model name and numbers.
CREATE FUNCTION fnGetCar(@inspectorate_Id bigint, @date datetime, @person_Id bigint = NULL, @mark_Id bigint = NULL)
RETURNS TABLE
AS
RETURN
(
    SELECT c.Inspectorate_Id, c.Person_Id, p.Name AS PersonName, p.Address AS PersonAddress, p.PersonGroup_Id,
        c.Mark_Id, m.Name AS Mark, m.CarName_Id, cn.Name AS CarName, cn.MarkGroup_Id, cn.IsActive,
        c.RegistrationDate, c.IssueYear, c.WorkNumber, c.EngineNumber, c.SvrSerie, c.SvrNumber,
        c.GrzSerie, c.GrzNumber, c.CurrentPsm, c.IsArchive, c.HasNoCheckup
    FROM CarSet c
    INNER JOIN MarkSet m ON m.Id = c.Mark_Id
    INNER JOIN CarNameSet cn ON cn.Id = m.CarName_Id
    LEFT JOIN vwPersonCommon p ON p.Id = c.Person_Id
    WHERE (@inspectorate_Id IS NULL OR c.Inspectorate_Id = @inspectorate_Id)
      AND c.RegistrationDate <= @date
      AND (@person_Id IS NULL OR c.Person_Id = @person_Id)
      AND (@mark_Id IS NULL OR c.Mark_Id = @mark_Id)
)
