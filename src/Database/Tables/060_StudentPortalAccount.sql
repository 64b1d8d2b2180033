IF OBJECT_ID(N'dbo.StudentPortalAccount', N'U') IS NULL
CREATE TABLE dbo.StudentPortalAccount
(
    StudentNumber NVARCHAR(50) NOT NULL CONSTRAINT PK_StudentPortalAccount PRIMARY KEY,
    PasswordHash NVARCHAR(500) NOT NULL,
    Status NVARCHAR(20) NOT NULL,
    MustChangePassword BIT NOT NULL,
    CreatedDate DATETIME2 NOT NULL,
    ModifiedDate DATETIME2 NULL
);
