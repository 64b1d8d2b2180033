-- One fee structure with its fee type's name; none when it is unknown or deleted.
CREATE OR ALTER PROCEDURE dbo.spfin_GetFeeStructureById
    @FeeStructureId INT
AS
BEGIN
    SET NOCOUNT ON;

    SELECT s.FeeStructureId, s.AcademicYear, s.Term, s.Class, s.Section, s.FeeTypeId, ft.FeeName,
           s.Description, s.Amount, s.DueDate, s.IsOptional, s.Status
    FROM dbo.fin_FeeStructure s
    INNER JOIN dbo.fin_FeeType ft ON ft.FeeTypeId = s.FeeTypeId
    WHERE s.FeeStructureId = @FeeStructureId
      AND s.Status <> N'Deleted';
END
