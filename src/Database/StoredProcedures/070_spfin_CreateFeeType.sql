-- Saves a fee type: without @FeeTypeId a new one is added, otherwise that one is updated. Returns
-- the saved row (none when @FeeTypeId names no fee type).
CREATE OR ALTER PROCEDURE dbo.spfin_CreateFeeType
    @FeeTypeId INT = NULL,
    @FeeCode NVARCHAR(50),
    @FeeName NVARCHAR(150),
    @Description NVARCHAR(500) = NULL,
    @IsOptional BIT = 0,
    @IsActive BIT = 1,
    @Username NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    IF @FeeTypeId IS NULL
    BEGIN
        INSERT INTO dbo.fin_FeeType (FeeCode, FeeName, Description, IsOptional, IsActive, CreatedBy)
        VALUES (@FeeCode, @FeeName, @Description, @IsOptional, @IsActive, NULLIF(@Username, N''));
        SET @FeeTypeId = SCOPE_IDENTITY();
    END
    ELSE
        UPDATE dbo.fin_FeeType
        SET FeeCode = @FeeCode,
            FeeName = @FeeName,
            Description = @Description,
            IsOptional = @IsOptional,
            IsActive = @IsActive,
            ModifiedBy = NULLIF(@Username, N''),
            ModifiedDate = GETDATE()
        WHERE FeeTypeId = @FeeTypeId;

    SELECT FeeTypeId, FeeCode, FeeName, Description, IsOptional, IsActive
    FROM dbo.fin_FeeType
    WHERE FeeTypeId = @FeeTypeId;
END
