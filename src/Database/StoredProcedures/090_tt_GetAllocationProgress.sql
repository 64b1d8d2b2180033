-- How far a teacher's week covers each of the teacher's active timetabled allocations: the periods
-- a week should hold, the lessons the week holds and how many are still to place.
CREATE OR ALTER PROCEDURE dbo.tt_GetAllocationProgress
    @StaffTermlyId INT,
    @WeekStart DATE
AS
BEGIN
    SET NOCOUNT ON;

    SELECT a.StaffAllocationId, a.AllocationType, a.SubjectCode, a.ClassName, a.Stream, a.Category, a.Section,
           a.PeriodsPerWeek, COUNT(l.LessonId) AS ScheduledPeriods,
           CASE WHEN ISNULL(a.PeriodsPerWeek, 0) > COUNT(l.LessonId) THEN a.PeriodsPerWeek - COUNT(l.LessonId) ELSE 0 END AS RemainingPeriods,
           CAST(CASE WHEN COUNT(l.LessonId) >= ISNULL(a.PeriodsPerWeek, 0) THEN 1 ELSE 0 END AS BIT) AS IsComplete
    FROM dbo.sft_StaffAllocation a
    LEFT JOIN dbo.tt_Lesson l
        ON l.StaffAllocationId = a.StaffAllocationId
       AND l.LessonDate >= @WeekStart AND l.LessonDate < DATEADD(DAY, 7, @WeekStart)
    WHERE a.StaffTermlyId = @StaffTermlyId AND a.Status = N'ACTIVE' AND a.IsTimetabled = 1
    GROUP BY a.StaffAllocationId, a.AllocationType, a.SubjectCode, a.ClassName, a.Stream, a.Category, a.Section,
             a.PeriodsPerWeek, a.Priority
    ORDER BY a.Priority, a.ClassName, a.SubjectCode, a.StaffAllocationId;
END
