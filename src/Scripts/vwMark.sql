-- Marks with their model name, group, inspectorate, mover and engine types.
CREATE VIEW vwMark
AS
SELECT m.Id, m.Inspectorate_Id, i.Code AS InspectorateCode, cn.MarkGroup_Id, mg.Name AS MarkGroup,
    m.CarName_Id, cn.Name AS CarName, m.Name AS Mark, m.IsActive, m.IsOsagoRequired, m.Note, m.IsNotCheckUp, m.IsNot1KCH,
    m.Mass, m.MaxSpeed, m.Length, m.Width, m.Height, mt.Name AS MoverType, et.Name AS EngineType, m.EngineCount, m.Country_Id
FROM MarkSet m
INNER JOIN InspectorateSet i ON i.Id = m.Inspectorate_Id
INNER JOIN CarNameSet cn ON cn.Id = m.CarName_Id
INNER JOIN MarkGroupSet mg ON mg.Id = cn.MarkGroup_Id
LEFT JOIN MoverTypeSet mt ON mt.Id = m.MoverType_Id
LEFT JOIN EngineTypeSet et ON et.Id = m.EngineType_Id
