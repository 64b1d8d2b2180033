-- Changes every field of one report comment, picked by id.
CREATE OR ALTER PROCEDURE dbo.rpt_UpdateReportComments
    @CommentId INT,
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
    SET AcademicYear = @AcademicYear,
        Term = @Term,
        Class = @Class,
        Stream = @Stream,
        CommentType = @CommentType,
        MinMark = @MinMark,
        MaxMark = @MaxMark,
        ConditionType = @ConditionType,
        ConditionValue = @ConditionValue,
        CommentText = @CommentText,
        ModifiedDate = GETDATE()
    WHERE Id = @CommentId;
END
