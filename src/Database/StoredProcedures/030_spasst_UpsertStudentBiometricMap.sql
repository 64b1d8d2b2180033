-- Saves a student's device user id and card as sent (NULL clears one), updating the student's map
-- row or adding it.
CREATE OR ALTER PROCEDURE dbo.spasst_UpsertStudentBiometricMap
    @StudentNumber NVARCHAR(50),
    @DeviceUserId NVARCHAR(50) = NULL,
    @RFIDUID NVARCHAR(50) = NULL,
    @IsActive BIT = 1
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE dbo.att_StudentBiometricMap
    SET DeviceUserId = @DeviceUserId,
        RFIDUID = @RFIDUID,
        IsActive = @IsActive,
        ModifiedDate = GETDATE()
    WHERE StudentNumber = @StudentNumber;

    IF @@ROWCOUNT = 0
        INSERT INTO dbo.att_StudentBiometricMap (StudentNumber, DeviceUserId, RFIDUID, IsActive, ModifiedDate)
        VALUES (@StudentNumber, @DeviceUserId, @RFIDUID, @IsActive, GETDATE());
END
