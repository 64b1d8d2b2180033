-- The office restores a REMOVED link: it is APPROVED again.
-- Returns Success = 1, no row when the link is not REMOVED.
CREATE OR ALTER PROCEDURE dbo.asst_RestoreParentStudent
    @ParentStudentId INT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_ChangeParentStudentStatus @ParentStudentId = @ParentStudentId,
        @FromStatus = N'REMOVED', @ToStatus = N'APPROVED';
END
