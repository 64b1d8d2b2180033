-- A parent's own student requests still waiting for the school (PENDING links).
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentGetPendingStudentRequests
    @ParentId INT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_ParentStudentRows @ParentId = @ParentId, @Status = N'PENDING';
END
