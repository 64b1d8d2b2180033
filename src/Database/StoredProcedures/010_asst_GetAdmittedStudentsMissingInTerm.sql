-- Active students with no row at all for the term (an excluded student has an inactive row and is
-- not missing).
CREATE OR ALTER PROCEDURE dbo.asst_GetAdmittedStudentsMissingInTerm
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT m.StudentId, m.StudentNumber, m.FirstName, m.LastName, m.OtherName, m.Gender,
           m.DefaultClass, m.DefaultStream, m.DefaultSection, m.DefaultHouse, m.Category, m.LIN,
           m.PaymentCode, m.Status, m.EntryDate, m.ModifiedDate
    FROM dbo.asst_StudentMaster m
    WHERE m.Status = N'Active'
      AND NOT EXISTS (SELECT 1 FROM dbo.asst_StudentTerm t
                      WHERE t.StudentNumber = m.StudentNumber
                        AND t.AcademicYear = @AcademicYear AND t.Term = @Term)
    ORDER BY m.DefaultClass, m.LastName, m.FirstName;
END
