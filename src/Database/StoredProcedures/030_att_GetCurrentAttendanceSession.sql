-- The current session: the active session whose time window holds the server's time of day (from
-- StartTime up to, not including, EndTime). When windows overlap, the one that started first.
-- No row when no active session holds the time.
CREATE OR ALTER PROCEDURE dbo.att_GetCurrentAttendanceSession
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @Now TIME = CAST(GETDATE() AS TIME);

    SELECT TOP (1) SessionNo, SessionName, StartTime, EndTime, IsActive
    FROM dbo.att_AttendanceSession
    WHERE IsActive = 1
      AND StartTime <= @Now
      AND EndTime > @Now
    ORDER BY StartTime, SessionNo;
END
