-- Report comments, filtered by each parameter that is not NULL (by id alone when one comment is
-- read).
CREATE OR ALTER PROCEDURE dbo.rpt_GetReportComments
    @AcademicYear NVARCHAR(20) = NULL,
    @Term NVARCHAR(20) = NULL,
    @Class NVARCHAR(50) = NULL,
    @CommentId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT Id AS CommentId, AcademicYear, Term, Class, Stream, CommentType, MinMark, MaxMark,
        ConditionType, ConditionValue, CommentText, IsActive
    FROM dbo.Comments
    WHERE (@CommentId IS NULL OR Id = @CommentId)
      AND (@AcademicYear IS NULL OR AcademicYear = @AcademicYear)
      AND (@Term IS NULL OR Term = @Term)
      AND (@Class IS NULL OR Class = @Class)
    ORDER BY Class, Stream, CommentType, MinMark, Id;
END
