-- Biometric and card readers. No endpoint writes them: the school's device set-up adds the rows.
IF OBJECT_ID(N'dbo.att_BiometricDevice', N'U') IS NULL
CREATE TABLE dbo.att_BiometricDevice
(
    DeviceId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_att_BiometricDevice PRIMARY KEY,
    DeviceName NVARCHAR(100) NOT NULL,
    DeviceModel NVARCHAR(100) NULL,
    IPAddress NVARCHAR(50) NOT NULL,
    Port INT NOT NULL CONSTRAINT DF_att_BiometricDevice_Port DEFAULT 4370,
    MachineNo INT NOT NULL CONSTRAINT DF_att_BiometricDevice_MachineNo DEFAULT 1,
    CommKey INT NOT NULL CONSTRAINT DF_att_BiometricDevice_CommKey DEFAULT 0,
    Location NVARCHAR(100) NULL,
    IsActive BIT NOT NULL CONSTRAINT DF_att_BiometricDevice_IsActive DEFAULT 1,
    ModifiedDate DATETIME NOT NULL CONSTRAINT DF_att_BiometricDevice_ModifiedDate DEFAULT GETDATE()
);

-- Which device user id and/or card belongs to which student: one row per student.
IF OBJECT_ID(N'dbo.att_StudentBiometricMap', N'U') IS NULL
CREATE TABLE dbo.att_StudentBiometricMap
(
    StudentBiometricMapId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_att_StudentBiometricMap PRIMARY KEY,
    StudentNumber NVARCHAR(50) NOT NULL CONSTRAINT UQ_att_StudentBiometricMap_StudentNumber UNIQUE,
    DeviceUserId NVARCHAR(50) NULL,
    RFIDUID NVARCHAR(50) NULL,
    IsActive BIT NOT NULL CONSTRAINT DF_att_StudentBiometricMap_IsActive DEFAULT 1,
    ModifiedDate DATETIME NOT NULL CONSTRAINT DF_att_StudentBiometricMap_ModifiedDate DEFAULT GETDATE()
);

-- Punches as the devices send them. Processing fills StudentNumber from the map, turns the
-- punches into AttStudentAttendance rows and marks them processed.
IF OBJECT_ID(N'dbo.att_BiometricRawLog', N'U') IS NULL
CREATE TABLE dbo.att_BiometricRawLog
(
    RawLogId BIGINT IDENTITY(1,1) NOT NULL CONSTRAINT PK_att_BiometricRawLog PRIMARY KEY,
    DeviceId INT NOT NULL,
    MachineNo INT NOT NULL,
    DeviceUserId NVARCHAR(50) NULL,
    RFIDUID NVARCHAR(50) NULL,
    StudentNumber NVARCHAR(50) NULL,
    ScanDateTime DATETIME NOT NULL,
    VerifyMode INT NULL,
    InOutMode INT NULL,
    WorkCode INT NULL,
    AttendanceSource NVARCHAR(20) NOT NULL,
    IsProcessed BIT NOT NULL CONSTRAINT DF_att_BiometricRawLog_IsProcessed DEFAULT 0,
    ProcessedDate DATETIME NULL,
    CreatedAt DATETIME NOT NULL CONSTRAINT DF_att_BiometricRawLog_CreatedAt DEFAULT GETDATE()
);
