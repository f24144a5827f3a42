-- The prescriptions made in a period to the persons of an inspectorate (null: all).
CREATE FUNCTION fnPanelPrescriptionsInformation(@inspectorate_Id bigint, @startDate datetime, @endDate datetime)
RETURNS TABLE
AS
RETURN
(
    SELECT p.Inspectorate_Id, COUNT(*) AS PrescriptionCount
    FROM AdministrativePrescriptionSet a
    INNER JOIN PersonSet p ON p.Id = a.Person_Id
    WHERE (@inspectorate_Id IS NULL OR p.Inspectorate_Id = @inspectorate_Id)
      AND a.PrescriptionDate BETWEEN @startDate AND @endDate
    GROUP BY p.Inspectorate_Id
)
