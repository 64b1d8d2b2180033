-- Departments and roles: the pick-lists (usp_GetDepartments, usp_GetRoles) and the admin screens.
IF OBJECT_ID(N'dbo.Departments', N'U') IS NULL
CREATE TABLE dbo.Departments
(
    DepartmentId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_Departments PRIMARY KEY,
    DepartmentName NVARCHAR(100) NOT NULL,
    Description NVARCHAR(500) NULL,
    IsActive BIT NOT NULL CONSTRAINT DF_Departments_IsActive DEFAULT 1,
    CreatedAt DATETIME NOT NULL CONSTRAINT DF_Departments_CreatedAt DEFAULT GETDATE(),
    UpdatedAt DATETIME NULL
);

IF OBJECT_ID(N'dbo.Roles', N'U') IS NULL
CREATE TABLE dbo.Roles
(
    RoleId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_Roles PRIMARY KEY,
    RoleName NVARCHAR(100) NOT NULL,
    Description NVARCHAR(500) NULL,
    DepartmentId INT NULL CONSTRAINT FK_Roles_Departments REFERENCES dbo.Departments (DepartmentId),
    IsActive BIT NOT NULL CONSTRAINT DF_Roles_IsActive DEFAULT 1,
    CreatedAt DATETIME NOT NULL CONSTRAINT DF_Roles_CreatedAt DEFAULT GETDATE(),
    UpdatedAt DATETIME NULL
);

-- Staff: a teacher is a staff member's termly record (StaffTermlyId); the subjects and classes the
-- teacher takes that term are its allocations. No endpoint writes these tables.
IF OBJECT_ID(N'dbo.sft_StaffMaster', N'U') IS NULL
CREATE TABLE dbo.sft_StaffMaster
(
    StaffId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_sft_StaffMaster PRIMARY KEY,
    StaffNumber NVARCHAR(30) NOT NULL CONSTRAINT UQ_sft_StaffMaster_StaffNumber UNIQUE,
    Title NVARCHAR(20) NULL,
    FirstName NVARCHAR(100) NOT NULL,
    LastName NVARCHAR(100) NOT NULL,
    OtherName NVARCHAR(100) NULL,
    Gender NVARCHAR(20) NULL,
    DateOfBirth DATE NULL,
    Nationality NVARCHAR(100) NULL,
    NIN NVARCHAR(30) NULL,
    NationalId NVARCHAR(50) NULL,
    PhoneNumber NVARCHAR(30) NULL,
    AlternativePhone NVARCHAR(30) NULL,
    EmailAddress NVARCHAR(150) NULL,
    PhysicalAddress NVARCHAR(300) NULL,
    District NVARCHAR(100) NULL,
    MaritalStatus NVARCHAR(30) NULL,
    DateJoined DATE NULL,
    PhotoPath NVARCHAR(500) NULL,
    EmergencyContactName NVARCHAR(150) NULL,
    EmergencyContactPhone NVARCHAR(30) NULL,
    EmergencyContactRelationship NVARCHAR(50) NULL,
    BankName NVARCHAR(150) NULL,
    BankBranch NVARCHAR(150) NULL,
    BankAccountName NVARCHAR(150) NULL,
    BankAccountNumber NVARCHAR(100) NULL,
    TIN NVARCHAR(50) NULL,
    NSSFNumber NVARCHAR(50) NULL,
    HighestQualification NVARCHAR(150) NULL,
    Profession NVARCHAR(150) NULL,
    Status NVARCHAR(20) NOT NULL CONSTRAINT DF_sft_StaffMaster_Status DEFAULT N'ACTIVE',
    ExitDate DATE NULL,
    ExitReason NVARCHAR(500) NULL,
    CreatedDate DATETIME NOT NULL CONSTRAINT DF_sft_StaffMaster_CreatedDate DEFAULT GETDATE(),
    ModifiedDate DATETIME NULL,
    CreatedBy NVARCHAR(100) NULL,
    ModifiedBy NVARCHAR(100) NULL
);

IF OBJECT_ID(N'dbo.sft_StaffTermly', N'U') IS NULL
CREATE TABLE dbo.sft_StaffTermly
(
    StaffTermlyId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_sft_StaffTermly PRIMARY KEY,
    StaffId INT NOT NULL CONSTRAINT FK_sft_StaffTermly_sft_StaffMaster REFERENCES dbo.sft_StaffMaster (StaffId),
    AcademicYear NVARCHAR(20) NOT NULL,
    Term NVARCHAR(30) NOT NULL,
    DepartmentId INT NULL CONSTRAINT FK_sft_StaffTermly_Departments REFERENCES dbo.Departments (DepartmentId),
    PositionId INT NULL,
    StaffCategory NVARCHAR(50) NULL,
    EmploymentType NVARCHAR(50) NULL,
    IsTeachingStaff BIT NOT NULL CONSTRAINT DF_sft_StaffTermly_IsTeachingStaff DEFAULT 1,
    IsManagement BIT NOT NULL CONSTRAINT DF_sft_StaffTermly_IsManagement DEFAULT 0,
    ExpectedPeriodsPerWeek INT NULL,
    MaximumPeriodsPerDay INT NULL,
    AllowDoublePeriods BIT NOT NULL CONSTRAINT DF_sft_StaffTermly_AllowDoublePeriods DEFAULT 1,
    ContractStartDate DATE NULL,
    ContractEndDate DATE NULL,
    DateStartedTerm DATE NULL,
    DateEndedTerm DATE NULL,
    Status NVARCHAR(20) NOT NULL CONSTRAINT DF_sft_StaffTermly_Status DEFAULT N'ACTIVE',
    Remarks NVARCHAR(500) NULL,
    CreatedDate DATETIME NOT NULL CONSTRAINT DF_sft_StaffTermly_CreatedDate DEFAULT GETDATE(),
    ModifiedDate DATETIME NULL,
    CreatedBy NVARCHAR(100) NULL,
    ModifiedBy NVARCHAR(100) NULL,
    CONSTRAINT UQ_sft_StaffTermly_StaffId_AcademicYear_Term UNIQUE (StaffId, AcademicYear, Term)
);

-- An allocation with no Stream, Category or Section covers every stream, category or section of
-- its class.
IF OBJECT_ID(N'dbo.sft_StaffAllocation', N'U') IS NULL
CREATE TABLE dbo.sft_StaffAllocation
(
    StaffAllocationId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_sft_StaffAllocation PRIMARY KEY,
    StaffTermlyId INT NOT NULL CONSTRAINT FK_sft_StaffAllocation_sft_StaffTermly REFERENCES dbo.sft_StaffTermly (StaffTermlyId),
    AllocationType NVARCHAR(30) NOT NULL CONSTRAINT DF_sft_StaffAllocation_AllocationType DEFAULT N'SUBJECT',
    IsOptional BIT NOT NULL CONSTRAINT DF_sft_StaffAllocation_IsOptional DEFAULT 0,
    OptionGroup NVARCHAR(100) NULL,
    SubjectCode NVARCHAR(50) NULL,
    ClassName NVARCHAR(100) NULL,
    Stream NVARCHAR(100) NULL,
    Category NVARCHAR(100) NULL,
    Section NVARCHAR(100) NULL,
    IsSubjectTeacher BIT NOT NULL CONSTRAINT DF_sft_StaffAllocation_IsSubjectTeacher DEFAULT 1,
    IsClassTeacher BIT NOT NULL CONSTRAINT DF_sft_StaffAllocation_IsClassTeacher DEFAULT 0,
    IsPrimaryAllocation BIT NOT NULL CONSTRAINT DF_sft_StaffAllocation_IsPrimaryAllocation DEFAULT 1,
    IsTimetabled BIT NOT NULL CONSTRAINT DF_sft_StaffAllocation_IsTimetabled DEFAULT 1,
    PeriodsPerWeek INT NULL,
    MinimumPeriodsPerWeek INT NULL,
    MaximumPeriodsPerWeek INT NULL,
    MaximumPeriodsPerDay INT NULL,
    AllowDoublePeriods BIT NOT NULL CONSTRAINT DF_sft_StaffAllocation_AllowDoublePeriods DEFAULT 1,
    PreferredDoublePeriods INT NULL,
    Priority INT NOT NULL CONSTRAINT DF_sft_StaffAllocation_Priority DEFAULT 100,
    EffectiveFrom DATE NULL,
    EffectiveTo DATE NULL,
    Status NVARCHAR(20) NOT NULL CONSTRAINT DF_sft_StaffAllocation_Status DEFAULT N'ACTIVE',
    Remarks NVARCHAR(500) NULL,
    CreatedDate DATETIME NOT NULL CONSTRAINT DF_sft_StaffAllocation_CreatedDate DEFAULT GETDATE(),
    ModifiedDate DATETIME NULL,
    CreatedBy NVARCHAR(100) NULL,
    ModifiedBy NVARCHAR(100) NULL
);

IF OBJECT_ID(N'dbo.tt_Room', N'U') IS NULL
CREATE TABLE dbo.tt_Room
(
    RoomId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_tt_Room PRIMARY KEY,
    RoomCode NVARCHAR(30) NOT NULL CONSTRAINT UQ_tt_Room_RoomCode UNIQUE,
    RoomName NVARCHAR(100) NOT NULL,
    RoomType NVARCHAR(50) NULL,
    Capacity INT NULL,
    IsActive BIT NOT NULL CONSTRAINT DF_tt_Room_IsActive DEFAULT 1,
    CreatedDate DATETIME NOT NULL CONSTRAINT DF_tt_Room_CreatedDate DEFAULT GETDATE(),
    ModifiedDate DATETIME NULL
);

-- Settings of a year, term and school level: the teaching days (ISO numbering, Monday = 1) and the
-- periods of the day. A period left out of a later save is kept inactive, because lessons point
-- at it.
IF OBJECT_ID(N'dbo.tt_TeachingDay', N'U') IS NULL
CREATE TABLE dbo.tt_TeachingDay
(
    AcademicYear NVARCHAR(20) NOT NULL,
    Term NVARCHAR(30) NOT NULL,
    SchoolLevel NVARCHAR(30) NOT NULL,
    IsoDayOfWeek INT NOT NULL,
    IsTeachingDay BIT NOT NULL,
    CONSTRAINT PK_tt_TeachingDay PRIMARY KEY (AcademicYear, Term, SchoolLevel, IsoDayOfWeek)
);

IF OBJECT_ID(N'dbo.tt_Period', N'U') IS NULL
CREATE TABLE dbo.tt_Period
(
    PeriodId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_tt_Period PRIMARY KEY,
    AcademicYear NVARCHAR(20) NOT NULL,
    Term NVARCHAR(30) NOT NULL,
    SchoolLevel NVARCHAR(30) NOT NULL,
    PeriodNumber INT NOT NULL,
    PeriodName NVARCHAR(50) NOT NULL,
    StartTime TIME(0) NOT NULL,
    EndTime TIME(0) NOT NULL,
    IsBreak BIT NOT NULL CONSTRAINT DF_tt_Period_IsBreak DEFAULT 0,
    IsActive BIT NOT NULL CONSTRAINT DF_tt_Period_IsActive DEFAULT 1,
    CONSTRAINT UQ_tt_Period_Number UNIQUE (AcademicYear, Term, SchoolLevel, PeriodNumber)
);

-- One lesson: an allocation (teacher, subject, class) taught on a date in a period, in a room.
IF OBJECT_ID(N'dbo.tt_Lesson', N'U') IS NULL
CREATE TABLE dbo.tt_Lesson
(
    LessonId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_tt_Lesson PRIMARY KEY,
    StaffAllocationId INT NOT NULL CONSTRAINT FK_tt_Lesson_sft_StaffAllocation REFERENCES dbo.sft_StaffAllocation (StaffAllocationId),
    LessonDate DATE NOT NULL,
    PeriodId INT NOT NULL CONSTRAINT FK_tt_Lesson_tt_Period REFERENCES dbo.tt_Period (PeriodId),
    RoomId INT NULL CONSTRAINT FK_tt_Lesson_tt_Room REFERENCES dbo.tt_Room (RoomId),
    IsLocked BIT NOT NULL CONSTRAINT DF_tt_Lesson_IsLocked DEFAULT 0,
    Remarks NVARCHAR(500) NULL,
    CreatedBy NVARCHAR(100) NULL,
    CreatedDate DATETIME NOT NULL CONSTRAINT DF_tt_Lesson_CreatedDate DEFAULT GETDATE(),
    ModifiedBy NVARCHAR(100) NULL,
    ModifiedDate DATETIME NULL
);

-- A teacher's saved week; its row version changes with every save and guards against saving over
-- a week someone else changed since it was read.
IF OBJECT_ID(N'dbo.tt_TeacherWeek', N'U') IS NULL
CREATE TABLE dbo.tt_TeacherWeek
(
    StaffTermlyId INT NOT NULL CONSTRAINT FK_tt_TeacherWeek_sft_StaffTermly REFERENCES dbo.sft_StaffTermly (StaffTermlyId),
    WeekStart DATE NOT NULL,
    RowVersion ROWVERSION NOT NULL,
    ModifiedBy NVARCHAR(100) NULL,
    ModifiedDate DATETIME NOT NULL,
    CONSTRAINT PK_tt_TeacherWeek PRIMARY KEY (StaffTermlyId, WeekStart)
);

IF OBJECT_ID(N'dbo.tt_TeacherUnavailable', N'U') IS NULL
CREATE TABLE dbo.tt_TeacherUnavailable
(
    UnavailableId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_tt_TeacherUnavailable PRIMARY KEY,
    StaffTermlyId INT NOT NULL CONSTRAINT FK_tt_TeacherUnavailable_sft_StaffTermly REFERENCES dbo.sft_StaffTermly (StaffTermlyId),
    UnavailableDate DATE NOT NULL,
    StartTime TIME(0) NOT NULL,
    EndTime TIME(0) NOT NULL,
    Reason NVARCHAR(500) NULL,
    CreatedBy NVARCHAR(100) NULL,
    CreatedDate DATETIME NOT NULL CONSTRAINT DF_tt_TeacherUnavailable_CreatedDate DEFAULT GETDATE()
);
