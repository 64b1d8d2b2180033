-- The term roster: the term rows of @AcademicYear/@Term with the students' master details, filtered
-- by class, stream, category and term status when given, and by @Search on number and names.
CREATE OR ALTER PROCEDURE dbo.asst_LoadStudentsTerm
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @ClassName NVARCHAR(50),
    @Stream NVARCHAR(50),
    @Category NVARCHAR(50),
    @Search NVARCHAR(100),
    @Status NVARCHAR(20)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT
        t.StudentTermId,
        t.StudentNumber,
        m.FirstName,
        m.LastName,
        m.OtherName,
        m.Gender,
        m.LIN,
        m.DefaultHouse,
        t.AcademicYear,
        t.Term,
        t.Class AS ClassName,
        t.Stream,
        t.Section,
        t.Category,
        t.PaymentCode,
        t.Status,
        t.ModifiedDate
    FROM dbo.asst_StudentTerm t
    INNER JOIN dbo.asst_StudentMaster m ON m.StudentNumber = t.StudentNumber
    WHERE t.AcademicYear = @AcademicYear
      AND t.Term = @Term
      AND (@ClassName IS NULL OR t.Class = @ClassName)
      AND (@Stream IS NULL OR t.Stream = @Stream)
      AND (@Category IS NULL OR t.Category = @Category)
      AND (@Status IS NULL OR t.Status = @Status)
      AND (@Search IS NULL
           OR t.StudentNumber LIKE N'%' + @Search + N'%'
           OR m.FirstName LIKE N'%' + @Search + N'%'
           OR m.LastName LIKE N'%' + @Search + N'%'
           OR m.OtherName LIKE N'%' + @Search + N'%')
    ORDER BY t.Class, t.Stream, m.LastName, m.FirstName;
END
