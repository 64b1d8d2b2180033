IF OBJECT_ID(N'dbo.asst_Subject', N'U') IS NULL
CREATE TABLE dbo.asst_Subject
(
    SubjectId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_asst_Subject PRIMARY KEY,
    SubjectCode NVARCHAR(50) NOT NULL CONSTRAINT UQ_asst_Subject_SubjectCode UNIQUE,
    SubjectName NVARCHAR(200) NOT NULL
);

IF OBJECT_ID(N'dbo.asst_ClassSubjects', N'U') IS NULL
CREATE TABLE dbo.asst_ClassSubjects
(
    Class NVARCHAR(50) NOT NULL,
    SubjectCode NVARCHAR(50) NOT NULL
        CONSTRAINT FK_asst_ClassSubjects_Subject REFERENCES dbo.asst_Subject (SubjectCode) ON DELETE CASCADE ON UPDATE CASCADE,
    CONSTRAINT PK_asst_ClassSubjects PRIMARY KEY (Class, SubjectCode)
);

IF OBJECT_ID(N'dbo.asst_SubjectPaper', N'U') IS NULL
CREATE TABLE dbo.asst_SubjectPaper
(
    PaperId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_asst_SubjectPaper PRIMARY KEY,
    SubjectCode NVARCHAR(50) NULL
        CONSTRAINT FK_asst_SubjectPaper_Subject REFERENCES dbo.asst_Subject (SubjectCode) ON DELETE SET NULL ON UPDATE CASCADE,
    PaperName NVARCHAR(200) NULL,
    PaperOrder INT NULL,
    IsActive BIT NOT NULL,
    CreatedDate DATETIME2 NOT NULL,
    ModifiedDate DATETIME2 NULL,
    Username NVARCHAR(100) NULL
);

IF OBJECT_ID(N'dbo.asst_PaperComponent', N'U') IS NULL
CREATE TABLE dbo.asst_PaperComponent
(
    ComponentId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_asst_PaperComponent PRIMARY KEY,
    PaperId INT NOT NULL
        CONSTRAINT FK_asst_PaperComponent_Paper REFERENCES dbo.asst_SubjectPaper (PaperId) ON DELETE CASCADE,
    ComponentCode NVARCHAR(50) NOT NULL,
    MaxScore DECIMAL(18,2) NULL,
    IsActive BIT NOT NULL,
    CreatedDate DATETIME2 NOT NULL,
    ModifiedDate DATETIME2 NULL,
    Username NVARCHAR(100) NULL
);

IF OBJECT_ID(N'dbo.asst_GradeScale', N'U') IS NULL
CREATE TABLE dbo.asst_GradeScale
(
    GradeId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_asst_GradeScale PRIMARY KEY,
    MinMark DECIMAL(18,2) NULL,
    MaxMark DECIMAL(18,2) NULL,
    Grade NVARCHAR(10) NULL,
    Remark NVARCHAR(200) NULL,
    IsActive BIT NULL
);
