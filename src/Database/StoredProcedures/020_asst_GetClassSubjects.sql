-- The subjects configured for a class in a term, compulsory ones first.
CREATE OR ALTER PROCEDURE dbo.asst_GetClassSubjects
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT c.AcademicYear, c.Term, c.Class, c.SubjectCode, s.SubjectName, c.IsCompulsory, c.MaxStudents
    FROM dbo.asst_ClassTermSubject c
    INNER JOIN dbo.asst_Subject s ON s.SubjectCode = c.SubjectCode
    WHERE c.AcademicYear = @AcademicYear AND c.Term = @Term AND c.Class = @Class
    ORDER BY c.IsCompulsory DESC, c.SubjectCode;
END
