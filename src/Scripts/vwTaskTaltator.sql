-- TALTATOR tasks with their number, date, status, inspector and responsible inspector.
CREATE VIEW vwTaskTaltator
AS
SELECT t.Id, t.Number, t.Date, s.Name AS Status, t.Inspector_Id, t.InspectorResponsible_Id
FROM TaskTaltatorSet t
LEFT JOIN TaskTaltatorStatusSet s ON s.Id = t.TaskTaltatorStatus_Id
