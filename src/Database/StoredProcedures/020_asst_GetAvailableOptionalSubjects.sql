-- The optional subjects of @Class in the student term's year and term, with their names;
-- IsSelected marks those the student has chosen.
CREATE OR ALTER PROCEDURE dbo.asst_GetAvailableOptionalSubjects
    @StudentTermId INT,
    @Class NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT c.SubjectCode, s.SubjectName,
           CAST(CASE WHEN o.StudentTermId IS NULL THEN 0 ELSE 1 END AS BIT) AS IsSelected
    FROM dbo.asst_StudentTerm t
    INNER JOIN dbo.asst_ClassTermSubject c
        ON c.AcademicYear = t.AcademicYear AND c.Term = t.Term AND c.Class = @Class AND c.IsCompulsory = 0
    INNER JOIN dbo.asst_Subject s ON s.SubjectCode = c.SubjectCode
    LEFT JOIN dbo.asst_StudentOptionalSubject o ON o.StudentTermId = t.StudentTermId AND o.SubjectCode = c.SubjectCode
    WHERE t.StudentTermId = @StudentTermId
    ORDER BY s.SubjectName;
END
