-- A student's payments in the year and term, oldest first.
CREATE OR ALTER PROCEDURE dbo.spfin_GetStudentPayments
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @StudentNumber NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT p.PaymentId, p.ReceiptNumber, p.PaymentDate, p.PaymentMethod, p.ReferenceNumber, p.Amount,
           p.PaymentType, p.Remarks
    FROM dbo.fin_Payment p
    INNER JOIN dbo.asst_StudentTerm t ON t.StudentTermId = p.StudentTermId
    WHERE t.AcademicYear = @AcademicYear
      AND t.Term = @Term
      AND t.StudentNumber = @StudentNumber
    ORDER BY p.PaymentDate, p.PaymentId;
END
