-- A parent withdraws one of the parent's own PENDING student requests: the link becomes CANCELLED.
-- Returns one row when it did, no row otherwise.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentCancelStudentRequest
    @ParentId INT,
    @ParentStudentId INT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_ChangeParentStudentStatus @ParentStudentId = @ParentStudentId, @FromStatus = N'PENDING',
        @ToStatus = N'CANCELLED', @ParentId = @ParentId;
END
