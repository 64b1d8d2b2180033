-- Comment descriptors (year, term, class and comment type of a set of comment texts), active or not,
-- filtered by each parameter that is not NULL.
CREATE OR ALTER PROCEDURE dbo.asstsp_GetCommentDescriptors
    @AcademicYear INT = NULL,
    @Term NVARCHAR(50) = NULL,
    @Class NVARCHAR(50) = NULL,
    @CommentType NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT CommentDescriptorId, AcademicYear, Term, Class, CommentType, IsActive, CreatedDate, ModifiedDate
    FROM dbo.asst_CommentDescriptor
    WHERE (@AcademicYear IS NULL OR AcademicYear = @AcademicYear)
      AND (@Term IS NULL OR Term = @Term)
      AND (@Class IS NULL OR Class = @Class)
      AND (@CommentType IS NULL OR CommentType = @CommentType)
    ORDER BY AcademicYear DESC, Term, Class, CommentType, CommentDescriptorId;
END
