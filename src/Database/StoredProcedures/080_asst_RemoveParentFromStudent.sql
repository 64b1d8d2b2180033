-- The office removes a parent from a student: the APPROVED link becomes REMOVED
-- (asst_RestoreParentStudent undoes it).
-- Returns Success = 1, no row when the link is not APPROVED.
CREATE OR ALTER PROCEDURE dbo.asst_RemoveParentFromStudent
    @ParentStudentId INT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_ChangeParentStudentStatus @ParentStudentId = @ParentStudentId,
        @FromStatus = N'APPROVED', @ToStatus = N'REMOVED';
END
