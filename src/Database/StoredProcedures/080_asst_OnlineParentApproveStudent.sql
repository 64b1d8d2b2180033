-- The school approves a parent's student request: the PENDING link becomes APPROVED.
-- Returns Success = 1, no row when the link is not PENDING.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentApproveStudent
    @ParentStudentId INT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_ChangeParentStudentStatus @ParentStudentId = @ParentStudentId,
        @FromStatus = N'PENDING', @ToStatus = N'APPROVED';
END
