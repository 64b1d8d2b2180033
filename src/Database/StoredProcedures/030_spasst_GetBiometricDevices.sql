-- The biometric and card reader devices, active or not.
CREATE OR ALTER PROCEDURE dbo.spasst_GetBiometricDevices
AS
BEGIN
    SET NOCOUNT ON;

    SELECT DeviceId, DeviceName, DeviceModel, IPAddress, Port, MachineNo, CommKey, Location, IsActive,
           ModifiedDate
    FROM dbo.att_BiometricDevice
    ORDER BY DeviceId;
END
