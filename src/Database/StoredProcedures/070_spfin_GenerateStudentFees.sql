-- Charges each student active in the class for the year and term with the class's active fee
-- structures (those of 'ALL' sections and of the student's section). A structure already charged to
-- a student is skipped, so running it again only adds what is missing (new structures, new students).
CREATE OR ALTER PROCEDURE dbo.spfin_GenerateStudentFees
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO dbo.fin_StudentFee
        (StudentTermId, FeeStructureId, FeeName, Description, Amount, DueDate, IsOptional, ChargeSource)
    SELECT t.StudentTermId, s.FeeStructureId, ft.FeeName, s.Description, s.Amount, s.DueDate, s.IsOptional,
           N'FEE_STRUCTURE'
    FROM dbo.asst_StudentTerm t
    INNER JOIN dbo.fin_FeeStructure s
        ON s.AcademicYear = t.AcademicYear AND s.Term = t.Term AND s.Class = t.Class
       AND (s.Section = N'ALL' OR s.Section = t.Section)
    INNER JOIN dbo.fin_FeeType ft ON ft.FeeTypeId = s.FeeTypeId
    WHERE t.AcademicYear = @AcademicYear
      AND t.Term = @Term
      AND t.Class = @Class
      AND t.Status = N'Active'
      AND s.Status = N'Active'
      AND NOT EXISTS (SELECT 1 FROM dbo.fin_StudentFee f
                      WHERE f.StudentTermId = t.StudentTermId AND f.FeeStructureId = s.FeeStructureId);
END
