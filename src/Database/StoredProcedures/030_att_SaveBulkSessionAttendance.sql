-- Saves one session's marks for a class on one date: each student of @Records gets exactly one
-- attendance row for (@AttendanceDate, @SessionNo), updated when it exists and added otherwise.
-- A NULL status saves 'Absent'; a NULL @Stream takes the student's stream in the term.
CREATE OR ALTER PROCEDURE dbo.att_SaveBulkSessionAttendance
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Stream NVARCHAR(50) = NULL,
    @AttendanceDate DATE,
    @SessionNo INT,
    @Records dbo.AttendanceSessionTVP READONLY
AS
BEGIN
    SET NOCOUNT ON;
    SET XACT_ABORT ON;

    BEGIN TRANSACTION;

    UPDATE a
    SET AcademicYear = @AcademicYear,
        Term = @Term,
        Class = @Class,
        Stream = ISNULL(@Stream, a.Stream),
        Status = ISNULL(r.Status, N'Absent')
    FROM dbo.AttStudentAttendance a
    INNER JOIN @Records r ON r.StudentNumber = a.StudentNumber
    WHERE a.AttendanceDate = @AttendanceDate
      AND a.Session = @SessionNo;

    INSERT INTO dbo.AttStudentAttendance
        (StudentNumber, AcademicYear, Term, Class, Stream, AttendanceDate, Session, Status)
    SELECT r.StudentNumber, @AcademicYear, @Term, @Class, ISNULL(@Stream, t.Stream), @AttendanceDate,
           @SessionNo, ISNULL(r.Status, N'Absent')
    FROM @Records r
    LEFT JOIN dbo.asst_StudentTerm t
        ON t.StudentNumber = r.StudentNumber AND t.AcademicYear = @AcademicYear AND t.Term = @Term
    WHERE NOT EXISTS (SELECT 1 FROM dbo.AttStudentAttendance a
                      WHERE a.StudentNumber = r.StudentNumber
                        AND a.AttendanceDate = @AttendanceDate
                        AND a.Session = @SessionNo);

    COMMIT TRANSACTION;
END
