-- One teacher's week: the teacher row with the week's version (eight zero bytes for a week never
-- saved), to be sent back as @ExpectedVersion of tt_SaveTeacherWeek; then the week's lessons. An
-- unknown teacher returns no teacher row.
CREATE OR ALTER PROCEDURE dbo.tt_GetTeacherWeek
    @StaffTermlyId INT,
    @WeekStart DATE
AS
BEGIN
    SET NOCOUNT ON;

    SELECT t.StaffTermlyId, t.StaffId, s.StaffNumber,
           s.FirstName + ISNULL(N' ' + NULLIF(s.OtherName, N''), N'') + N' ' + s.LastName AS TeacherName,
           t.AcademicYear, t.Term, @WeekStart AS WeekStart, DATEADD(DAY, 6, @WeekStart) AS WeekEnd,
           ISNULL(w.RowVersion, 0x0000000000000000) AS Version, w.ModifiedBy, w.ModifiedDate
    FROM dbo.sft_StaffTermly t
    INNER JOIN dbo.sft_StaffMaster s ON s.StaffId = t.StaffId
    LEFT JOIN dbo.tt_TeacherWeek w ON w.StaffTermlyId = t.StaffTermlyId AND w.WeekStart = @WeekStart
    WHERE t.StaffTermlyId = @StaffTermlyId;

    EXEC dbo.tt_ListWeekLessons @WeekStart = @WeekStart, @StaffTermlyId = @StaffTermlyId;
END
