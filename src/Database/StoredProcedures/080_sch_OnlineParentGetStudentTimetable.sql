-- A student term's timetable: the lessons of its class (and of its stream, category and section,
-- or of the whole class) that the term's teachers planned for one week (dbo.tt_ListWeekLessons),
-- by day (Monday = 1) and time. The week is the one holding today, or, outside the term's dates
-- (TermSettings), the term's first or last week. TimetableId is the lesson's id and LessonType the
-- type of the teacher's allocation.
CREATE OR ALTER PROCEDURE dbo.sch_OnlineParentGetStudentTimetable
    @StudentTermId INT
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @AcademicYear NVARCHAR(20), @Term NVARCHAR(20), @Class NVARCHAR(50), @Stream NVARCHAR(50),
            @Section NVARCHAR(50), @Category NVARCHAR(50), @Day DATE = CAST(GETDATE() AS DATE), @WeekStart DATE;
    SELECT @AcademicYear = AcademicYear, @Term = Term, @Class = Class, @Stream = Stream, @Section = Section,
           @Category = Category
    FROM dbo.asst_StudentTerm
    WHERE StudentTermId = @StudentTermId;

    SELECT @Day = CASE WHEN @Day < TermBegin THEN TermBegin WHEN @Day > TermEnd THEN TermEnd ELSE @Day END
    FROM dbo.TermSettings
    WHERE AcademicYear = @AcademicYear AND Term = @Term AND TermBegin IS NOT NULL AND TermEnd IS NOT NULL;
    SET @WeekStart = DATEADD(DAY, -(DATEDIFF(DAY, CAST('19000101' AS DATE), @Day) % 7), @Day);

    CREATE TABLE #Lessons
    (
        LessonId INT NOT NULL,
        LessonDate DATE NOT NULL,
        IsoDayOfWeek INT NOT NULL,
        PeriodId INT NOT NULL,
        PeriodNumber INT NOT NULL,
        PeriodName NVARCHAR(50) NULL,
        StartTime TIME(0) NULL,
        EndTime TIME(0) NULL,
        StaffAllocationId INT NOT NULL,
        SubjectCode NVARCHAR(50) NULL,
        ClassName NVARCHAR(100) NULL,
        Stream NVARCHAR(100) NULL,
        Category NVARCHAR(100) NULL,
        Section NVARCHAR(100) NULL,
        StaffTermlyId INT NULL,
        StaffId INT NULL,
        StaffNumber NVARCHAR(30) NULL,
        TeacherName NVARCHAR(400) NULL,
        RoomId INT NULL,
        RoomCode NVARCHAR(30) NULL,
        RoomName NVARCHAR(100) NULL,
        IsLocked BIT NULL,
        Remarks NVARCHAR(500) NULL
    );
    IF @Class IS NOT NULL
        INSERT INTO #Lessons
        EXEC dbo.tt_ListWeekLessons @WeekStart = @WeekStart, @AcademicYear = @AcademicYear, @Term = @Term,
             @ClassName = @Class, @Stream = @Stream, @Category = @Category, @Section = @Section;

    SELECT l.LessonId AS TimetableId, @AcademicYear AS AcademicYear, @Term AS Term, @Class AS Class,
           @Stream AS Stream, @Section AS Section, @Category AS Category, l.IsoDayOfWeek AS DayOfWeek,
           l.PeriodNumber, l.PeriodName, l.StartTime, l.EndTime, l.SubjectCode, l.RoomName AS Room,
           a.AllocationType AS LessonType
    FROM #Lessons l
    INNER JOIN dbo.sft_StaffAllocation a ON a.StaffAllocationId = l.StaffAllocationId
    ORDER BY l.IsoDayOfWeek, l.StartTime, l.PeriodNumber, l.LessonId;
END
