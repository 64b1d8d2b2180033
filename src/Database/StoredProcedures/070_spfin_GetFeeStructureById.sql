-- One fee structure with its fee type's name; none when it is unknown or deleted.
CREATE OR ALTER PROCEDURE dbo.spfin_GetFeeStructureById
    @FeeStructureId INT
AS
BEGIN
    SET NOCOUNT ON;

    EXEC dbo.spfin_GetAllFeeStructures @FeeStructureId = @FeeStructureId;
END
