-- The office restores an INACTIVE parent: ACTIVE again.
-- Returns Success = 1, no row when the parent is not INACTIVE.
CREATE OR ALTER PROCEDURE dbo.asst_RestoreParent
    @ParentId INT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_ChangeParentStatus @ParentId = @ParentId, @FromStatus = N'INACTIVE', @ToStatus = N'ACTIVE';
END
