-- Deletes a fee type. One that a fee structure uses cannot be deleted (the foreign key refuses it).
CREATE OR ALTER PROCEDURE dbo.spfin_DeleteFeeType
    @FeeTypeId INT
AS
BEGIN
    DELETE FROM dbo.fin_FeeType WHERE FeeTypeId = @FeeTypeId;
END
