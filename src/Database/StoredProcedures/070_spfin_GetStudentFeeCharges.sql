-- The fee lines charged to the class's students for the year and term (to one student term with
-- @StudentTermId, to one section with @Section): ChargeSource 'FEE_STRUCTURE' lines carry their
-- structure's id and section, 'CARRIED_FORWARD' lines (listed first) are balances brought from an
-- earlier term.
CREATE OR ALTER PROCEDURE dbo.spfin_GetStudentFeeCharges
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Section NVARCHAR(50) = NULL,
    @StudentTermId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT f.FeeStructureId, f.FeeName, f.Description, s.Section, f.Amount, f.DueDate, f.IsOptional,
           f.ChargeSource
    FROM dbo.fin_StudentFee f
    INNER JOIN dbo.asst_StudentTerm t ON t.StudentTermId = f.StudentTermId
    LEFT JOIN dbo.fin_FeeStructure s ON s.FeeStructureId = f.FeeStructureId
    WHERE t.AcademicYear = @AcademicYear
      AND t.Term = @Term
      AND t.Class = @Class
      AND (@Section IS NULL OR t.Section = @Section)
      AND (@StudentTermId IS NULL OR f.StudentTermId = @StudentTermId)
    ORDER BY f.StudentTermId, f.ChargeSource, f.FeeStructureId, f.StudentFeeId;
END
