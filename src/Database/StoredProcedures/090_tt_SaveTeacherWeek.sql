-- Saves one teacher's week of lessons, or with @ValidateOnly = 1 only checks it and saves nothing.
-- The lessons sent replace the week: one with a LessonId edits that lesson, one without is added,
-- and the teacher's lessons of the week not sent are removed. Each lesson must use an active
-- allocation of the teacher, a date of the week, an active period of the teacher's term and an
-- active room or none; it must not meet another lesson of the teacher, a lesson of its class (other
-- than one of the same option group) or of its room, or the teacher's unavailability. A week with
-- a problem is not saved. The one row returned counts the lessons and problems, names the first
-- problem, and gives the week's version. With @ExpectedVersion (the Version tt_GetTeacherWeek
-- returned), a week changed since then returns no row; an unknown teacher returns none either.
CREATE OR ALTER PROCEDURE dbo.tt_SaveTeacherWeek
    @StaffTermlyId INT,
    @WeekStart DATE,
    @LessonsJson NVARCHAR(MAX),
    @Username NVARCHAR(100) = NULL,
    @ExpectedVersion BINARY(8) = NULL,
    @ValidateOnly BIT = 0
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @WeekEnd DATE = DATEADD(DAY, 6, @WeekStart);
    DECLARE @AcademicYear NVARCHAR(20), @Term NVARCHAR(30);
    SELECT @AcademicYear = AcademicYear, @Term = Term
    FROM dbo.sft_StaffTermly
    WHERE StaffTermlyId = @StaffTermlyId;

    DECLARE @Version BINARY(8) = ISNULL((SELECT RowVersion FROM dbo.tt_TeacherWeek
                                         WHERE StaffTermlyId = @StaffTermlyId AND WeekStart = @WeekStart),
                                        0x0000000000000000);
    DECLARE @Refused BIT =
        CASE WHEN @AcademicYear IS NULL OR @ExpectedVersion <> @Version THEN 1 ELSE 0 END;

    DECLARE @Lessons TABLE
    (
        Position INT NOT NULL,
        LessonId INT NULL,
        StaffAllocationId INT NULL,
        LessonDate DATE NULL,
        PeriodId INT NULL,
        RoomId INT NULL,
        IsLocked BIT NULL,
        Remarks NVARCHAR(500) NULL
    );
    INSERT INTO @Lessons (Position, LessonId, StaffAllocationId, LessonDate, PeriodId, RoomId, IsLocked, Remarks)
    SELECT CAST(j.[key] AS INT) + 1, l.LessonId, l.StaffAllocationId, l.LessonDate, l.PeriodId, l.RoomId, l.IsLocked, l.Remarks
    FROM OPENJSON(@LessonsJson) AS j
    CROSS APPLY OPENJSON(j.value)
    WITH (
        LessonId INT '$.lessonId',
        StaffAllocationId INT '$.staffAllocationId',
        LessonDate DATE '$.lessonDate',
        PeriodId INT '$.periodId',
        RoomId INT '$.roomId',
        IsLocked BIT '$.isLocked',
        Remarks NVARCHAR(500) '$.remarks'
    ) AS l;

    DECLARE @Problems TABLE (Position INT NOT NULL, Problem NVARCHAR(200) NOT NULL);

    INSERT INTO @Problems (Position, Problem)
    SELECT n.Position, N'the allocation is not an active allocation of this teacher.'
    FROM @Lessons n
    WHERE NOT EXISTS (SELECT 1 FROM dbo.sft_StaffAllocation a
                      WHERE a.StaffAllocationId = n.StaffAllocationId AND a.StaffTermlyId = @StaffTermlyId
                        AND a.Status = N'ACTIVE');

    INSERT INTO @Problems (Position, Problem)
    SELECT n.Position, N'the date is not in the week.'
    FROM @Lessons n
    WHERE n.LessonDate < @WeekStart OR n.LessonDate > @WeekEnd;

    INSERT INTO @Problems (Position, Problem)
    SELECT n.Position, N'the period is not an active period of the term.'
    FROM @Lessons n
    WHERE NOT EXISTS (SELECT 1 FROM dbo.tt_Period p
                      WHERE p.PeriodId = n.PeriodId AND p.IsActive = 1
                        AND p.AcademicYear = @AcademicYear AND p.Term = @Term);

    INSERT INTO @Problems (Position, Problem)
    SELECT n.Position, N'the room is not an active room.'
    FROM @Lessons n
    WHERE n.RoomId IS NOT NULL
      AND NOT EXISTS (SELECT 1 FROM dbo.tt_Room r WHERE r.RoomId = n.RoomId AND r.IsActive = 1);

    INSERT INTO @Problems (Position, Problem)
    SELECT n.Position, N'the lesson is not a lesson of this teacher''s week.'
    FROM @Lessons n
    WHERE n.LessonId IS NOT NULL
      AND NOT EXISTS (SELECT 1 FROM dbo.tt_Lesson l
                      INNER JOIN dbo.sft_StaffAllocation a ON a.StaffAllocationId = l.StaffAllocationId
                      WHERE l.LessonId = n.LessonId AND a.StaffTermlyId = @StaffTermlyId
                        AND l.LessonDate >= @WeekStart AND l.LessonDate <= @WeekEnd);

    INSERT INTO @Problems (Position, Problem)
    SELECT n.Position, N'the teacher already has a lesson in this period.'
    FROM @Lessons n
    WHERE EXISTS (SELECT 1 FROM @Lessons o
                  WHERE o.Position < n.Position AND o.LessonDate = n.LessonDate AND o.PeriodId = n.PeriodId);

    INSERT INTO @Problems (Position, Problem)
    SELECT n.Position, N'the room is taken in this period.'
    FROM @Lessons n
    WHERE n.RoomId IS NOT NULL
      AND EXISTS (SELECT 1 FROM dbo.tt_Lesson l
                  INNER JOIN dbo.sft_StaffAllocation a ON a.StaffAllocationId = l.StaffAllocationId
                  WHERE l.RoomId = n.RoomId AND l.LessonDate = n.LessonDate AND l.PeriodId = n.PeriodId
                    AND a.StaffTermlyId <> @StaffTermlyId);

    INSERT INTO @Problems (Position, Problem)
    SELECT n.Position, N'the class already has a lesson in this period.'
    FROM @Lessons n
    INNER JOIN dbo.sft_StaffAllocation na ON na.StaffAllocationId = n.StaffAllocationId
    WHERE EXISTS (SELECT 1 FROM dbo.tt_Lesson l
                  INNER JOIN dbo.sft_StaffAllocation a ON a.StaffAllocationId = l.StaffAllocationId
                  WHERE l.LessonDate = n.LessonDate AND l.PeriodId = n.PeriodId
                    AND a.StaffTermlyId <> @StaffTermlyId AND a.ClassName = na.ClassName
                    AND (a.Stream IS NULL OR na.Stream IS NULL OR a.Stream = na.Stream)
                    AND NOT (a.IsOptional = 1 AND na.IsOptional = 1 AND a.OptionGroup = na.OptionGroup));

    INSERT INTO @Problems (Position, Problem)
    SELECT n.Position, N'the teacher is unavailable at this time.'
    FROM @Lessons n
    INNER JOIN dbo.tt_Period p ON p.PeriodId = n.PeriodId
    WHERE EXISTS (SELECT 1 FROM dbo.tt_TeacherUnavailable u
                  WHERE u.StaffTermlyId = @StaffTermlyId AND u.UnavailableDate = n.LessonDate
                    AND u.StartTime < p.EndTime AND p.StartTime < u.EndTime);

    DECLARE @ProblemCount INT = (SELECT COUNT(*) FROM @Problems);
    DECLARE @Saved BIT = 0;
    DECLARE @Message NVARCHAR(250) =
        (SELECT TOP (1) N'Lesson ' + CAST(Position AS NVARCHAR(10)) + N': ' + Problem FROM @Problems ORDER BY Position);

    IF @ValidateOnly = 0 AND @ProblemCount = 0 AND @Refused = 0
    BEGIN
        BEGIN TRY
            BEGIN TRANSACTION;

            DELETE l
            FROM dbo.tt_Lesson l
            INNER JOIN dbo.sft_StaffAllocation a ON a.StaffAllocationId = l.StaffAllocationId
            WHERE a.StaffTermlyId = @StaffTermlyId AND l.LessonDate >= @WeekStart AND l.LessonDate <= @WeekEnd
              AND NOT EXISTS (SELECT 1 FROM @Lessons n WHERE n.LessonId = l.LessonId);

            UPDATE l
            SET StaffAllocationId = n.StaffAllocationId,
                LessonDate = n.LessonDate,
                PeriodId = n.PeriodId,
                RoomId = n.RoomId,
                IsLocked = ISNULL(n.IsLocked, 0),
                Remarks = n.Remarks,
                ModifiedBy = @Username,
                ModifiedDate = GETDATE()
            FROM dbo.tt_Lesson l
            INNER JOIN @Lessons n ON n.LessonId = l.LessonId;

            INSERT INTO dbo.tt_Lesson (StaffAllocationId, LessonDate, PeriodId, RoomId, IsLocked, Remarks, CreatedBy)
            SELECT StaffAllocationId, LessonDate, PeriodId, RoomId, ISNULL(IsLocked, 0), Remarks, @Username
            FROM @Lessons
            WHERE LessonId IS NULL;

            UPDATE dbo.tt_TeacherWeek
            SET ModifiedBy = @Username, ModifiedDate = GETDATE()
            WHERE StaffTermlyId = @StaffTermlyId AND WeekStart = @WeekStart;
            IF @@ROWCOUNT = 0
                INSERT INTO dbo.tt_TeacherWeek (StaffTermlyId, WeekStart, ModifiedBy, ModifiedDate)
                VALUES (@StaffTermlyId, @WeekStart, @Username, GETDATE());

            COMMIT TRANSACTION;
        END TRY
        BEGIN CATCH
            IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION;
            THROW;
        END CATCH

        SELECT @Version = RowVersion
        FROM dbo.tt_TeacherWeek
        WHERE StaffTermlyId = @StaffTermlyId AND WeekStart = @WeekStart;
        SET @Saved = 1;
    END

    SELECT @StaffTermlyId AS StaffTermlyId, @WeekStart AS WeekStart,
           (SELECT COUNT(*) FROM @Lessons) AS LessonCount, @ProblemCount AS ProblemCount,
           CAST(CASE WHEN @ProblemCount = 0 THEN 1 ELSE 0 END AS BIT) AS IsValid, @Saved AS Saved,
           ISNULL(@Message, CASE WHEN @Saved = 1 THEN N'The week was saved.' ELSE N'The week is valid.' END) AS Message,
           @Version AS Version
    WHERE @Refused = 0;
END
