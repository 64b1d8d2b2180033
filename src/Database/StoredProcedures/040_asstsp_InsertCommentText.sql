-- Adds a comment text (a mark range and its text) to a descriptor and returns its new id.
CREATE OR ALTER PROCEDURE dbo.asstsp_InsertCommentText
    @CommentDescriptorId INT,
    @CommentText NVARCHAR(500),
    @MinMark DECIMAL(18,2),
    @MaxMark DECIMAL(18,2),
    @IsActive BIT
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO dbo.asst_CommentText (CommentDescriptorId, CommentText, MinMark, MaxMark, IsActive, CreatedDate)
    VALUES (@CommentDescriptorId, @CommentText, @MinMark, @MaxMark, @IsActive, GETDATE());

    SELECT CAST(SCOPE_IDENTITY() AS INT) AS CommentTextId;
END
