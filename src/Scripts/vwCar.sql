-- Cars with their owner, inspectorate and numbers.
CREATE VIEW vwCar
AS
SELECT c.Id, c.Id AS Car_Id, c.Person_Id, p.Number AS PersonNumber, p.Inn, c.Inspectorate_Id, c.Mark_Id, c.RegistrationDate,
    c.WorkNumber, c.EngineNumber, c.GrzSerie, c.GrzNumber, c.IsArchive
FROM CarSet c
LEFT JOIN PersonSet p ON p.Id = c.Person_Id
