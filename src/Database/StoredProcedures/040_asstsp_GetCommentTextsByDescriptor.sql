-- The comment texts of a descriptor, active or not, in mark order.
CREATE OR ALTER PROCEDURE dbo.asstsp_GetCommentTextsByDescriptor
    @CommentDescriptorId INT
AS
BEGIN
    SET NOCOUNT ON;

    SELECT CommentTextId, CommentDescriptorId, CommentText, MinMark, MaxMark, IsActive, CreatedDate, ModifiedDate
    FROM dbo.asst_CommentText
    WHERE CommentDescriptorId = @CommentDescriptorId
    ORDER BY MinMark, MaxMark, CommentTextId;
END
