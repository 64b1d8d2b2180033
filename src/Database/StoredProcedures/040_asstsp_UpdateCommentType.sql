-- Renames a comment type or changes its active flag; returns the number of rows changed.
CREATE OR ALTER PROCEDURE dbo.asstsp_UpdateCommentType
    @CommentTypeId INT,
    @CommentType NVARCHAR(50),
    @IsActive BIT
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE dbo.asst_CommentType
    SET CommentType = @CommentType,
        IsActive = @IsActive,
        ModifiedDate = GETDATE()
    WHERE CommentTypeId = @CommentTypeId;

    SELECT @@ROWCOUNT AS RowsAffected;
END
