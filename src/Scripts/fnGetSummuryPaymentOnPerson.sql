-- The summary of a person's cars on a date with the residues of its duties.
CREATE FUNCTION fnGetSummuryPaymentOnPerson(@date datetime, @personNumber bigint)
RETURNS TABLE
AS
RETURN
(
    SELECT s.*, CAST(NULL AS decimal(18, 2)) AS DutyResidue, CAST(NULL AS decimal(18, 2)) AS GovernmentDutyResidue
    FROM fnGetSummuryOnPerson(@date, @personNumber) s
)
