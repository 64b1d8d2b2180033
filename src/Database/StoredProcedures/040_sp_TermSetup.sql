-- The term dates of one academic year, or of every year when @AcademicYear is NULL, in year and
-- term order.
CREATE OR ALTER PROCEDURE dbo.sp_TermSetup
    @AcademicYear NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT AcademicYear, Term, TermBegin, TermEnd, NextTermBegin
    FROM dbo.TermSettings
    WHERE @AcademicYear IS NULL OR AcademicYear = @AcademicYear
    ORDER BY AcademicYear, Term;
END
