-- Changes a comment text's text, range and active flag; returns the number of rows changed.
CREATE OR ALTER PROCEDURE dbo.asstsp_UpdateCommentText
    @CommentTextId INT,
    @CommentText NVARCHAR(500),
    @MinMark DECIMAL(18,2),
    @MaxMark DECIMAL(18,2),
    @IsActive BIT
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE dbo.asst_CommentText
    SET CommentText = @CommentText,
        MinMark = @MinMark,
        MaxMark = @MaxMark,
        IsActive = @IsActive,
        ModifiedDate = GETDATE()
    WHERE CommentTextId = @CommentTextId;

    SELECT @@ROWCOUNT AS RowsAffected;
END
