-- A parent's student links, whatever their status.
CREATE OR ALTER PROCEDURE dbo.asst_GetParentStudents
    @ParentId INT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_ParentStudentRows @ParentId = @ParentId;
END
