-- QR codes with the inspector's full name and inspectorate; the inspectors' names are kept
-- outside this library.
CREATE VIEW vwQRCode
AS
SELECT q.Id, q.Code, q.CreateDate, q.IsPP, CAST(NULL AS nvarchar(300)) AS FullNameInspector, i.Inspectorate_Id AS InspectorateId
FROM QRCodeSet q
INNER JOIN InspectorSet i ON i.Id = q.Inspector_Id
