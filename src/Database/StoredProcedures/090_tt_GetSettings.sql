-- A term's timetable settings for one school level (SECONDARY when none is given): the teaching
-- days, then the active periods of the day.
CREATE OR ALTER PROCEDURE dbo.tt_GetSettings
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(30),
    @SchoolLevel NVARCHAR(30) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SET @SchoolLevel = ISNULL(@SchoolLevel, N'SECONDARY');

    SELECT IsoDayOfWeek,
           CHOOSE(IsoDayOfWeek, N'Monday', N'Tuesday', N'Wednesday', N'Thursday', N'Friday', N'Saturday', N'Sunday') AS DayName,
           IsTeachingDay
    FROM dbo.tt_TeachingDay
    WHERE AcademicYear = @AcademicYear AND Term = @Term AND SchoolLevel = @SchoolLevel
    ORDER BY IsoDayOfWeek;

    SELECT PeriodId, PeriodNumber, PeriodName, StartTime, EndTime, IsBreak
    FROM dbo.tt_Period
    WHERE AcademicYear = @AcademicYear AND Term = @Term AND SchoolLevel = @SchoolLevel AND IsActive = 1
    ORDER BY PeriodNumber;
END
