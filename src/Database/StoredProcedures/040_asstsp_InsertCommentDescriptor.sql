-- Adds a comment descriptor and returns its new id.
CREATE OR ALTER PROCEDURE dbo.asstsp_InsertCommentDescriptor
    @AcademicYear INT,
    @Term NVARCHAR(50),
    @Class NVARCHAR(50),
    @CommentType NVARCHAR(50),
    @IsActive BIT
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO dbo.asst_CommentDescriptor (AcademicYear, Term, Class, CommentType, IsActive, CreatedDate)
    VALUES (@AcademicYear, @Term, @Class, @CommentType, @IsActive, GETDATE());

    SELECT CAST(SCOPE_IDENTITY() AS INT) AS CommentDescriptorId;
END
