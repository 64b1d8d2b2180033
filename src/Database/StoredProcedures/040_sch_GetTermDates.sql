-- The dates of one year's term.
CREATE OR ALTER PROCEDURE dbo.sch_GetTermDates
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT AcademicYear, Term, TermBegin, TermEnd, NextTermBegin
    FROM dbo.TermSettings
    WHERE AcademicYear = @AcademicYear AND Term = @Term;
END
