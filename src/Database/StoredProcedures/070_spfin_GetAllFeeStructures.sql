-- Every fee structure that is not deleted (only @FeeStructureId's when given), with its fee type's
-- name.
CREATE OR ALTER PROCEDURE dbo.spfin_GetAllFeeStructures
    @FeeStructureId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT s.FeeStructureId, s.AcademicYear, s.Term, s.Class, s.Section, s.FeeTypeId, ft.FeeName,
           s.Description, s.Amount, s.DueDate, s.IsOptional, s.Status
    FROM dbo.fin_FeeStructure s
    INNER JOIN dbo.fin_FeeType ft ON ft.FeeTypeId = s.FeeTypeId
    WHERE s.Status <> N'Deleted'
      AND (@FeeStructureId IS NULL OR s.FeeStructureId = @FeeStructureId)
    ORDER BY s.AcademicYear, s.Term, s.Class, s.Section, ft.FeeName;
END
