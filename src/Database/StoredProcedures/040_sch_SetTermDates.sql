-- Sets the dates of a year's term: the begin and end of the term and the begin of the next one.
-- The term's row is updated, or added when the term has none yet.
CREATE OR ALTER PROCEDURE dbo.sch_SetTermDates
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @TermBegin DATETIME,
    @TermEnd DATETIME,
    @NextTermBegin DATETIME
AS
BEGIN
    IF EXISTS (SELECT 1 FROM dbo.TermSettings WHERE AcademicYear = @AcademicYear AND Term = @Term)
        UPDATE dbo.TermSettings
        SET TermBegin = @TermBegin,
            TermEnd = @TermEnd,
            NextTermBegin = @NextTermBegin,
            ModifiedDate = GETDATE()
        WHERE AcademicYear = @AcademicYear AND Term = @Term;
    ELSE
        INSERT INTO dbo.TermSettings (AcademicYear, Term, TermBegin, TermEnd, NextTermBegin, ModifiedDate)
        VALUES (@AcademicYear, @Term, @TermBegin, @TermEnd, @NextTermBegin, GETDATE());
END
