-- The lessons of one class in a week of a year and term, from every teacher. A NULL stream,
-- category or section leaves that filter open.
CREATE OR ALTER PROCEDURE dbo.tt_GetClassWeek
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(30),
    @WeekStart DATE,
    @ClassName NVARCHAR(100),
    @Stream NVARCHAR(100) = NULL,
    @Category NVARCHAR(100) = NULL,
    @Section NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    EXEC dbo.tt_ListWeekLessons
        @WeekStart = @WeekStart, @AcademicYear = @AcademicYear, @Term = @Term, @ClassName = @ClassName,
        @Stream = @Stream, @Category = @Category, @Section = @Section;
END
