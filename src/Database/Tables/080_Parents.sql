-- Parents. Status: ACTIVE, INACTIVE (deactivated by the office), or for an online registration
-- PENDING until it is approved (ACTIVE), rejected (REJECTED) or expired (EXPIRED). ParentNumber is
-- given when the parent becomes ACTIVE.
IF OBJECT_ID(N'dbo.asst_Parent', N'U') IS NULL
CREATE TABLE dbo.asst_Parent
(
    ParentId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_asst_Parent PRIMARY KEY,
    ParentNumber NVARCHAR(50) NULL,
    ParentName NVARCHAR(150) NOT NULL,
    PhoneNumber NVARCHAR(50) NULL,
    AlternativePhone NVARCHAR(50) NULL,
    Email NVARCHAR(150) NULL,
    Address NVARCHAR(250) NULL,
    NationalId NVARCHAR(50) NULL,
    Occupation NVARCHAR(100) NULL,
    Status NVARCHAR(20) NOT NULL CONSTRAINT DF_asst_Parent_Status DEFAULT N'ACTIVE',
    CreatedDate DATETIME2 NOT NULL CONSTRAINT DF_asst_Parent_CreatedDate DEFAULT GETDATE(),
    ModifiedDate DATETIME2 NULL
);

-- The online account of a parent who registered on line: the login is PhoneNumber (on the parent)
-- with Username, and only the password's hash is kept.
IF OBJECT_ID(N'dbo.asst_ParentOnlineAccount', N'U') IS NULL
CREATE TABLE dbo.asst_ParentOnlineAccount
(
    ParentId INT NOT NULL CONSTRAINT PK_asst_ParentOnlineAccount PRIMARY KEY
        CONSTRAINT FK_asst_ParentOnlineAccount_asst_Parent REFERENCES dbo.asst_Parent (ParentId),
    Username NVARCHAR(100) NOT NULL CONSTRAINT UQ_asst_ParentOnlineAccount_Username UNIQUE,
    PasswordHash NVARCHAR(500) NOT NULL,
    RegistrationStudentName NVARCHAR(150) NULL,
    RegistrationExpiresDate DATETIME2 NULL,
    CreatedDate DATETIME2 NOT NULL CONSTRAINT DF_asst_ParentOnlineAccount_CreatedDate DEFAULT GETDATE(),
    ModifiedDate DATETIME2 NULL
);

-- One row per parent and student. Status: APPROVED (the parent reaches the student), PENDING (asked
-- for on line), REJECTED, REVOKED, CANCELLED (by the parent) or REMOVED (by the office, can be
-- restored). Of a student's APPROVED links at most one has IsPrimary set.
IF OBJECT_ID(N'dbo.asst_ParentStudent', N'U') IS NULL
CREATE TABLE dbo.asst_ParentStudent
(
    ParentStudentId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_asst_ParentStudent PRIMARY KEY,
    ParentId INT NOT NULL
        CONSTRAINT FK_asst_ParentStudent_asst_Parent REFERENCES dbo.asst_Parent (ParentId),
    StudentNumber NVARCHAR(50) NOT NULL
        CONSTRAINT FK_asst_ParentStudent_asst_StudentMaster REFERENCES dbo.asst_StudentMaster (StudentNumber) ON DELETE CASCADE,
    Relationship NVARCHAR(50) NULL,
    IsPrimary BIT NOT NULL CONSTRAINT DF_asst_ParentStudent_IsPrimary DEFAULT 0,
    CanReceiveSMS BIT NOT NULL CONSTRAINT DF_asst_ParentStudent_CanReceiveSMS DEFAULT 1,
    CanReceiveEmail BIT NOT NULL CONSTRAINT DF_asst_ParentStudent_CanReceiveEmail DEFAULT 1,
    Status NVARCHAR(20) NOT NULL,
    CreatedDate DATETIME2 NOT NULL CONSTRAINT DF_asst_ParentStudent_CreatedDate DEFAULT GETDATE(),
    ModifiedDate DATETIME2 NULL,
    CONSTRAINT UQ_asst_ParentStudent_ParentId_StudentNumber UNIQUE (ParentId, StudentNumber)
);

-- Announcements shown on the parent dashboard while StartDate..EndDate (no EndDate: open-ended)
-- holds the day. TargetAudience NULL or 'ALL' is for everyone, 'PARENTS' for parents only. Nothing
-- in the program writes them: the school's own tools add the rows.
IF OBJECT_ID(N'dbo.asst_Announcement', N'U') IS NULL
CREATE TABLE dbo.asst_Announcement
(
    AnnouncementId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_asst_Announcement PRIMARY KEY,
    Title NVARCHAR(200) NOT NULL,
    Message NVARCHAR(MAX) NOT NULL,
    AnnouncementType NVARCHAR(50) NOT NULL CONSTRAINT DF_asst_Announcement_AnnouncementType DEFAULT N'GENERAL',
    Priority NVARCHAR(20) NOT NULL CONSTRAINT DF_asst_Announcement_Priority DEFAULT N'NORMAL',
    StartDate DATETIME2 NOT NULL CONSTRAINT DF_asst_Announcement_StartDate DEFAULT GETDATE(),
    EndDate DATETIME2 NULL,
    IsPinned BIT NOT NULL CONSTRAINT DF_asst_Announcement_IsPinned DEFAULT 0,
    TargetAudience NVARCHAR(50) NULL,
    AttachmentPath NVARCHAR(500) NULL,
    CreatedDate DATETIME2 NOT NULL CONSTRAINT DF_asst_Announcement_CreatedDate DEFAULT GETDATE()
);
