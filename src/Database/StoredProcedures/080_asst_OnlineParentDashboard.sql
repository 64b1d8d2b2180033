-- An online parent's dashboard, seven result sets in this order:
-- 1 the parent (ACTIVE only; no row otherwise), 2 the students the parent reaches with their term
-- row, 3 the parent's pending student requests, 4 the current term (TermSettings), 5 that term's
-- summary (days in all, elapsed, remaining, until the start, progress, status and a message),
-- 6 the public holidays of that term (AttPublicHoliday: the term's academic year, within the term's
-- dates when it has them), 7 the announcements for parents that are current today.
-- The current term is the @AcademicYear/@Term one (a NULL one takes any): the term holding today,
-- else the next to begin, else the latest to have begun. A NULL @AcademicYear or @Term then takes
-- the current term's for the students.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentDashboard
    @ParentId INT,
    @AcademicYear NVARCHAR(20) = NULL,
    @Term NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @Today DATE = CAST(GETDATE() AS DATE), @TermId INT, @TermBegin DATE, @TermEnd DATE,
            @TotalDays INT, @Elapsed INT;
    SET @AcademicYear = NULLIF(LTRIM(RTRIM(@AcademicYear)), N'');
    SET @Term = NULLIF(LTRIM(RTRIM(@Term)), N'');

    SELECT TOP (1) @TermId = TermId
    FROM dbo.TermSettings
    WHERE (@AcademicYear IS NULL OR AcademicYear = @AcademicYear)
      AND (@Term IS NULL OR Term = @Term)
    ORDER BY CASE WHEN @Today BETWEEN TermBegin AND TermEnd THEN 0 WHEN TermBegin > @Today THEN 1 ELSE 2 END,
             CASE WHEN TermBegin IS NULL THEN 1 ELSE 0 END,
             ABS(DATEDIFF(DAY, @Today, TermBegin)), TermId DESC;

    SELECT @AcademicYear = ISNULL(@AcademicYear, AcademicYear), @Term = ISNULL(@Term, Term),
           @TermBegin = TermBegin, @TermEnd = TermEnd
    FROM dbo.TermSettings
    WHERE TermId = @TermId;
    SET @TotalDays = DATEDIFF(DAY, @TermBegin, @TermEnd) + 1;
    SET @Elapsed = CASE WHEN @Today < @TermBegin THEN 0 WHEN @Today > @TermEnd THEN @TotalDays
                        ELSE DATEDIFF(DAY, @TermBegin, @Today) + 1 END;

    EXEC dbo.asst_OnlineParentRows @ParentId = @ParentId, @Status = N'ACTIVE';
    EXEC dbo.asst_OnlineParentGetStudents @ParentId = @ParentId, @AcademicYear = @AcademicYear, @Term = @Term;
    EXEC dbo.asst_OnlineParentGetPendingStudentRequests @ParentId = @ParentId;

    SELECT TermId, AcademicYear, Term, TermBegin, TermEnd, NextTermBegin
    FROM dbo.TermSettings
    WHERE TermId = @TermId;

    SELECT AcademicYear, Term, TermBegin, TermEnd, NextTermBegin,
           @TotalDays AS TotalDays, @Elapsed AS DaysElapsed, @TotalDays - @Elapsed AS DaysRemaining,
           CASE WHEN @Today < @TermBegin THEN DATEDIFF(DAY, @Today, @TermBegin) ELSE 0 END AS DaysUntilStart,
           CAST(100.0 * @Elapsed / NULLIF(@TotalDays, 0) AS DECIMAL(5,2)) AS ProgressPercentage,
           CASE WHEN @TotalDays IS NULL THEN N'NOT_SET' WHEN @Today < @TermBegin THEN N'UPCOMING'
                WHEN @Today > @TermEnd THEN N'ENDED' ELSE N'IN_PROGRESS' END AS Status,
           CASE WHEN @TotalDays IS NULL THEN N'The term''s dates are not set.'
                WHEN @Today < @TermBegin THEN N'The term begins in '
                     + CAST(DATEDIFF(DAY, @Today, @TermBegin) AS NVARCHAR(10)) + N' days.'
                WHEN @Today > @TermEnd THEN N'The term has ended.'
                ELSE N'Day ' + CAST(@Elapsed AS NVARCHAR(10)) + N' of ' + CAST(@TotalDays AS NVARCHAR(10))
                     + N': ' + CAST(@TotalDays - @Elapsed AS NVARCHAR(10)) + N' days remaining.' END AS Message
    FROM dbo.TermSettings
    WHERE TermId = @TermId;

    SELECT h.HolidayId AS Id, h.HolidayName AS Title, h.Description, h.HolidayDate AS StartDate,
           h.HolidayDate AS EndDate, N'PUBLIC_HOLIDAY' AS Type
    FROM dbo.AttPublicHoliday h
    WHERE @TermId IS NOT NULL
      AND h.AcademicYear = @AcademicYear
      AND (@TotalDays IS NULL OR h.HolidayDate BETWEEN @TermBegin AND @TermEnd)
    ORDER BY h.HolidayDate, h.HolidayId;

    SELECT AnnouncementId, Title, Message, AnnouncementType, Priority, StartDate, EndDate, IsPinned,
           TargetAudience, AttachmentPath, CreatedDate
    FROM dbo.asst_Announcement
    WHERE CAST(StartDate AS DATE) <= @Today
      AND (EndDate IS NULL OR CAST(EndDate AS DATE) >= @Today)
      AND (TargetAudience IS NULL OR TargetAudience IN (N'ALL', N'PARENTS'))
    ORDER BY IsPinned DESC, StartDate DESC, AnnouncementId DESC;
END
