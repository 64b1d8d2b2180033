-- The @Top most recently posted payments with their students.
CREATE OR ALTER PROCEDURE dbo.spfin_GetLatestPayments
    @Top INT = 10
AS
BEGIN
    SET NOCOUNT ON;

    SELECT TOP (@Top)
           p.ReceiptNumber, p.PaymentDate, p.StudentTermId, b.StudentNumber, b.StudentName, b.ClassName,
           p.Amount AS AmountPaid, p.PaymentMethod, p.ReceivedBy
    FROM dbo.fin_Payment p
    INNER JOIN dbo.fin_vStudentTermBalance b ON b.StudentTermId = p.StudentTermId
    ORDER BY p.PaymentId DESC;
END
