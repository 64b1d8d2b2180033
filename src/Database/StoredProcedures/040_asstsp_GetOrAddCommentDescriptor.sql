-- The descriptor of a year/term/class/comment type for comments to be added to: an existing one is
-- reused (an active one first), else a new active one is created.
CREATE OR ALTER PROCEDURE dbo.asstsp_GetOrAddCommentDescriptor
    @AcademicYear INT,
    @Term NVARCHAR(50),
    @Class NVARCHAR(50),
    @CommentType NVARCHAR(50),
    @CommentDescriptorId INT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SET @CommentDescriptorId = NULL;

    SELECT TOP (1) @CommentDescriptorId = CommentDescriptorId
    FROM dbo.asst_CommentDescriptor
    WHERE AcademicYear = @AcademicYear AND Term = @Term AND Class = @Class AND CommentType = @CommentType
    ORDER BY IsActive DESC, CommentDescriptorId;

    IF @CommentDescriptorId IS NULL
    BEGIN
        INSERT INTO dbo.asst_CommentDescriptor (AcademicYear, Term, Class, CommentType, IsActive, CreatedDate)
        VALUES (@AcademicYear, @Term, @Class, @CommentType, 1, GETDATE());
        SET @CommentDescriptorId = CAST(SCOPE_IDENTITY() AS INT);
    END
END
