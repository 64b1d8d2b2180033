-- The mark-entry grid of a subject for a class in a term: the marks grid of its active students,
-- limited to the components that take entered marks.
CREATE OR ALTER PROCEDURE dbo.asst_LoadSubjectsForMarkEntry
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Stream NVARCHAR(50) = NULL,
    @SubjectCode NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;

    EXEC dbo.asst_LoadStudentMarksGrid
        @AcademicYear = @AcademicYear, @Term = @Term, @Class = @Class, @Stream = @Stream,
        @SubjectCode = @SubjectCode, @Status = N'Active', @MarkEntryOnly = 1;
END
