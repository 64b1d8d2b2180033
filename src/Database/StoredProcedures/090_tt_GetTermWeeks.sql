-- The calendar weeks of a term: every Monday-started week from the one holding the term's first
-- day to the one holding its last day (TermSettings), numbered from 1. No term dates, no weeks.
CREATE OR ALTER PROCEDURE dbo.tt_GetTermWeeks
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(30)
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @TermBegin DATE, @TermEnd DATE;
    SELECT @TermBegin = TermBegin, @TermEnd = TermEnd
    FROM dbo.TermSettings
    WHERE AcademicYear = @AcademicYear AND Term = @Term;

    DECLARE @Weeks TABLE (WeekNumber INT NOT NULL, WeekStart DATE NOT NULL);
    DECLARE @WeekNumber INT = 1;
    DECLARE @WeekStart DATE = DATEADD(DAY, -(DATEDIFF(DAY, CAST('19000101' AS DATE), @TermBegin) % 7), @TermBegin);
    WHILE @WeekStart <= @TermEnd
    BEGIN
        INSERT INTO @Weeks (WeekNumber, WeekStart) VALUES (@WeekNumber, @WeekStart);
        SET @WeekNumber = @WeekNumber + 1;
        SET @WeekStart = DATEADD(DAY, 7, @WeekStart);
    END

    SELECT WeekNumber, WeekStart, DATEADD(DAY, 6, WeekStart) AS WeekEnd
    FROM @Weeks
    ORDER BY WeekNumber;
END
