-- Saves a term's teaching days and periods for one school level (SECONDARY when none is given) and
-- returns them as tt_GetSettings does. The teaching days are replaced. A period keeps its PeriodId
-- by number, since lessons point at it; a period left out is kept inactive.
CREATE OR ALTER PROCEDURE dbo.tt_SaveSettings
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(30),
    @SchoolLevel NVARCHAR(30) = NULL,
    @TeachingDaysJson NVARCHAR(MAX),
    @PeriodsJson NVARCHAR(MAX)
AS
BEGIN
    SET NOCOUNT ON;
    SET @SchoolLevel = ISNULL(@SchoolLevel, N'SECONDARY');

    DECLARE @Periods TABLE
    (
        PeriodNumber INT NOT NULL,
        PeriodName NVARCHAR(50) NOT NULL,
        StartTime TIME(0) NOT NULL,
        EndTime TIME(0) NOT NULL,
        IsBreak BIT NOT NULL
    );
    INSERT INTO @Periods (PeriodNumber, PeriodName, StartTime, EndTime, IsBreak)
    SELECT PeriodNumber, PeriodName, StartTime, EndTime, IsBreak
    FROM OPENJSON(@PeriodsJson)
    WITH (
        PeriodNumber INT '$.periodNumber',
        PeriodName NVARCHAR(50) '$.periodName',
        StartTime TIME(0) '$.startTime',
        EndTime TIME(0) '$.endTime',
        IsBreak BIT '$.isBreak'
    );

    BEGIN TRY
        BEGIN TRANSACTION;

        DELETE FROM dbo.tt_TeachingDay
        WHERE AcademicYear = @AcademicYear AND Term = @Term AND SchoolLevel = @SchoolLevel;

        INSERT INTO dbo.tt_TeachingDay (AcademicYear, Term, SchoolLevel, IsoDayOfWeek, IsTeachingDay)
        SELECT @AcademicYear, @Term, @SchoolLevel, IsoDayOfWeek, IsTeachingDay
        FROM OPENJSON(@TeachingDaysJson)
        WITH (
            IsoDayOfWeek INT '$.isoDayOfWeek',
            IsTeachingDay BIT '$.isTeachingDay'
        );

        UPDATE p
        SET PeriodName = n.PeriodName,
            StartTime = n.StartTime,
            EndTime = n.EndTime,
            IsBreak = n.IsBreak,
            IsActive = 1
        FROM dbo.tt_Period p
        INNER JOIN @Periods n ON n.PeriodNumber = p.PeriodNumber
        WHERE p.AcademicYear = @AcademicYear AND p.Term = @Term AND p.SchoolLevel = @SchoolLevel;

        UPDATE dbo.tt_Period
        SET IsActive = 0
        WHERE AcademicYear = @AcademicYear AND Term = @Term AND SchoolLevel = @SchoolLevel
          AND PeriodNumber NOT IN (SELECT PeriodNumber FROM @Periods);

        INSERT INTO dbo.tt_Period (AcademicYear, Term, SchoolLevel, PeriodNumber, PeriodName, StartTime, EndTime, IsBreak)
        SELECT @AcademicYear, @Term, @SchoolLevel, n.PeriodNumber, n.PeriodName, n.StartTime, n.EndTime, n.IsBreak
        FROM @Periods n
        WHERE NOT EXISTS (SELECT 1 FROM dbo.tt_Period p
                          WHERE p.AcademicYear = @AcademicYear AND p.Term = @Term
                            AND p.SchoolLevel = @SchoolLevel AND p.PeriodNumber = n.PeriodNumber);

        COMMIT TRANSACTION;
    END TRY
    BEGIN CATCH
        IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION;
        THROW;
    END CATCH

    EXEC dbo.tt_GetSettings @AcademicYear = @AcademicYear, @Term = @Term, @SchoolLevel = @SchoolLevel;
END
