-- Removes one of a teacher's unavailability entries and returns it as it was. An entry that is not
-- the teacher's returns no row and is kept.
CREATE OR ALTER PROCEDURE dbo.tt_RemoveTeacherUnavailable
    @UnavailableId INT,
    @StaffTermlyId INT
AS
BEGIN
    SET NOCOUNT ON;

    EXEC dbo.tt_ListTeacherUnavailable @StaffTermlyId = @StaffTermlyId, @UnavailableId = @UnavailableId;

    DELETE FROM dbo.tt_TeacherUnavailable
    WHERE UnavailableId = @UnavailableId AND StaffTermlyId = @StaffTermlyId;
END
