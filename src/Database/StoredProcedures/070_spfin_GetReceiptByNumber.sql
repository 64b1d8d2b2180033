-- The receipt of one payment: amount, the balances before and after it, and the student.
CREATE OR ALTER PROCEDURE dbo.spfin_GetReceiptByNumber
    @ReceiptNumber NVARCHAR(30)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT p.ReceiptNumber, p.CreatedDate AS IssueDate, p.Amount AS AmountPaid, p.PreviousBalance, p.NewBalance,
           p.PaymentMethod, p.ReferenceNumber, p.ReceivedBy, p.VerificationCode,
           b.StudentNumber, b.StudentName AS StudentFullName, b.ClassName, b.Stream, b.PaymentCode
    FROM dbo.fin_Payment p
    INNER JOIN dbo.fin_vStudentTermBalance b ON b.StudentTermId = p.StudentTermId
    WHERE p.ReceiptNumber = @ReceiptNumber;
END
