-- Deletes a fee structure by marking it 'Deleted': it is no longer listed or used to generate
-- fees, and the student fees generated from it stay.
CREATE OR ALTER PROCEDURE dbo.spfin_DeleteFeeStructure
    @FeeStructureId INT
AS
BEGIN
    UPDATE dbo.fin_FeeStructure
    SET Status = N'Deleted',
        ModifiedDate = GETDATE()
    WHERE FeeStructureId = @FeeStructureId;
END
