-- The school approves a PENDING online registration: the parent becomes ACTIVE and gets a
-- number.
-- Returns Success = 1, no row when the parent is not PENDING.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentApprove
    @ParentId INT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_ChangeParentStatus @ParentId = @ParentId, @FromStatus = N'PENDING', @ToStatus = N'ACTIVE';
END
