IF OBJECT_ID(N'dbo.SyncClients', N'U') IS NULL
CREATE TABLE dbo.SyncClients
(
    ClientId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_SyncClients PRIMARY KEY,
    ClientName NVARCHAR(200) NOT NULL,
    DeviceType NVARCHAR(100) NOT NULL,
    DeviceId NVARCHAR(200) NOT NULL CONSTRAINT UQ_SyncClients_DeviceId UNIQUE,
    AppVersion NVARCHAR(50) NOT NULL,
    RegisteredAt DATETIME2 NOT NULL,
    Status NVARCHAR(20) NOT NULL,
    IsPrimary BIT NOT NULL,
    LastSyncToken NVARCHAR(200) NULL,
    LastSyncAt DATETIME2 NULL
);

IF OBJECT_ID(N'dbo.SyncAnchors', N'U') IS NULL
CREATE TABLE dbo.SyncAnchors
(
    Id INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_SyncAnchors PRIMARY KEY,
    DeviceId NVARCHAR(200) NOT NULL,
    LastSyncTime DATETIME2 NOT NULL,
    SyncToken NVARCHAR(200) NOT NULL
);

IF OBJECT_ID(N'dbo.SyncChanges', N'U') IS NULL
CREATE TABLE dbo.SyncChanges
(
    ChangeId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_SyncChanges PRIMARY KEY,
    EntityType NVARCHAR(100) NOT NULL,
    EntityId INT NOT NULL,
    ChangeType NVARCHAR(20) NOT NULL,
    ChangedAt DATETIME2 NOT NULL,
    ChangedBy NVARCHAR(100) NULL,
    SyncStatus NVARCHAR(20) NOT NULL,
    OldValues NVARCHAR(MAX) NULL,
    NewValues NVARCHAR(MAX) NULL,
    SyncedAt DATETIME2 NULL,
    ConflictResolution NVARCHAR(20) NULL
);

IF OBJECT_ID(N'dbo.SyncPendingOperations', N'U') IS NULL
CREATE TABLE dbo.SyncPendingOperations
(
    Id INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_SyncPendingOperations PRIMARY KEY,
    ClientId NVARCHAR(200) NOT NULL,
    EntityType NVARCHAR(100) NOT NULL,
    EntityId INT NOT NULL,
    OperationType NVARCHAR(20) NOT NULL,
    EntityData NVARCHAR(MAX) NOT NULL,
    ClientTransactionId NVARCHAR(100) NULL,
    CreatedAt DATETIME2 NOT NULL,
    Status NVARCHAR(20) NOT NULL
);
