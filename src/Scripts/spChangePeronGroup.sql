-- Moves a person, every version of its number, from the physical persons to the juridical ones,
-- or back; the common part in PersonSet stays.
CREATE PROCEDURE spChangePeronGroup @Person_Id bigint
AS
IF EXISTS (SELECT 1 FROM PersonSet_PhysicalPerson WHERE Id = @Person_Id)
BEGIN
    INSERT INTO PersonSet_JuridicalPerson (Id, OrganizationTypeChange)
    SELECT Id, 0 FROM PersonSet WHERE Number = (SELECT Number FROM PersonSet WHERE Id = @Person_Id)
    DELETE FROM PersonSet_PhysicalPerson WHERE Id IN (SELECT Id FROM PersonSet_JuridicalPerson)
END
ELSE
BEGIN
    INSERT INTO PersonSet_PhysicalPerson (Id)
    SELECT Id FROM PersonSet WHERE Number = (SELECT Number FROM PersonSet WHERE Id = @Person_Id)
    DELETE FROM PersonSet_JuridicalPerson WHERE Id IN (SELECT Id FROM PersonSet_PhysicalPerson)
END
