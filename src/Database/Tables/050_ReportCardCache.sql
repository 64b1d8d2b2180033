IF OBJECT_ID(N'dbo.ReportCardCache', N'U') IS NULL
CREATE TABLE dbo.ReportCardCache
(
    CacheId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_ReportCardCache PRIMARY KEY,
    StudentTermId INT NOT NULL,
    AcademicYear NVARCHAR(20) NOT NULL,
    Term NVARCHAR(20) NOT NULL,
    Class NVARCHAR(50) NOT NULL,
    Stream NVARCHAR(50) NULL,
    CacheDate DATETIME2 NOT NULL
);
