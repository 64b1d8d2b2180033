-- Stores one punch, unprocessed. AttendanceSource is 'RFID' for a card-only punch, else
-- 'Biometric'. The student is left to processing, which resolves it through the map.
CREATE OR ALTER PROCEDURE dbo.spasst_SaveBiometricRawLog
    @DeviceId INT,
    @MachineNo INT,
    @DeviceUserId NVARCHAR(50) = NULL,
    @RFIDUID NVARCHAR(50) = NULL,
    @ScanDateTime DATETIME,
    @VerifyMode INT = NULL,
    @InOutMode INT = NULL,
    @WorkCode INT = NULL
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO dbo.att_BiometricRawLog
        (DeviceId, MachineNo, DeviceUserId, RFIDUID, ScanDateTime, VerifyMode, InOutMode, WorkCode,
         AttendanceSource)
    VALUES
        (@DeviceId, @MachineNo, @DeviceUserId, @RFIDUID, @ScanDateTime, @VerifyMode, @InOutMode, @WorkCode,
         CASE WHEN @DeviceUserId IS NULL AND @RFIDUID IS NOT NULL THEN N'RFID' ELSE N'Biometric' END);
END
