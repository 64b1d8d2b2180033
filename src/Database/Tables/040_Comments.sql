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
