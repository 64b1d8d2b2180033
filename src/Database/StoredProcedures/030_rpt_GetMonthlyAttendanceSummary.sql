-- Monthly summary: per student of the class, the month's present, absent, holiday and weekend days
-- (the days of rpt_GetMonthlyAttendanceReport), the month's day count, and present days as a
-- percentage of the school days (present + absent; 0 when there are none).
CREATE OR ALTER PROCEDURE dbo.rpt_GetMonthlyAttendanceSummary
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @ClassName NVARCHAR(50),
    @Stream NVARCHAR(50) = NULL,
    @DateInMonth DATE
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @Days dbo.AttendanceDayTVP;
    INSERT INTO @Days
    EXEC dbo.rpt_GetMonthlyAttendanceReport @AcademicYear, @Term, @ClassName, @Stream, @DateInMonth;

    SELECT StudentNumber, FirstName, LastName, OtherName, Stream,
           SUM(IsPresent) AS PresentDays,
           SUM(IsAbsent) AS AbsentDays,
           SUM(IsHoliday) AS HolidayDays,
           SUM(IsWeekend) AS WeekendDays,
           COUNT(*) AS TotalDays,
           CAST(CASE WHEN SUM(IsPresent + IsAbsent) > 0
                     THEN 100.0 * SUM(IsPresent) / SUM(IsPresent + IsAbsent) ELSE 0 END AS DECIMAL(5,2)) AS AttendancePercentage
    FROM @Days
    GROUP BY StudentNumber, FirstName, LastName, OtherName, Stream
    ORDER BY LastName, FirstName, StudentNumber;
END
