-- Daily report: each student of the class with the day's status (see rpt_GetAttendanceDays), for
-- session @SessionId or, when NULL, the day's sessions together.
CREATE OR ALTER PROCEDURE dbo.rpt_GetDailyAttendanceReport
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @ClassName NVARCHAR(50),
    @Stream NVARCHAR(50) = NULL,
    @AttendanceDate DATE,
    @SessionId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;

    EXEC dbo.rpt_GetAttendanceDays
        @AcademicYear = @AcademicYear, @Term = @Term, @ClassName = @ClassName, @Stream = @Stream,
        @FromDate = @AttendanceDate, @ToDate = @AttendanceDate, @SessionNo = @SessionId;
END
