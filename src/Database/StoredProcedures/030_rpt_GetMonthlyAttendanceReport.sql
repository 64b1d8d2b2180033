-- Monthly report: each student of the class with each day of the month holding @DateInMonth and
-- the day's status (see rpt_GetAttendanceDays).
CREATE OR ALTER PROCEDURE dbo.rpt_GetMonthlyAttendanceReport
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @ClassName NVARCHAR(50),
    @Stream NVARCHAR(50) = NULL,
    @DateInMonth DATE
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @FromDate DATE = DATEADD(DAY, 1 - DAY(@DateInMonth), @DateInMonth);
    DECLARE @ToDate DATE = EOMONTH(@DateInMonth);

    EXEC dbo.rpt_GetAttendanceDays
        @AcademicYear = @AcademicYear, @Term = @Term, @ClassName = @ClassName, @Stream = @Stream,
        @FromDate = @FromDate, @ToDate = @ToDate;
END
