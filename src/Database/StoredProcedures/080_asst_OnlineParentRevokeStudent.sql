-- The school revokes a parent's access to a student: the APPROVED link becomes REVOKED.
-- Returns Success = 1, no row when the link is not APPROVED.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentRevokeStudent
    @ParentStudentId INT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_ChangeParentStudentStatus @ParentStudentId = @ParentStudentId,
        @FromStatus = N'APPROVED', @ToStatus = N'REVOKED';
END
