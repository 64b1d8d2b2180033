-- The students of the photo grid: one row per active term row, with the term's year, term, class,
-- stream and category, filtered by each parameter that is given and by @Search on number and names.
CREATE OR ALTER PROCEDURE dbo.enr_GetStudentsForPhotoGrid
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Stream NVARCHAR(50),
    @Category NVARCHAR(50),
    @Search NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT m.StudentId, m.StudentNumber, m.FirstName, m.LastName, m.OtherName AS OtherNames, m.Gender,
           t.Class, t.Stream, t.Category, t.AcademicYear, t.Term
    FROM dbo.asst_StudentTerm t
    INNER JOIN dbo.asst_StudentMaster m ON m.StudentNumber = t.StudentNumber
    WHERE t.Status = N'Active'
      AND (@AcademicYear IS NULL OR t.AcademicYear = @AcademicYear)
      AND (@Term IS NULL OR t.Term = @Term)
      AND (@Class IS NULL OR t.Class = @Class)
      AND (@Stream IS NULL OR t.Stream = @Stream)
      AND (@Category IS NULL OR t.Category = @Category)
      AND (@Search IS NULL
           OR m.StudentNumber LIKE N'%' + @Search + N'%'
           OR m.FirstName LIKE N'%' + @Search + N'%'
           OR m.LastName LIKE N'%' + @Search + N'%'
           OR m.OtherName LIKE N'%' + @Search + N'%')
    ORDER BY t.AcademicYear DESC, t.Term, t.Class, t.Stream, m.LastName, m.FirstName;
END
