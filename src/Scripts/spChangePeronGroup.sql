-- Moves a person, every version of its number, from the physical persons to the juridical ones,
-- or back, with its name for the bailiff service; the common part in PersonSet stays.
CREATE PROCEDURE spChangePeronGroup @Person_Id bigint
AS
IF EXISTS (SELECT 1 FROM PersonSet_PhysicalPerson WHERE Id = @Person_Id)
BEGIN
    INSERT INTO PersonSet_JuridicalPerson (Id, OrganizationTypeChange, NameForFssp)
    SELECT p.Id, 0, f.NameForFssp FROM PersonSet p LEFT JOIN PersonSet_PhysicalPerson f ON f.Id = p.Id
    WHERE p.Number = (SELECT Number FROM PersonSet WHERE Id = @Person_Id)
    DELETE FROM PersonSet_PhysicalPerson WHERE Id IN (SELECT Id FROM PersonSet_JuridicalPerson)
END
ELSE
BEGIN
    INSERT INTO PersonSet_PhysicalPerson (Id, NameForFssp)
    SELECT p.Id, j.NameForFssp FROM PersonSet p LEFT JOIN PersonSet_JuridicalPerson j ON j.Id = p.Id
    WHERE p.Number = (SELECT Number FROM PersonSet WHERE Id = @Person_Id)
    DELETE FROM PersonSet_JuridicalPerson WHERE Id IN (SELECT Id FROM PersonSet_PhysicalPerson)
END
