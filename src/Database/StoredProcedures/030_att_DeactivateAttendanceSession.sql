-- Deactivates a session: it stays defined (and in the attendance rows that name it) but is no
-- longer active, so it is never the current session.
CREATE OR ALTER PROCEDURE dbo.att_DeactivateAttendanceSession
    @SessionNo INT
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE dbo.att_AttendanceSession
    SET IsActive = 0
    WHERE SessionNo = @SessionNo;
END
