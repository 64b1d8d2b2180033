-- Sets the discount of a student term (replacing an earlier one) and returns 1; returns 0 when the
-- student term is unknown.
CREATE OR ALTER PROCEDURE dbo.spfin_SaveStudentFeeDiscount
    @StudentTermId INT,
    @StudentNumber NVARCHAR(50),
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Section NVARCHAR(50) = NULL,
    @Amount DECIMAL(18,2),
    @Reason NVARCHAR(500) = NULL,
    @Username NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    IF NOT EXISTS (SELECT 1 FROM dbo.asst_StudentTerm WHERE StudentTermId = @StudentTermId)
    BEGIN
        SELECT CAST(0 AS BIT) AS Saved;
        RETURN;
    END

    IF EXISTS (SELECT 1 FROM dbo.fin_StudentDiscount WHERE StudentTermId = @StudentTermId)
        UPDATE dbo.fin_StudentDiscount
        SET Amount = @Amount,
            Reason = @Reason,
            CreatedBy = ISNULL(@Username, CreatedBy),
            ModifiedDate = GETDATE()
        WHERE StudentTermId = @StudentTermId;
    ELSE
        INSERT INTO dbo.fin_StudentDiscount (StudentTermId, Amount, Reason, CreatedBy)
        VALUES (@StudentTermId, @Amount, @Reason, @Username);

    SELECT CAST(1 AS BIT) AS Saved;
END
