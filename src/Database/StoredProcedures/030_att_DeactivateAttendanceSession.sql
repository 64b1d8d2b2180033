-- Deactivates a session: it stays defined (and in the attendance rows that name it) but is no
-- longer active, so it is never the current session. The UPDATE reports its row count: the caller
-- answers 404 when it is 0.
CREATE OR ALTER PROCEDURE dbo.att_DeactivateAttendanceSession
    @SessionNo INT
AS
BEGIN
    SET NOCOUNT OFF;

    UPDATE dbo.att_AttendanceSession
    SET IsActive = 0
    WHERE SessionNo = @SessionNo;
END
