IF OBJECT_ID(N'dbo.asst_StudentMaster', N'U') IS NULL
CREATE TABLE dbo.asst_StudentMaster
(
    StudentId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_asst_StudentMaster PRIMARY KEY,
    StudentNumber NVARCHAR(50) NOT NULL CONSTRAINT UQ_asst_StudentMaster_StudentNumber UNIQUE,
    FirstName NVARCHAR(100) NOT NULL,
    LastName NVARCHAR(100) NOT NULL,
    OtherName NVARCHAR(100) NULL,
    Gender NVARCHAR(20) NULL,
    DefaultClass NVARCHAR(50) NULL,
    DefaultStream NVARCHAR(50) NULL,
    DefaultSection NVARCHAR(50) NULL,
    DefaultHouse NVARCHAR(50) NULL,
    Category NVARCHAR(50) NULL,
    LIN NVARCHAR(50) NULL,
    PaymentCode NVARCHAR(50) NULL,
    Status NVARCHAR(20) NOT NULL CONSTRAINT DF_asst_StudentMaster_Status DEFAULT N'Active',
    EntryDate DATETIME2 NULL,
    ModifiedDate DATETIME2 NULL
);

IF OBJECT_ID(N'dbo.asst_StudentTerm', N'U') IS NULL
CREATE TABLE dbo.asst_StudentTerm
(
    StudentTermId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_asst_StudentTerm PRIMARY KEY,
    StudentNumber NVARCHAR(50) NOT NULL
        CONSTRAINT FK_asst_StudentTerm_asst_StudentMaster REFERENCES dbo.asst_StudentMaster (StudentNumber) ON DELETE CASCADE,
    AcademicYear NVARCHAR(20) NOT NULL,
    Term NVARCHAR(20) NOT NULL,
    Class NVARCHAR(50) NOT NULL,
    Stream NVARCHAR(50) NULL,
    Section NVARCHAR(50) NULL,
    Category NVARCHAR(50) NULL,
    PaymentCode NVARCHAR(50) NULL,
    Status NVARCHAR(20) NOT NULL CONSTRAINT DF_asst_StudentTerm_Status DEFAULT N'Active',
    Term_Begin DATE NULL,
    ModifiedDate DATETIME2 NULL,
    CONSTRAINT UQ_asst_StudentTerm_StudentNumber_AcademicYear_Term UNIQUE (StudentNumber, AcademicYear, Term)
);

IF TYPE_ID(N'dbo.StudentMasterBulkTVP') IS NULL
CREATE TYPE dbo.StudentMasterBulkTVP AS TABLE
(
    StudentNumber NVARCHAR(50) NULL,
    FirstName NVARCHAR(100) NULL,
    LastName NVARCHAR(100) NULL,
    OtherName NVARCHAR(100) NULL,
    Gender NVARCHAR(20) NULL,
    DefaultClass NVARCHAR(50) NULL,
    DefaultStream NVARCHAR(50) NULL,
    DefaultSection NVARCHAR(50) NULL,
    DefaultHouse NVARCHAR(50) NULL,
    Category NVARCHAR(50) NULL,
    LIN NVARCHAR(50) NULL,
    PaymentCode NVARCHAR(50) NULL,
    Status NVARCHAR(20) NULL
);

IF TYPE_ID(N'dbo.StudentTermEditTVP') IS NULL
CREATE TYPE dbo.StudentTermEditTVP AS TABLE
(
    StudentTermId INT NULL,
    StudentNumber NVARCHAR(50) NULL,
    AcademicYear NVARCHAR(20) NULL,
    Term NVARCHAR(20) NULL,
    Class NVARCHAR(50) NULL,
    Stream NVARCHAR(50) NULL,
    Section NVARCHAR(50) NULL,
    Category NVARCHAR(50) NULL,
    PaymentCode NVARCHAR(50) NULL,
    Status NVARCHAR(20) NULL
);
