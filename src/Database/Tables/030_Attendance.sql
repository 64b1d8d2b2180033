IF OBJECT_ID(N'dbo.AttStudentAttendance', N'U') IS NULL
CREATE TABLE dbo.AttStudentAttendance
(
    AttendanceId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_AttStudentAttendance PRIMARY KEY,
    StudentNumber NVARCHAR(50) NOT NULL,
    AcademicYear NVARCHAR(20) NOT NULL,
    Term NVARCHAR(20) NOT NULL,
    Class NVARCHAR(50) NOT NULL,
    Stream NVARCHAR(50) NULL,
    AttendanceDate DATE NOT NULL,
    Session INT NULL,
    Status NVARCHAR(20) NOT NULL,
    TimeIn TIME NULL,
    TimeOut TIME NULL,
    Remarks NVARCHAR(500) NULL,
    CONSTRAINT UQ_AttStudentAttendance_StudentNumber_AttendanceDate_Session UNIQUE (StudentNumber, AttendanceDate, Session)
);

IF OBJECT_ID(N'dbo.AttPublicHoliday', N'U') IS NULL
CREATE TABLE dbo.AttPublicHoliday
(
    HolidayId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_AttPublicHoliday PRIMARY KEY,
    AcademicYear NVARCHAR(20) NOT NULL,
    HolidayName NVARCHAR(200) NOT NULL,
    HolidayDate DATE NOT NULL,
    Description NVARCHAR(500) NULL,
    CreatedDate DATETIME2 NOT NULL CONSTRAINT DF_AttPublicHoliday_CreatedDate DEFAULT GETDATE()
);

IF OBJECT_ID(N'dbo.AttSchoolActivity', N'U') IS NULL
CREATE TABLE dbo.AttSchoolActivity
(
    ActivityId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_AttSchoolActivity PRIMARY KEY,
    AcademicYear NVARCHAR(20) NOT NULL,
    ActivityName NVARCHAR(200) NOT NULL,
    ActivityDate DATE NOT NULL,
    Description NVARCHAR(500) NULL,
    ActivityType NVARCHAR(50) NULL,
    CreatedDate DATETIME2 NOT NULL CONSTRAINT DF_AttSchoolActivity_CreatedDate DEFAULT GETDATE()
);

IF OBJECT_ID(N'dbo.att_AttendanceSession', N'U') IS NULL
CREATE TABLE dbo.att_AttendanceSession
(
    SessionNo INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_att_AttendanceSession PRIMARY KEY,
    SessionName NVARCHAR(100) NOT NULL,
    StartTime TIME NULL,
    EndTime TIME NULL,
    IsActive BIT NOT NULL
);

-- One session's marks for a class, sent by the bulk session save: one row per student.
IF TYPE_ID(N'dbo.AttendanceSessionTVP') IS NULL
CREATE TYPE dbo.AttendanceSessionTVP AS TABLE
(
    StudentNumber NVARCHAR(50) NULL,
    Status NVARCHAR(20) NULL
);

-- The days of a report period, one row per enrolled student and date, as the report procedures
-- build them (rpt_GetAttendanceDays): the status shown and which count the day falls in.
IF TYPE_ID(N'dbo.AttendanceDayTVP') IS NULL
CREATE TYPE dbo.AttendanceDayTVP AS TABLE
(
    StudentNumber NVARCHAR(50) NOT NULL,
    FirstName NVARCHAR(100) NULL,
    LastName NVARCHAR(100) NULL,
    OtherName NVARCHAR(100) NULL,
    Stream NVARCHAR(50) NULL,
    AttendanceDate DATE NOT NULL,
    AttendanceStatus NVARCHAR(20) NOT NULL,
    IsPresent INT NOT NULL,
    IsAbsent INT NOT NULL,
    IsHoliday INT NOT NULL,
    IsWeekend INT NOT NULL
);
