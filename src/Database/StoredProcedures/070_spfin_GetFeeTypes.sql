-- Every fee type, active or not, by name.
CREATE OR ALTER PROCEDURE dbo.spfin_GetFeeTypes
AS
BEGIN
    SET NOCOUNT ON;

    SELECT FeeTypeId, FeeCode, FeeName, Description, IsOptional, IsActive
    FROM dbo.fin_FeeType
    ORDER BY FeeName, FeeTypeId;
END
