-- Turns the unprocessed punches scanned from @FromDate to the end of @ToDate into attendance:
-- 1. each punch without a student gets the student whose active map row has its device user id or
--    card;
-- 2. each punch falls in an active session: the first whose time window holds the punch time, else
--    the next to start that day (an early arrival), else the last to start (a punch after the
--    day's sessions); in session 0 when no active session has a window;
-- 3. the punches of a student on one day in one session make one 'Present' row in the student's
--    latest active term placement, with the first punch as TimeIn and the last (when later) as
--    TimeOut; an existing row for that day and session keeps its status unless it is 'Absent', and
--    its times widen to take in the punches;
-- 4. those punches are marked processed. Punches of unmapped or unplaced students stay unprocessed.
CREATE OR ALTER PROCEDURE dbo.spasst_ProcessBiometricAttendance
    @FromDate DATE,
    @ToDate DATE
AS
BEGIN
    SET NOCOUNT ON;
    SET XACT_ABORT ON;

    DECLARE @Punches TABLE
    (
        RawLogId BIGINT NOT NULL PRIMARY KEY,
        StudentNumber NVARCHAR(50) NOT NULL,
        AttendanceDate DATE NOT NULL,
        Session INT NOT NULL,
        ScanTime TIME NOT NULL
    );
    DECLARE @Days TABLE
    (
        StudentNumber NVARCHAR(50) NOT NULL,
        AttendanceDate DATE NOT NULL,
        Session INT NOT NULL,
        AcademicYear NVARCHAR(20) NOT NULL,
        Term NVARCHAR(20) NOT NULL,
        Class NVARCHAR(50) NOT NULL,
        Stream NVARCHAR(50) NULL,
        FirstTime TIME NOT NULL,
        LastTime TIME NOT NULL
    );

    BEGIN TRANSACTION;

    UPDATE l
    SET StudentNumber = m.StudentNumber
    FROM dbo.att_BiometricRawLog l
    INNER JOIN dbo.att_StudentBiometricMap m
        ON m.IsActive = 1 AND (m.DeviceUserId = l.DeviceUserId OR m.RFIDUID = l.RFIDUID)
    WHERE l.IsProcessed = 0
      AND l.StudentNumber IS NULL
      AND CAST(l.ScanDateTime AS DATE) BETWEEN @FromDate AND @ToDate;

    INSERT INTO @Punches (RawLogId, StudentNumber, AttendanceDate, Session, ScanTime)
    SELECT l.RawLogId, l.StudentNumber, CAST(l.ScanDateTime AS DATE), ISNULL(s.SessionNo, 0),
           CAST(l.ScanDateTime AS TIME)
    FROM dbo.att_BiometricRawLog l
    OUTER APPLY (SELECT TOP (1) x.SessionNo
                 FROM dbo.att_AttendanceSession x
                 WHERE x.IsActive = 1 AND x.StartTime IS NOT NULL AND x.EndTime IS NOT NULL
                 ORDER BY CASE WHEN x.EndTime > CAST(l.ScanDateTime AS TIME) THEN 0 ELSE 1 END,
                          CASE WHEN x.EndTime > CAST(l.ScanDateTime AS TIME) THEN x.StartTime END,
                          x.StartTime DESC, x.SessionNo) s
    WHERE l.IsProcessed = 0
      AND l.StudentNumber IS NOT NULL
      AND CAST(l.ScanDateTime AS DATE) BETWEEN @FromDate AND @ToDate;

    INSERT INTO @Days (StudentNumber, AttendanceDate, Session, AcademicYear, Term, Class, Stream, FirstTime, LastTime)
    SELECT p.StudentNumber, p.AttendanceDate, p.Session, t.AcademicYear, t.Term, t.Class, t.Stream,
           MIN(p.ScanTime), MAX(p.ScanTime)
    FROM @Punches p
    CROSS APPLY (SELECT TOP (1) st.AcademicYear, st.Term, st.Class, st.Stream
                 FROM dbo.asst_StudentTerm st
                 WHERE st.StudentNumber = p.StudentNumber AND st.Status = N'Active'
                 ORDER BY st.Term_Begin DESC, st.StudentTermId DESC) t
    GROUP BY p.StudentNumber, p.AttendanceDate, p.Session, t.AcademicYear, t.Term, t.Class, t.Stream;

    -- the times of an existing row widen the punches' span
    UPDATE d
    SET FirstTime = CASE WHEN a.TimeIn < d.FirstTime THEN a.TimeIn ELSE d.FirstTime END,
        LastTime = CASE WHEN a.TimeOut > d.LastTime THEN a.TimeOut
                        WHEN a.TimeIn > d.LastTime THEN a.TimeIn ELSE d.LastTime END
    FROM @Days d
    INNER JOIN dbo.AttStudentAttendance a
        ON a.StudentNumber = d.StudentNumber AND a.AttendanceDate = d.AttendanceDate AND a.Session = d.Session;

    UPDATE a
    SET Status = CASE WHEN a.Status = N'Absent' THEN N'Present' ELSE a.Status END,
        TimeIn = d.FirstTime,
        TimeOut = CASE WHEN d.LastTime > d.FirstTime THEN d.LastTime END
    FROM dbo.AttStudentAttendance a
    INNER JOIN @Days d
        ON d.StudentNumber = a.StudentNumber AND d.AttendanceDate = a.AttendanceDate AND d.Session = a.Session;

    INSERT INTO dbo.AttStudentAttendance
        (StudentNumber, AcademicYear, Term, Class, Stream, AttendanceDate, Session, Status, TimeIn, TimeOut, Remarks)
    SELECT d.StudentNumber, d.AcademicYear, d.Term, d.Class, d.Stream, d.AttendanceDate, d.Session, N'Present',
           d.FirstTime, CASE WHEN d.LastTime > d.FirstTime THEN d.LastTime END, N'Biometric'
    FROM @Days d
    WHERE NOT EXISTS (SELECT 1 FROM dbo.AttStudentAttendance a
                      WHERE a.StudentNumber = d.StudentNumber
                        AND a.AttendanceDate = d.AttendanceDate
                        AND a.Session = d.Session);

    UPDATE l
    SET IsProcessed = 1,
        ProcessedDate = GETDATE()
    FROM dbo.att_BiometricRawLog l
    INNER JOIN @Punches p ON p.RawLogId = l.RawLogId
    WHERE EXISTS (SELECT 1 FROM @Days d
                  WHERE d.StudentNumber = p.StudentNumber AND d.AttendanceDate = p.AttendanceDate
                    AND d.Session = p.Session);

    COMMIT TRANSACTION;
END
