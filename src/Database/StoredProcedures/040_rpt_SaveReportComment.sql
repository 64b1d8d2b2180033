-- Saves a report comment: the comment with the same year, term, class, stream, comment type, mark
-- range and condition gets the new text (and is active again); otherwise a comment is added. A NULL
-- stream scopes the comment to the whole class.
CREATE OR ALTER PROCEDURE dbo.rpt_SaveReportComment
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Stream NVARCHAR(50) = NULL,
    @CommentType NVARCHAR(50),
    @MinMark DECIMAL(18,2) = NULL,
    @MaxMark DECIMAL(18,2) = NULL,
    @ConditionType NVARCHAR(50) = NULL,
    @ConditionValue NVARCHAR(100) = NULL,
    @CommentText NVARCHAR(500)
AS
BEGIN
    UPDATE dbo.Comments
    SET CommentText = @CommentText,
        IsActive = 1,
        ModifiedDate = GETDATE()
    WHERE AcademicYear = @AcademicYear AND Term = @Term AND Class = @Class
      AND ISNULL(Stream, N'') = ISNULL(@Stream, N'')
      AND CommentType = @CommentType
      AND ISNULL(MinMark, -1) = ISNULL(@MinMark, -1)
      AND ISNULL(MaxMark, -1) = ISNULL(@MaxMark, -1)
      AND ISNULL(ConditionType, N'') = ISNULL(@ConditionType, N'')
      AND ISNULL(ConditionValue, N'') = ISNULL(@ConditionValue, N'');

    IF @@ROWCOUNT = 0
        INSERT INTO dbo.Comments
            (AcademicYear, Term, Class, Stream, CommentType, MinMark, MaxMark, ConditionType, ConditionValue,
             CommentText, IsActive, CreatedDate)
        VALUES
            (@AcademicYear, @Term, @Class, @Stream, @CommentType, @MinMark, @MaxMark, @ConditionType,
             @ConditionValue, @CommentText, 1, GETDATE());
END
