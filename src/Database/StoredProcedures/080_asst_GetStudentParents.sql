-- A student's parent links, whatever their status.
CREATE OR ALTER PROCEDURE dbo.asst_GetStudentParents
    @StudentNumber NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_ParentStudentRows @StudentNumber = @StudentNumber;
END
