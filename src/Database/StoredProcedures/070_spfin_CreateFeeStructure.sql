-- Adds a fee structure (Section 'ALL' for every section of the class) and returns it.
CREATE OR ALTER PROCEDURE dbo.spfin_CreateFeeStructure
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

    INSERT INTO dbo.fin_FeeStructure
        (AcademicYear, Term, Class, Section, FeeTypeId, Description, Amount, DueDate, IsOptional, Status, CreatedBy)
    VALUES
        (@AcademicYear, @Term, @Class, @Section, @FeeTypeId, @Description, @Amount, @DueDate, @IsOptional, @Status, @Username);

    DECLARE @FeeStructureId INT = SCOPE_IDENTITY();
    EXEC dbo.spfin_GetFeeStructureById @FeeStructureId = @FeeStructureId;
END
