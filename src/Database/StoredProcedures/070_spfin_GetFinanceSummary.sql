-- Totals of all student terms of the year and term: expected, paid and outstanding.
CREATE OR ALTER PROCEDURE dbo.spfin_GetFinanceSummary
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT @AcademicYear AS AcademicYear, @Term AS Term,
           ISNULL(SUM(TotalExpected), 0) AS TotalExpected,
           ISNULL(SUM(TotalPaid), 0) AS TotalPaid,
           ISNULL(SUM(OutstandingBalance), 0) AS OutstandingBalance
    FROM dbo.fin_vStudentTermBalance
    WHERE AcademicYear = @AcademicYear
      AND Term = @Term;
END
