-- Excludes one student from a term: the student's row for the term gets status @Status (INACTIVE
-- when not given) and keeps its placement; without a row, an inactive row is added in the given
-- class, so the student no longer counts as missing from the term. An unknown student raises an
-- error.
CREATE OR ALTER PROCEDURE dbo.asst_ExcludeStudentFromTerm
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Stream NVARCHAR(50) = NULL,
    @StudentNumber NVARCHAR(50),
    @PaymentCode NVARCHAR(50) = NULL,
    @Category NVARCHAR(50) = NULL,
    @Section NVARCHAR(50) = NULL,
    @Status NVARCHAR(20) = NULL
AS
BEGIN
    SET @Status = ISNULL(@Status, N'INACTIVE');

    IF EXISTS (SELECT 1 FROM dbo.asst_StudentTerm
               WHERE StudentNumber = @StudentNumber AND AcademicYear = @AcademicYear AND Term = @Term)
        UPDATE dbo.asst_StudentTerm
        SET Status = @Status,
            ModifiedDate = GETDATE()
        WHERE StudentNumber = @StudentNumber AND AcademicYear = @AcademicYear AND Term = @Term;
    ELSE
        EXEC dbo.asst_UpsertStudentTerm
            @StudentNumber = @StudentNumber, @AcademicYear = @AcademicYear, @Term = @Term, @Class = @Class,
            @Stream = @Stream, @Section = @Section, @Category = @Category, @PaymentCode = @PaymentCode,
            @Status = @Status;
END
