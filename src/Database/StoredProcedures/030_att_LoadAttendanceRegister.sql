-- The attendance register: the students active in the term (filtered by class, stream, section,
-- category and student number when given), each with the attendance rows of the term on
-- @AttendanceDate for session @SessionNo (any date / any session when NULL). A student with no
-- such row is listed once with a NULL status, the requested date and session (0 for any session).
-- The second result set is the number of rows of the first.
CREATE OR ALTER PROCEDURE dbo.att_LoadAttendanceRegister
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50) = NULL,
    @Stream NVARCHAR(50) = NULL,
    @Section NVARCHAR(50) = NULL,
    @Category NVARCHAR(50) = NULL,
    @AttendanceDate DATE = NULL,
    @SessionNo INT = NULL,
    @StudentNumber NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT
        ROW_NUMBER() OVER (ORDER BY t.Class, t.Stream, m.LastName, m.FirstName, t.StudentNumber,
                                    a.AttendanceDate, a.Session) AS RowNum,
        t.StudentNumber,
        m.FirstName,
        m.LastName,
        m.OtherName,
        m.Gender,
        t.AcademicYear,
        t.Term,
        t.Class,
        t.Stream,
        t.Section,
        t.Category,
        ISNULL(a.Session, ISNULL(@SessionNo, 0)) AS SessionNo,
        a.Status,
        ISNULL(a.AttendanceDate, @AttendanceDate) AS AttendanceDate
    FROM dbo.asst_StudentTerm t
    INNER JOIN dbo.asst_StudentMaster m ON m.StudentNumber = t.StudentNumber
    LEFT JOIN dbo.AttStudentAttendance a
        ON a.StudentNumber = t.StudentNumber
       AND a.AcademicYear = t.AcademicYear
       AND a.Term = t.Term
       AND (@AttendanceDate IS NULL OR a.AttendanceDate = @AttendanceDate)
       AND (@SessionNo IS NULL OR a.Session = @SessionNo)
    WHERE t.AcademicYear = @AcademicYear
      AND t.Term = @Term
      AND t.Status = N'Active'
      AND (@Class IS NULL OR t.Class = @Class)
      AND (@Stream IS NULL OR t.Stream = @Stream)
      AND (@Section IS NULL OR t.Section = @Section)
      AND (@Category IS NULL OR t.Category = @Category)
      AND (@StudentNumber IS NULL OR t.StudentNumber = @StudentNumber)
    ORDER BY RowNum;

    SELECT @@ROWCOUNT AS TotalCount;
END
