-- Add-mark requests with their mark, the inspectorate of the inspector who filed the request
-- (its first status) and the latest status with its date.
CREATE VIEW vwAddMarkRequestActual
AS
SELECT r.Id, m.Name AS Mark, i.Inspectorate_Id AS RequestInspectorate, st.Name AS Status, s.AddDate AS StatusLastDate
FROM AddMarkRequestSet r
LEFT JOIN MarkSet m ON m.Id = r.Mark_Id
LEFT JOIN AddMarkRequestStatusSet f ON f.Id = (SELECT TOP 1 Id FROM AddMarkRequestStatusSet WHERE AddMarkRequest_Id = r.Id ORDER BY AddDate, Id)
LEFT JOIN InspectorSet i ON i.Id = f.Inspector_Id
LEFT JOIN AddMarkRequestStatusSet s ON s.Id = (SELECT TOP 1 Id FROM AddMarkRequestStatusSet WHERE AddMarkRequest_Id = r.Id ORDER BY AddDate DESC, Id DESC)
LEFT JOIN AddMarkRequestStatusTypeSet st ON st.Id = s.AddMarkRequestStatusType_Id
