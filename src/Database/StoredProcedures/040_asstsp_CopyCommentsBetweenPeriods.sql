-- Copies the comments of one year/term/class/comment type to another: the target gets a descriptor
-- (an existing one for the target keys is reused) and a copy of each active source text whose range
-- it does not hold yet. Returns the number of texts copied.
CREATE OR ALTER PROCEDURE dbo.asstsp_CopyCommentsBetweenPeriods
    @SourceAcademicYear INT,
    @SourceTerm NVARCHAR(50),
    @SourceClass NVARCHAR(50),
    @SourceCommentType NVARCHAR(50),
    @TargetAcademicYear INT,
    @TargetTerm NVARCHAR(50),
    @TargetClass NVARCHAR(50),
    @TargetCommentType NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @TargetId INT, @Copied INT = 0;

    IF NOT EXISTS (SELECT 1 FROM dbo.asst_CommentDescriptor
                   WHERE AcademicYear = @SourceAcademicYear AND Term = @SourceTerm AND Class = @SourceClass
                     AND CommentType = @SourceCommentType AND IsActive = 1)
    BEGIN
        SELECT @Copied AS CopiedCount;
        RETURN;
    END

    BEGIN TRANSACTION;

    EXEC dbo.asstsp_GetOrAddCommentDescriptor @TargetAcademicYear, @TargetTerm, @TargetClass, @TargetCommentType,
         @TargetId OUTPUT;

    INSERT INTO dbo.asst_CommentText (CommentDescriptorId, CommentText, MinMark, MaxMark, IsActive, CreatedDate)
    SELECT @TargetId, t.CommentText, t.MinMark, t.MaxMark, 1, GETDATE()
    FROM dbo.asst_CommentText t
    INNER JOIN dbo.asst_CommentDescriptor d ON d.CommentDescriptorId = t.CommentDescriptorId
    WHERE d.AcademicYear = @SourceAcademicYear AND d.Term = @SourceTerm AND d.Class = @SourceClass
      AND d.CommentType = @SourceCommentType AND d.IsActive = 1 AND t.IsActive = 1
      AND NOT EXISTS (SELECT 1 FROM dbo.asst_CommentText x
                      WHERE x.CommentDescriptorId = @TargetId AND x.MinMark = t.MinMark AND x.MaxMark = t.MaxMark);
    SET @Copied = @@ROWCOUNT;

    COMMIT TRANSACTION;

    SELECT @Copied AS CopiedCount;
END
