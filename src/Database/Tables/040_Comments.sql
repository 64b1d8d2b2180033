IF OBJECT_ID(N'dbo.asst_CommentType', N'U') IS NULL
CREATE TABLE dbo.asst_CommentType
(
    CommentTypeId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_asst_CommentType PRIMARY KEY,
    CommentType NVARCHAR(50) NOT NULL CONSTRAINT UQ_asst_CommentType_CommentType UNIQUE,
    IsActive BIT NOT NULL,
    CreatedDate DATETIME2 NOT NULL,
    ModifiedDate DATETIME2 NULL
);

IF OBJECT_ID(N'dbo.asst_CommentDescriptor', N'U') IS NULL
CREATE TABLE dbo.asst_CommentDescriptor
(
    CommentDescriptorId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_asst_CommentDescriptor PRIMARY KEY,
    AcademicYear INT NOT NULL,
    Term NVARCHAR(50) NULL,
    Class NVARCHAR(50) NULL,
    CommentType NVARCHAR(50) NOT NULL,
    IsActive BIT NOT NULL,
    CreatedDate DATETIME2 NOT NULL,
    ModifiedDate DATETIME2 NULL
);

IF OBJECT_ID(N'dbo.asst_CommentText', N'U') IS NULL
CREATE TABLE dbo.asst_CommentText
(
    CommentTextId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_asst_CommentText PRIMARY KEY,
    CommentDescriptorId INT NOT NULL CONSTRAINT FK_asst_CommentText_asst_CommentDescriptor
        REFERENCES dbo.asst_CommentDescriptor (CommentDescriptorId),
    CommentText NVARCHAR(500) NOT NULL,
    MinMark DECIMAL(18,2) NOT NULL,
    MaxMark DECIMAL(18,2) NOT NULL,
    IsActive BIT NOT NULL,
    CreatedDate DATETIME2 NOT NULL,
    ModifiedDate DATETIME2 NULL
);

IF OBJECT_ID(N'dbo.Comments', N'U') IS NULL
CREATE TABLE dbo.Comments
(
    Id INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_Comments PRIMARY KEY,
    AcademicYear NVARCHAR(20) NOT NULL,
    Term NVARCHAR(20) NOT NULL,
    Class NVARCHAR(50) NOT NULL,
    Stream NVARCHAR(50) NULL,
    CommentType NVARCHAR(50) NOT NULL,
    MinMark DECIMAL(18,2) NULL,
    MaxMark DECIMAL(18,2) NULL,
    ConditionType NVARCHAR(50) NULL,
    ConditionValue NVARCHAR(100) NULL,
    CommentText NVARCHAR(500) NOT NULL,
    IsActive BIT NOT NULL CONSTRAINT DF_Comments_IsActive DEFAULT 1,
    CreatedDate DATETIME2 NOT NULL CONSTRAINT DF_Comments_CreatedDate DEFAULT GETDATE(),
    ModifiedDate DATETIME2 NULL
);

IF OBJECT_ID(N'dbo.TermSettings', N'U') IS NULL
CREATE TABLE dbo.TermSettings
(
    TermId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_TermSettings PRIMARY KEY,
    AcademicYear NVARCHAR(20) NOT NULL,
    Term NVARCHAR(20) NOT NULL,
    TermBegin DATE NULL,
    TermEnd DATE NULL,
    NextTermBegin DATE NULL,
    ModifiedDate DATETIME2 NULL,
    CONSTRAINT UQ_TermSettings_AcademicYear_Term UNIQUE (AcademicYear, Term)
);
