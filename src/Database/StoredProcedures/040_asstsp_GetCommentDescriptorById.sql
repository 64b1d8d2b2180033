-- One comment descriptor by id, active or not.
CREATE OR ALTER PROCEDURE dbo.asstsp_GetCommentDescriptorById
    @CommentDescriptorId INT
AS
BEGIN
    SET NOCOUNT ON;

    SELECT CommentDescriptorId, AcademicYear, Term, Class, CommentType, IsActive, CreatedDate, ModifiedDate
    FROM dbo.asst_CommentDescriptor
    WHERE CommentDescriptorId = @CommentDescriptorId;
END
