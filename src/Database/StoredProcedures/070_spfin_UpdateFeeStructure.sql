-- Updates a fee structure that is not deleted and returns it; returns nothing when there is none.
-- Student fees already generated from it keep their amounts.
CREATE OR ALTER PROCEDURE dbo.spfin_UpdateFeeStructure
    @FeeStructureId INT,
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Section NVARCHAR(50) = N'ALL',
    @FeeTypeId INT,
    @Description NVARCHAR(500) = NULL,
    @Amount DECIMAL(18,2),
    @DueDate DATE = NULL,
    @IsOptional BIT = 0,
    @Status NVARCHAR(20) = N'Active',
    @Username NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE dbo.fin_FeeStructure
    SET AcademicYear = @AcademicYear,
        Term = @Term,
        Class = @Class,
        Section = @Section,
        FeeTypeId = @FeeTypeId,
        Description = @Description,
        Amount = @Amount,
        DueDate = @DueDate,
        IsOptional = @IsOptional,
        Status = @Status,
        ModifiedBy = @Username,
        ModifiedDate = GETDATE()
    WHERE FeeStructureId = @FeeStructureId
      AND Status <> N'Deleted';

    EXEC dbo.spfin_GetFeeStructureById @FeeStructureId = @FeeStructureId;
END
