-- The office deactivates an ACTIVE parent (INACTIVE); asst_RestoreParent undoes it.
-- Returns Success = 1, no row when the parent is not ACTIVE.
CREATE OR ALTER PROCEDURE dbo.asst_DeactivateParent
    @ParentId INT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_ChangeParentStatus @ParentId = @ParentId, @FromStatus = N'ACTIVE', @ToStatus = N'INACTIVE';
END
