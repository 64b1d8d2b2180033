-- The lessons of the Monday-started week from @WeekStart, by day and time, with their period,
-- subject, class, teacher and room; narrowed to one teacher (@StaffTermlyId) or to one class of a
-- year and term. A lesson whose allocation has no Stream, Category or Section belongs to every
-- stream, category or section of its class. Shared by the teacher week, week blocks and class week.
CREATE OR ALTER PROCEDURE dbo.tt_ListWeekLessons
    @WeekStart DATE,
    @StaffTermlyId INT = NULL,
    @AcademicYear NVARCHAR(20) = NULL,
    @Term NVARCHAR(30) = NULL,
    @ClassName NVARCHAR(100) = NULL,
    @Stream NVARCHAR(100) = NULL,
    @Category NVARCHAR(100) = NULL,
    @Section NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT l.LessonId, l.LessonDate,
           DATEDIFF(DAY, CAST('19000101' AS DATE), l.LessonDate) % 7 + 1 AS IsoDayOfWeek,
           l.PeriodId, p.PeriodNumber, p.PeriodName, p.StartTime, p.EndTime,
           l.StaffAllocationId, a.SubjectCode, a.ClassName, a.Stream, a.Category, a.Section,
           a.StaffTermlyId, s.StaffId, s.StaffNumber,
           s.FirstName + ISNULL(N' ' + NULLIF(s.OtherName, N''), N'') + N' ' + s.LastName AS TeacherName,
           l.RoomId, r.RoomCode, r.RoomName, l.IsLocked, l.Remarks
    FROM dbo.tt_Lesson l
    INNER JOIN dbo.sft_StaffAllocation a ON a.StaffAllocationId = l.StaffAllocationId
    INNER JOIN dbo.sft_StaffTermly t ON t.StaffTermlyId = a.StaffTermlyId
    INNER JOIN dbo.sft_StaffMaster s ON s.StaffId = t.StaffId
    INNER JOIN dbo.tt_Period p ON p.PeriodId = l.PeriodId
    LEFT JOIN dbo.tt_Room r ON r.RoomId = l.RoomId
    WHERE l.LessonDate >= @WeekStart AND l.LessonDate < DATEADD(DAY, 7, @WeekStart)
      AND (@StaffTermlyId IS NULL OR a.StaffTermlyId = @StaffTermlyId)
      AND (@AcademicYear IS NULL OR t.AcademicYear = @AcademicYear)
      AND (@Term IS NULL OR t.Term = @Term)
      AND (@ClassName IS NULL OR a.ClassName = @ClassName)
      AND (@Stream IS NULL OR a.Stream IS NULL OR a.Stream = @Stream)
      AND (@Category IS NULL OR a.Category IS NULL OR a.Category = @Category)
      AND (@Section IS NULL OR a.Section IS NULL OR a.Section = @Section)
    ORDER BY l.LessonDate, p.StartTime, p.PeriodNumber, l.LessonId;
END
