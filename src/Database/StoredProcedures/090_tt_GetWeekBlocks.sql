-- What blocks a teacher's week, in three sets: the week's lessons, the teacher's unavailability in
-- the week, and all of the teacher's unavailability in the term.
CREATE OR ALTER PROCEDURE dbo.tt_GetWeekBlocks
    @StaffTermlyId INT,
    @WeekStart DATE
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @WeekEnd DATE = DATEADD(DAY, 6, @WeekStart);
    EXEC dbo.tt_ListWeekLessons @WeekStart = @WeekStart, @StaffTermlyId = @StaffTermlyId;
    EXEC dbo.tt_ListTeacherUnavailable @StaffTermlyId = @StaffTermlyId, @FromDate = @WeekStart, @ToDate = @WeekEnd;
    EXEC dbo.tt_ListTeacherUnavailable @StaffTermlyId = @StaffTermlyId;
END
