-- The report-card header: the active students of a class's term with their term placement and
-- master details, narrowed to a stream and a category when they are not NULL.
CREATE OR ALTER PROCEDURE dbo.rpt_ReportCard_Header
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Stream NVARCHAR(50) = NULL,
    @Category NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT t.StudentTermId, t.StudentNumber, m.FirstName, m.LastName, m.OtherName, m.DefaultHouse,
        t.PaymentCode, t.Class, t.Stream, t.AcademicYear, t.Term, t.Category
    FROM dbo.asst_StudentTerm t
    INNER JOIN dbo.asst_StudentMaster m ON m.StudentNumber = t.StudentNumber
    WHERE t.AcademicYear = @AcademicYear
      AND t.Term = @Term
      AND t.Class = @Class
      AND (@Stream IS NULL OR t.Stream = @Stream)
      AND (@Category IS NULL OR t.Category = @Category)
      AND t.Status = N'Active'
    ORDER BY t.Stream, m.LastName, m.FirstName, t.StudentNumber;
END
