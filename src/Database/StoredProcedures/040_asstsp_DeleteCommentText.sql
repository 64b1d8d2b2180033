-- Deletes a comment text; returns the number of rows deleted.
CREATE OR ALTER PROCEDURE dbo.asstsp_DeleteCommentText
    @CommentTextId INT
AS
BEGIN
    SET NOCOUNT ON;

    DELETE FROM dbo.asst_CommentText WHERE CommentTextId = @CommentTextId;

    SELECT @@ROWCOUNT AS RowsAffected;
END
