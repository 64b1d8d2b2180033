-- Adds one student to a term. An unknown student or one already active in the term raises an error
-- (the caller counts it as a failure); a student excluded from the term is taken back in.
CREATE OR ALTER PROCEDURE dbo.asst_AddStudentsToTerm
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Stream NVARCHAR(50),
    @StudentNumber NVARCHAR(50),
    @PaymentCode NVARCHAR(50) = NULL,
    @Category NVARCHAR(50) = NULL,
    @Section NVARCHAR(50) = NULL,
    @Status NVARCHAR(20) = NULL
AS
BEGIN
    IF EXISTS (SELECT 1 FROM dbo.asst_StudentTerm
               WHERE StudentNumber = @StudentNumber AND AcademicYear = @AcademicYear AND Term = @Term
                 AND Status = N'Active')
        THROW 50002, N'The student is already in this term.', 1;

    SET @Status = ISNULL(@Status, N'Active');
    EXEC dbo.asst_UpsertStudentTerm
        @StudentNumber = @StudentNumber, @AcademicYear = @AcademicYear, @Term = @Term, @Class = @Class,
        @Stream = @Stream, @Section = @Section, @Category = @Category, @PaymentCode = @PaymentCode,
        @Status = @Status;
END
