-- The optional-subject grid of a class in a term: one row per active student (narrowed by stream
-- and category when given) with the subjects chosen, the class's compulsory subjects and the
-- optional subjects not yet chosen, as comma-separated codes.
CREATE OR ALTER PROCEDURE dbo.asst_LoadOptionalSubjectsEntry
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Stream NVARCHAR(50) = NULL,
    @Category NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT CAST(ROW_NUMBER() OVER (ORDER BY m.LastName, m.FirstName, t.StudentNumber) AS INT) AS RowNum,
           t.StudentTermId, t.StudentNumber, m.FirstName, m.LastName, m.OtherName,
           (SELECT STRING_AGG(o.SubjectCode, N', ') WITHIN GROUP (ORDER BY o.SubjectCode)
            FROM dbo.asst_StudentOptionalSubject o WHERE o.StudentTermId = t.StudentTermId) AS SelectedOptionalSubjects,
           (SELECT STRING_AGG(c.SubjectCode, N', ') WITHIN GROUP (ORDER BY c.SubjectCode)
            FROM dbo.asst_ClassTermSubject c
            WHERE c.AcademicYear = t.AcademicYear AND c.Term = t.Term AND c.Class = t.Class AND c.IsCompulsory = 1) AS CompulsorySubjects,
           a.AvailableOptionalSubjects,
           (SELECT COUNT(*) FROM dbo.asst_StudentOptionalSubject o WHERE o.StudentTermId = t.StudentTermId) AS OptionalCount,
           a.AvailableOptionalCount
    FROM dbo.asst_StudentTerm t
    INNER JOIN dbo.asst_StudentMaster m ON m.StudentNumber = t.StudentNumber
    OUTER APPLY (SELECT STRING_AGG(c.SubjectCode, N', ') WITHIN GROUP (ORDER BY c.SubjectCode) AS AvailableOptionalSubjects,
                        COUNT(*) AS AvailableOptionalCount
                 FROM dbo.asst_ClassTermSubject c
                 WHERE c.AcademicYear = t.AcademicYear AND c.Term = t.Term AND c.Class = t.Class AND c.IsCompulsory = 0
                   AND NOT EXISTS (SELECT 1 FROM dbo.asst_StudentOptionalSubject o
                                   WHERE o.StudentTermId = t.StudentTermId AND o.SubjectCode = c.SubjectCode)) a
    WHERE t.AcademicYear = @AcademicYear AND t.Term = @Term AND t.Class = @Class AND t.Status = N'Active'
      AND (@Stream IS NULL OR t.Stream = @Stream)
      AND (@Category IS NULL OR t.Category = @Category)
    ORDER BY RowNum;
END
