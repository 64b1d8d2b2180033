-- Deletes a comment descriptor with its comment texts; returns the number of descriptors deleted.
CREATE OR ALTER PROCEDURE dbo.asstsp_DeleteCommentDescriptor
    @CommentDescriptorId INT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Deleted INT;

    BEGIN TRANSACTION;
    DELETE FROM dbo.asst_CommentText WHERE CommentDescriptorId = @CommentDescriptorId;
    DELETE FROM dbo.asst_CommentDescriptor WHERE CommentDescriptorId = @CommentDescriptorId;
    SET @Deleted = @@ROWCOUNT;
    COMMIT TRANSACTION;

    SELECT @Deleted AS RowsAffected;
END
