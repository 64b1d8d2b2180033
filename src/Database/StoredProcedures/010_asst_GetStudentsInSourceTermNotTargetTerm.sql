-- Active students active in @SourceTerm of the year who have no row at all in @TargetTerm, with
-- their source-term placement.
CREATE OR ALTER PROCEDURE dbo.asst_GetStudentsInSourceTermNotTargetTerm
    @AcademicYear NVARCHAR(20),
    @SourceTerm NVARCHAR(20),
    @TargetTerm NVARCHAR(20)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT m.StudentId, s.StudentTermId, m.StudentNumber, m.FirstName, m.LastName, m.OtherName,
           m.Gender, s.Class, s.Stream, s.Section, m.DefaultClass, m.DefaultStream, m.DefaultSection,
           m.DefaultHouse, s.Category, m.LIN, s.PaymentCode, s.Status, m.EntryDate, s.ModifiedDate
    FROM dbo.asst_StudentTerm s
    INNER JOIN dbo.asst_StudentMaster m ON m.StudentNumber = s.StudentNumber
    WHERE s.AcademicYear = @AcademicYear
      AND s.Term = @SourceTerm
      AND s.Status = N'Active'
      AND m.Status = N'Active'
      AND NOT EXISTS (SELECT 1 FROM dbo.asst_StudentTerm t
                      WHERE t.StudentNumber = s.StudentNumber
                        AND t.AcademicYear = @AcademicYear AND t.Term = @TargetTerm)
    ORDER BY s.Class, s.Stream, m.LastName, m.FirstName;
END
