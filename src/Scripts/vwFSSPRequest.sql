-- Requests of the bailiff service with their inspectorate (the inspector's), date, kind, and the
-- counts of their debtors and of the debtors their reply found.
CREATE VIEW vwFSSPRequest
AS
SELECT r.Id, r.[Identity], r.DateOfRequest, r.FileName, i.Inspectorate_Id, r.IsRequestByUtm,
    (SELECT COUNT(*) FROM FSSPRequestItemSet ri WHERE ri.FSSPRequest_Id = r.Id) AS ItemCount,
    (SELECT COUNT(*) FROM FSSPReplyItemSet pi INNER JOIN FSSPReplySet p ON p.Id = pi.FSSPReply_Id WHERE p.FSSPRequest_Id = r.Id) AS ReplyItemCount
FROM FSSPRequestSet r
LEFT JOIN InspectorSet i ON i.Id = r.Inspector_Id
