-- Changes a comment descriptor and returns the number of rows changed (0 for an unknown id).
CREATE OR ALTER PROCEDURE dbo.asstsp_UpdateCommentDescriptor
    @CommentDescriptorId INT,
    @AcademicYear INT,
    @Term NVARCHAR(50),
    @Class NVARCHAR(50),
    @CommentType NVARCHAR(50),
    @IsActive BIT
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE dbo.asst_CommentDescriptor
    SET AcademicYear = @AcademicYear,
        Term = @Term,
        Class = @Class,
        CommentType = @CommentType,
        IsActive = @IsActive,
        ModifiedDate = GETDATE()
    WHERE CommentDescriptorId = @CommentDescriptorId;

    SELECT @@ROWCOUNT AS RowsAffected;
END
