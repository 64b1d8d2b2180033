-- The punches scanned from @FromDate to the end of @ToDate, with their device's name.
CREATE OR ALTER PROCEDURE dbo.spasst_GetBiometricRawLogs
    @FromDate DATE,
    @ToDate DATE
AS
BEGIN
    SET NOCOUNT ON;

    SELECT l.RawLogId, l.DeviceId, ISNULL(d.DeviceName, N'') AS DeviceName, l.MachineNo, l.DeviceUserId,
           l.RFIDUID, l.StudentNumber, l.ScanDateTime, l.VerifyMode, l.InOutMode, l.WorkCode,
           l.AttendanceSource, l.IsProcessed, l.ProcessedDate, l.CreatedAt
    FROM dbo.att_BiometricRawLog l
    LEFT JOIN dbo.att_BiometricDevice d ON d.DeviceId = l.DeviceId
    WHERE CAST(l.ScanDateTime AS DATE) BETWEEN @FromDate AND @ToDate
    ORDER BY l.ScanDateTime, l.RawLogId;
END
