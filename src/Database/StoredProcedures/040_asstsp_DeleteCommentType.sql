-- Deletes a comment type and returns the number of rows deleted. A type that comment descriptors
-- still name is kept (0) unless @ForceDelete is 1; the descriptors keep the name either way.
CREATE OR ALTER PROCEDURE dbo.asstsp_DeleteCommentType
    @CommentTypeId INT,
    @ForceDelete BIT = 0
AS
BEGIN
    SET NOCOUNT ON;

    IF @ForceDelete = 0 AND EXISTS (
        SELECT 1
        FROM dbo.asst_CommentDescriptor d
        INNER JOIN dbo.asst_CommentType ct ON ct.CommentType = d.CommentType
        WHERE ct.CommentTypeId = @CommentTypeId)
    BEGIN
        SELECT 0 AS RowsAffected;
        RETURN;
    END

    DELETE FROM dbo.asst_CommentType WHERE CommentTypeId = @CommentTypeId;

    SELECT @@ROWCOUNT AS RowsAffected;
END
