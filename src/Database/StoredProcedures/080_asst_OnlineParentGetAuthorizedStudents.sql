-- The students an active parent reaches: the parent's APPROVED links.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentGetAuthorizedStudents
    @ParentId INT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_ParentStudentRows @ParentId = @ParentId, @Status = N'APPROVED', @ParentStatus = N'ACTIVE';
END
