-- A student term's attendance as the attendance area keeps it (AttStudentAttendance: one row per
-- student, date and session of the term), between @StartDate and @EndDate inclusive (NULL = open),
-- by date and session. Each row's period is its attendance session (number, name and times of
-- att_AttendanceSession), its check-in and check-out the times recorded; the table holds no
-- timetable lesson, subject or source, so TimetableId, SubjectCode and AttendanceSource are NULL.
CREATE OR ALTER PROCEDURE dbo.sch_OnlineParentGetStudentAttendance
    @StudentTermId INT,
    @StartDate DATE = NULL,
    @EndDate DATE = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT a.AttendanceId AS LessonAttendanceId, a.AttendanceDate, CAST(NULL AS INT) AS TimetableId,
           DATEDIFF(DAY, CAST('19000101' AS DATE), a.AttendanceDate) % 7 + 1 AS DayOfWeek,
           a.Session AS PeriodNumber, s.SessionName AS PeriodName, s.StartTime, s.EndTime,
           CAST(NULL AS NVARCHAR(50)) AS SubjectCode, a.Status, a.TimeIn AS CheckInTime,
           a.TimeOut AS CheckOutTime, CAST(NULL AS NVARCHAR(50)) AS AttendanceSource, a.Remarks
    FROM dbo.asst_StudentTerm t
    INNER JOIN dbo.AttStudentAttendance a
        ON a.StudentNumber = t.StudentNumber AND a.AcademicYear = t.AcademicYear AND a.Term = t.Term
    LEFT JOIN dbo.att_AttendanceSession s ON s.SessionNo = a.Session
    WHERE t.StudentTermId = @StudentTermId
      AND (@StartDate IS NULL OR a.AttendanceDate >= @StartDate)
      AND (@EndDate IS NULL OR a.AttendanceDate <= @EndDate)
    ORDER BY a.AttendanceDate, a.Session, a.AttendanceId;
END
