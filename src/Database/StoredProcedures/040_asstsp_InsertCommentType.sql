-- Adds a comment type and returns its new id.
CREATE OR ALTER PROCEDURE dbo.asstsp_InsertCommentType
    @CommentType NVARCHAR(50),
    @IsActive BIT
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO dbo.asst_CommentType (CommentType, IsActive, CreatedDate)
    VALUES (@CommentType, @IsActive, GETDATE());

    SELECT CAST(SCOPE_IDENTITY() AS INT) AS CommentTypeId;
END
