-- The days of a report period for a class: one row per student active in the term (of @Stream, or
-- of every stream when it is NULL or 'ALL') and per date from @FromDate to @ToDate. A public holiday
-- of the academic year shows 'Holiday', a Saturday or Sunday 'Weekend'; any other day shows the
-- student's recorded status for session @SessionNo (when several sessions count, the best of
-- Present, Late, Half Day, Excused, Absent), or 'Absent' when nothing is recorded. Present, Late and
-- Half Day count as present days; Absent, Excused and unrecorded days as absent days.
CREATE OR ALTER PROCEDURE dbo.rpt_GetAttendanceDays
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @ClassName NVARCHAR(50),
    @Stream NVARCHAR(50) = NULL,
    @FromDate DATE,
    @ToDate DATE,
    @SessionNo INT = NULL
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @Dates TABLE (AttendanceDate DATE NOT NULL PRIMARY KEY, DayType NVARCHAR(20) NULL);
    DECLARE @Day DATE = @FromDate;
    WHILE @Day <= @ToDate
    BEGIN
        INSERT INTO @Dates (AttendanceDate, DayType)
        SELECT @Day,
               CASE WHEN EXISTS (SELECT 1 FROM dbo.AttPublicHoliday h
                                 WHERE h.HolidayDate = @Day AND h.AcademicYear = @AcademicYear) THEN N'Holiday'
                    -- 1900-01-01 was a Monday: 5 and 6 are Saturday and Sunday, whatever DATEFIRST is
                    WHEN DATEDIFF(DAY, '19000101', @Day) % 7 >= 5 THEN N'Weekend'
               END;
        SET @Day = DATEADD(DAY, 1, @Day);
    END;

    SELECT
        d.StudentNumber, d.FirstName, d.LastName, d.OtherName, d.Stream, d.AttendanceDate,
        d.AttendanceStatus,
        CASE WHEN d.DayType IS NULL AND d.AttendanceStatus IN (N'Present', N'Late', N'Half Day') THEN 1 ELSE 0 END AS IsPresent,
        CASE WHEN d.DayType IS NULL AND d.AttendanceStatus NOT IN (N'Present', N'Late', N'Half Day') THEN 1 ELSE 0 END AS IsAbsent,
        CASE WHEN d.DayType = N'Holiday' THEN 1 ELSE 0 END AS IsHoliday,
        CASE WHEN d.DayType = N'Weekend' THEN 1 ELSE 0 END AS IsWeekend
    FROM (
        SELECT t.StudentNumber, m.FirstName, m.LastName, m.OtherName, t.Stream, dt.AttendanceDate, dt.DayType,
               COALESCE(dt.DayType, a.Status, N'Absent') AS AttendanceStatus
        FROM dbo.asst_StudentTerm t
        INNER JOIN dbo.asst_StudentMaster m ON m.StudentNumber = t.StudentNumber
        CROSS JOIN @Dates dt
        OUTER APPLY (SELECT TOP (1) s.Status
                     FROM dbo.AttStudentAttendance s
                     WHERE s.StudentNumber = t.StudentNumber
                       AND s.AcademicYear = t.AcademicYear
                       AND s.Term = t.Term
                       AND s.AttendanceDate = dt.AttendanceDate
                       AND (@SessionNo IS NULL OR s.Session = @SessionNo)
                     ORDER BY CASE s.Status WHEN N'Present' THEN 1 WHEN N'Late' THEN 2 WHEN N'Half Day' THEN 3
                                            WHEN N'Excused' THEN 4 ELSE 5 END, s.Session) a
        WHERE t.AcademicYear = @AcademicYear
          AND t.Term = @Term
          AND t.Class = @ClassName
          AND t.Status = N'Active'
          AND (@Stream IS NULL OR @Stream = N'ALL' OR t.Stream = @Stream)
    ) d
    ORDER BY d.LastName, d.FirstName, d.StudentNumber, d.AttendanceDate;
END
