-- The certificates issued to persons, with the dates of issue.
CREATE VIEW vwCertificate
AS
SELECT c.Person_Id AS PersonId, c.DateIssued
FROM CommonCertificateOperationSet c
