-- Head-counts of the active term rows of a term: the total, per class, and per class and stream.
CREATE OR ALTER PROCEDURE dbo.asst_GetStudentDashboardStats
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Stream NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;

    CREATE TABLE #TermStudents (Class NVARCHAR(50) NOT NULL, Stream NVARCHAR(50) NOT NULL);

    INSERT INTO #TermStudents (Class, Stream)
    SELECT Class, ISNULL(Stream, N'')
    FROM dbo.asst_StudentTerm
    WHERE AcademicYear = @AcademicYear
      AND Term = @Term
      AND Status = N'Active'
      AND (@Class IS NULL OR Class = @Class)
      AND (@Stream IS NULL OR Stream = @Stream);

    SELECT COUNT(*) AS TotalStudents FROM #TermStudents;

    SELECT Class, COUNT(*) AS StudentCount
    FROM #TermStudents
    GROUP BY Class
    ORDER BY Class;

    SELECT Class, Stream, COUNT(*) AS StudentCount
    FROM #TermStudents
    GROUP BY Class, Stream
    ORDER BY Class, Stream;
END
