-- Saves one student's placement in a term, keyed on student number, year and term: an existing row
-- is updated (class and status are kept when sent as NULL), otherwise a row is added.
CREATE OR ALTER PROCEDURE dbo.asst_UpsertStudentTerm
    @StudentNumber NVARCHAR(50) = NULL,
    @AcademicYear NVARCHAR(20) = NULL,
    @Term NVARCHAR(20) = NULL,
    @Class NVARCHAR(50) = NULL,
    @Stream NVARCHAR(50) = NULL,
    @Section NVARCHAR(50) = NULL,
    @Category NVARCHAR(50) = NULL,
    @PaymentCode NVARCHAR(50) = NULL,
    @Status NVARCHAR(20) = NULL
AS
BEGIN
    IF NOT EXISTS (SELECT 1 FROM dbo.asst_StudentMaster WHERE StudentNumber = @StudentNumber)
        THROW 50001, N'Student not found.', 1;

    IF EXISTS (SELECT 1 FROM dbo.asst_StudentTerm
               WHERE StudentNumber = @StudentNumber AND AcademicYear = @AcademicYear AND Term = @Term)
        UPDATE dbo.asst_StudentTerm
        SET Class = ISNULL(@Class, Class),
            Stream = @Stream,
            Section = @Section,
            Category = @Category,
            PaymentCode = @PaymentCode,
            Status = ISNULL(@Status, Status),
            ModifiedDate = GETDATE()
        WHERE StudentNumber = @StudentNumber AND AcademicYear = @AcademicYear AND Term = @Term;
    ELSE
        INSERT INTO dbo.asst_StudentTerm
            (StudentNumber, AcademicYear, Term, Class, Stream, Section, Category, PaymentCode, Status,
             Term_Begin, ModifiedDate)
        VALUES
            (@StudentNumber, @AcademicYear, @Term, @Class, @Stream, @Section, @Category, @PaymentCode,
             ISNULL(@Status, N'Active'), CAST(GETDATE() AS DATE), GETDATE());
END
