-- Records a time on a date when a teacher cannot teach and returns it. An unknown teacher returns
-- no row.
CREATE OR ALTER PROCEDURE dbo.tt_AddTeacherUnavailable
    @StaffTermlyId INT,
    @UnavailableDate DATE,
    @StartTime TIME(0),
    @EndTime TIME(0),
    @Username NVARCHAR(100) = NULL,
    @Reason NVARCHAR(500) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @UnavailableId INT = 0;
    IF EXISTS (SELECT 1 FROM dbo.sft_StaffTermly WHERE StaffTermlyId = @StaffTermlyId)
    BEGIN
        INSERT INTO dbo.tt_TeacherUnavailable (StaffTermlyId, UnavailableDate, StartTime, EndTime, Reason, CreatedBy)
        VALUES (@StaffTermlyId, @UnavailableDate, @StartTime, @EndTime, @Reason, @Username);
        SET @UnavailableId = SCOPE_IDENTITY();
    END

    EXEC dbo.tt_ListTeacherUnavailable @StaffTermlyId = @StaffTermlyId, @UnavailableId = @UnavailableId;
END
