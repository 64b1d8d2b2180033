-- The report-card cache: one row per student, subject and configured paper of a class's term, built
-- from the assessment marks by dbo.rpt_BuildReportCardCache. A1-A5, CW, EOT_Mark, Total_Score, Grade
-- and Remark are the paper's marks and result; SubjectTotal, SubjectGrade, SubjectRemark and Points
-- are the subject's and repeat on each of its papers.
IF OBJECT_ID(N'dbo.ReportCardCache', N'U') IS NULL
CREATE TABLE dbo.ReportCardCache
(
    CacheId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_ReportCardCache PRIMARY KEY,
    StudentTermId INT NOT NULL,
    AcademicYear NVARCHAR(20) NOT NULL,
    Term NVARCHAR(20) NOT NULL,
    Class NVARCHAR(50) NOT NULL,
    Stream NVARCHAR(50) NULL,
    Category NVARCHAR(50) NULL,
    StudentNumber NVARCHAR(50) NOT NULL,
    FirstName NVARCHAR(100) NULL,
    LastName NVARCHAR(100) NULL,
    OtherName NVARCHAR(100) NULL,
    SubjectCode NVARCHAR(50) NOT NULL,
    SubjectName NVARCHAR(200) NULL,
    SubjectType NVARCHAR(20) NULL,
    PaperId INT NOT NULL,
    PaperName NVARCHAR(200) NULL,
    PaperOrder INT NOT NULL,
    A1 DECIMAL(8,2) NULL,
    A2 DECIMAL(8,2) NULL,
    A3 DECIMAL(8,2) NULL,
    A4 DECIMAL(8,2) NULL,
    A5 DECIMAL(8,2) NULL,
    CW DECIMAL(8,2) NULL,
    EOT_Mark DECIMAL(8,2) NULL,
    Total_Score DECIMAL(8,2) NULL,
    Grade NVARCHAR(10) NULL,
    Remark NVARCHAR(200) NULL,
    SubjectTotal DECIMAL(8,2) NULL,
    SubjectGrade NVARCHAR(10) NULL,
    SubjectRemark NVARCHAR(200) NULL,
    Points INT NULL,
    CacheDate DATETIME2 NOT NULL
);
