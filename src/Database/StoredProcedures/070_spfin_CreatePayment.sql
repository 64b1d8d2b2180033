-- Posts a payment against a student term under the caller's receipt number, keeping the term's
-- outstanding balance before and after it and a verification code for the receipt. Returns the new
-- PaymentId. An unknown student term raises an error.
CREATE OR ALTER PROCEDURE dbo.spfin_CreatePayment
    @ReceiptNumber NVARCHAR(30),
    @StudentTermId INT,
    @PaymentDate DATE,
    @PaymentMethod NVARCHAR(50),
    @ReferenceNumber NVARCHAR(100) = NULL,
    @Amount DECIMAL(18,2),
    @PaymentType NVARCHAR(30),
    @Remarks NVARCHAR(500) = NULL,
    @Status NVARCHAR(20),
    @Username NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @PreviousBalance DECIMAL(18,2);
    SELECT @PreviousBalance = OutstandingBalance
    FROM dbo.fin_vStudentTermBalance
    WHERE StudentTermId = @StudentTermId;

    IF @PreviousBalance IS NULL
        THROW 50001, N'Student term not found.', 1;

    INSERT INTO dbo.fin_Payment
        (ReceiptNumber, StudentTermId, PaymentDate, PaymentMethod, ReferenceNumber, Amount, PaymentType, Remarks,
         Status, ReceivedBy, PreviousBalance, NewBalance, VerificationCode)
    VALUES
        (@ReceiptNumber, @StudentTermId, @PaymentDate, @PaymentMethod, @ReferenceNumber, @Amount, @PaymentType, @Remarks,
         @Status, @Username, @PreviousBalance, @PreviousBalance - @Amount,
         UPPER(LEFT(REPLACE(CONVERT(NVARCHAR(36), NEWID()), N'-', N''), 12)));

    SELECT CAST(SCOPE_IDENTITY() AS INT) AS PaymentId;
END
