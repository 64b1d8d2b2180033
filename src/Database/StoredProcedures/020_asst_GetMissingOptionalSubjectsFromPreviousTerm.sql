-- Active students of a class in @TargetTerm (narrowed by stream and category when given) who chose an
-- optional subject in @SourceTerm of the same year that they have not chosen in @TargetTerm, with
-- both terms' choices as comma-separated codes. StudentTermId is the target term's row.
CREATE OR ALTER PROCEDURE dbo.asst_GetMissingOptionalSubjectsFromPreviousTerm
    @AcademicYear NVARCHAR(20),
    @SourceTerm NVARCHAR(20),
    @TargetTerm NVARCHAR(20),
    @ClassName NVARCHAR(50),
    @Stream NVARCHAR(50) = NULL,
    @Category NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT CAST(ROW_NUMBER() OVER (ORDER BY m.LastName, m.FirstName, t.StudentNumber) AS INT) AS RowNum,
           t.StudentTermId, m.StudentId, t.StudentNumber, m.FirstName, m.LastName, m.OtherName,
           t.Class, t.Stream, t.Category,
           (SELECT STRING_AGG(o.SubjectCode, N', ') WITHIN GROUP (ORDER BY o.SubjectCode)
            FROM dbo.asst_StudentOptionalSubject o WHERE o.StudentTermId = s.StudentTermId) AS TermOneOptionalSubjects,
           (SELECT STRING_AGG(o.SubjectCode, N', ') WITHIN GROUP (ORDER BY o.SubjectCode)
            FROM dbo.asst_StudentOptionalSubject o WHERE o.StudentTermId = t.StudentTermId) AS SelectedOptionalSubjects,
           s.Term AS SourceTerm, t.Term AS TargetTerm
    FROM dbo.asst_StudentTerm t
    INNER JOIN dbo.asst_StudentMaster m ON m.StudentNumber = t.StudentNumber
    INNER JOIN dbo.asst_StudentTerm s
        ON s.StudentNumber = t.StudentNumber AND s.AcademicYear = @AcademicYear AND s.Term = @SourceTerm
    WHERE t.AcademicYear = @AcademicYear AND t.Term = @TargetTerm AND t.Class = @ClassName AND t.Status = N'Active'
      AND (@Stream IS NULL OR t.Stream = @Stream)
      AND (@Category IS NULL OR t.Category = @Category)
      AND EXISTS (SELECT 1 FROM dbo.asst_StudentOptionalSubject so
                  WHERE so.StudentTermId = s.StudentTermId
                    AND NOT EXISTS (SELECT 1 FROM dbo.asst_StudentOptionalSubject o
                                    WHERE o.StudentTermId = t.StudentTermId AND o.SubjectCode = so.SubjectCode))
    ORDER BY RowNum;
END
