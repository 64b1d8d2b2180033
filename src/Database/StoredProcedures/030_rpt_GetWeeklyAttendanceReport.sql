-- Weekly report for the Monday-to-Sunday week holding @DateInWeek, in four result sets: each
-- student's status on each day (see rpt_GetAttendanceDays); per student the week's present, absent,
-- holiday and weekend days; per day the number of students in each; and the week's totals.
CREATE OR ALTER PROCEDURE dbo.rpt_GetWeeklyAttendanceReport
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @ClassName NVARCHAR(50),
    @Stream NVARCHAR(50) = NULL,
    @DateInWeek DATE
AS
BEGIN
    SET NOCOUNT ON;

    -- 1900-01-01 was a Monday
    DECLARE @FromDate DATE = DATEADD(DAY, -(DATEDIFF(DAY, '19000101', @DateInWeek) % 7), @DateInWeek);
    DECLARE @ToDate DATE = DATEADD(DAY, 6, @FromDate);
    DECLARE @Days dbo.AttendanceDayTVP;

    INSERT INTO @Days
    EXEC dbo.rpt_GetAttendanceDays
        @AcademicYear = @AcademicYear, @Term = @Term, @ClassName = @ClassName, @Stream = @Stream,
        @FromDate = @FromDate, @ToDate = @ToDate;

    SELECT StudentNumber, FirstName, LastName, OtherName, Stream, AttendanceDate, AttendanceStatus
    FROM @Days
    ORDER BY LastName, FirstName, StudentNumber, AttendanceDate;

    SELECT StudentNumber, FirstName, LastName, OtherName, Stream,
           SUM(IsPresent) AS PresentCount,
           SUM(IsAbsent) AS AbsentCount,
           SUM(IsHoliday) AS HolidayCount,
           SUM(IsWeekend) AS WeekendCount,
           COUNT(*) AS TotalDays
    FROM @Days
    GROUP BY StudentNumber, FirstName, LastName, OtherName, Stream
    ORDER BY LastName, FirstName, StudentNumber;

    SELECT AttendanceDate,
           DATENAME(WEEKDAY, AttendanceDate) AS DayName,
           SUM(IsPresent) AS PresentCount,
           SUM(IsAbsent) AS AbsentCount,
           SUM(IsHoliday) AS HolidayCount,
           SUM(IsWeekend) AS WeekendCount,
           COUNT(*) AS TotalStudents
    FROM @Days
    GROUP BY AttendanceDate
    ORDER BY AttendanceDate;

    SELECT COUNT(DISTINCT StudentNumber) AS TotalStudents,
           ISNULL(SUM(IsPresent), 0) AS TotalPresent,
           ISNULL(SUM(IsAbsent), 0) AS TotalAbsent,
           ISNULL(SUM(IsHoliday), 0) AS TotalHoliday,
           ISNULL(SUM(IsWeekend), 0) AS TotalWeekend,
           COUNT(*) AS TotalRecords,
           DATEDIFF(DAY, @FromDate, @ToDate) + 1 AS TotalDays
    FROM @Days;
END
