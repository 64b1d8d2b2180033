-- One comment text by id, active or not.
CREATE OR ALTER PROCEDURE dbo.asstsp_GetCommentById
    @CommentTextId INT
AS
BEGIN
    SET NOCOUNT ON;

    SELECT CommentTextId, CommentDescriptorId, CommentText, MinMark, MaxMark, IsActive, CreatedDate, ModifiedDate
    FROM dbo.asst_CommentText
    WHERE CommentTextId = @CommentTextId;
END
