-- Requests to the bailiff service with their inspector, inspectorate, status and send date.
CREATE VIEW vwFSSPRequestService
AS
SELECT r.Id, r.Inspector_Id, i.Inspectorate_Id, r.StatusType, r.OperationDate AS SendDate
FROM FSSPRequestServiceSet r
LEFT JOIN InspectorSet i ON i.Id = r.Inspector_Id
