-- The cars registered by a date, counted by model name, in an inspectorate (null: all), of owners
-- of a person group and an activity type (an empty name: all).
CREATE FUNCTION fnCarnameReport(@inspectorate_Id bigint, @date datetime, @personGroupName nvarchar(100), @activityTypeName nvarchar(250))
RETURNS TABLE
AS
RETURN
(
    SELECT cn.Name AS CarName, COUNT(*) AS [Count]
    FROM CarSet c
    INNER JOIN MarkSet m ON m.Id = c.Mark_Id
    INNER JOIN CarNameSet cn ON cn.Id = m.CarName_Id
    LEFT JOIN vwPersonCommon p ON p.Id = c.Person_Id
    LEFT JOIN ActivityTypeSet a ON a.Id = p.ActivityType_Id
    WHERE (@inspectorate_Id IS NULL OR c.Inspectorate_Id = @inspectorate_Id)
      AND c.RegistrationDate <= @date AND c.IsArchive = 0
      AND (@personGroupName = N'' OR p.PersonGroupName = @personGroupName)
      AND (@activityTypeName = N'' OR a.Name = @activityTypeName)
    GROUP BY cn.Name
)
