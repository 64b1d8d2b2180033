-- The school rejects a PENDING online registration (REJECTED).
-- Returns Success = 1, no row when the parent is not PENDING.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentReject
    @ParentId INT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_ChangeParentStatus @ParentId = @ParentId, @FromStatus = N'PENDING', @ToStatus = N'REJECTED';
END
