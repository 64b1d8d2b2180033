-- Adds a batch of comment texts to the descriptor of a year/term/class/comment type (reused, or
-- created when there is none). @Comments is a JSON array of comment texts with PascalCase keys
-- (MinMark, MaxMark, CommentText, IsActive; their ids and dates are not taken: each text gets the
-- descriptor and today's date). All texts are added or none; returns how many were added.
CREATE OR ALTER PROCEDURE dbo.asstsp_BulkInsertComments
    @AcademicYear INT,
    @Term NVARCHAR(50),
    @Class NVARCHAR(50),
    @CommentType NVARCHAR(50),
    @Comments NVARCHAR(MAX)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @DescriptorId INT, @Inserted INT;

    BEGIN TRANSACTION;

    EXEC dbo.asstsp_GetOrAddCommentDescriptor @AcademicYear, @Term, @Class, @CommentType, @DescriptorId OUTPUT;

    INSERT INTO dbo.asst_CommentText (CommentDescriptorId, CommentText, MinMark, MaxMark, IsActive, CreatedDate)
    SELECT @DescriptorId, c.CommentText, c.MinMark, c.MaxMark, c.IsActive, GETDATE()
    FROM OPENJSON(@Comments)
         WITH (MinMark DECIMAL(18,2), MaxMark DECIMAL(18,2), CommentText NVARCHAR(500), IsActive BIT) AS c;
    SET @Inserted = @@ROWCOUNT;

    COMMIT TRANSACTION;

    SELECT @Inserted AS InsertedCount;
END
