-- Term-level assessment data: the subjects a class takes in a term, students' optional subjects,
-- the assessment configuration of a subject for a year/term/class (its papers and components) and
-- the students' component marks. Runs after 020_AssessmentSetup.sql, whose tables it references.

-- The subjects a class takes in a term; IsCompulsory = 0 makes the subject optional (chosen per
-- student in asst_StudentOptionalSubject), MaxStudents caps how many students may choose it.
IF OBJECT_ID(N'dbo.asst_ClassTermSubject', N'U') IS NULL
CREATE TABLE dbo.asst_ClassTermSubject
(
    AcademicYear NVARCHAR(20) NOT NULL,
    Term NVARCHAR(20) NOT NULL,
    Class NVARCHAR(50) NOT NULL,
    SubjectCode NVARCHAR(50) NOT NULL
        CONSTRAINT FK_asst_ClassTermSubject_Subject REFERENCES dbo.asst_Subject (SubjectCode) ON DELETE CASCADE ON UPDATE CASCADE,
    IsCompulsory BIT NOT NULL,
    MaxStudents INT NULL,
    ModifiedDate DATETIME2 NOT NULL CONSTRAINT DF_asst_ClassTermSubject_ModifiedDate DEFAULT SYSDATETIME(),
    CONSTRAINT PK_asst_ClassTermSubject PRIMARY KEY (AcademicYear, Term, Class, SubjectCode)
);

-- The optional subjects a student takes in a term (one row per student term and subject).
IF OBJECT_ID(N'dbo.asst_StudentOptionalSubject', N'U') IS NULL
CREATE TABLE dbo.asst_StudentOptionalSubject
(
    StudentTermId INT NOT NULL
        CONSTRAINT FK_asst_StudentOptionalSubject_StudentTerm REFERENCES dbo.asst_StudentTerm (StudentTermId) ON DELETE CASCADE,
    SubjectCode NVARCHAR(50) NOT NULL
        CONSTRAINT FK_asst_StudentOptionalSubject_Subject REFERENCES dbo.asst_Subject (SubjectCode) ON DELETE CASCADE ON UPDATE CASCADE,
    CreatedDate DATETIME2 NOT NULL CONSTRAINT DF_asst_StudentOptionalSubject_CreatedDate DEFAULT SYSDATETIME(),
    CONSTRAINT PK_asst_StudentOptionalSubject PRIMARY KEY (StudentTermId, SubjectCode)
);

-- How one subject is assessed in one year, term and class. Keys are stored trimmed and upper-cased.
IF OBJECT_ID(N'dbo.asst_AssessmentConfiguration', N'U') IS NULL
CREATE TABLE dbo.asst_AssessmentConfiguration
(
    AssessmentConfigurationId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_asst_AssessmentConfiguration PRIMARY KEY,
    AcademicYear NVARCHAR(20) NOT NULL,
    Term NVARCHAR(20) NOT NULL,
    ClassName NVARCHAR(50) NOT NULL,
    SubjectCode NVARCHAR(50) NOT NULL
        CONSTRAINT FK_asst_AssessmentConfiguration_Subject REFERENCES dbo.asst_Subject (SubjectCode) ON DELETE CASCADE ON UPDATE CASCADE,
    IsActive BIT NOT NULL,
    Username NVARCHAR(100) NULL,
    CreatedDate DATETIME2 NOT NULL CONSTRAINT DF_asst_AssessmentConfiguration_CreatedDate DEFAULT SYSDATETIME(),
    ModifiedDate DATETIME2 NOT NULL CONSTRAINT DF_asst_AssessmentConfiguration_ModifiedDate DEFAULT SYSDATETIME(),
    CONSTRAINT UQ_asst_AssessmentConfiguration_Key UNIQUE (AcademicYear, Term, ClassName, SubjectCode)
);

-- The subject papers a configuration assesses, in DisplayOrder (1 = first paper).
IF OBJECT_ID(N'dbo.asst_AssessmentConfigurationPaper', N'U') IS NULL
CREATE TABLE dbo.asst_AssessmentConfigurationPaper
(
    ConfigurationPaperId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_asst_AssessmentConfigurationPaper PRIMARY KEY,
    AssessmentConfigurationId INT NOT NULL
        CONSTRAINT FK_asst_AssessmentConfigurationPaper_Configuration
        REFERENCES dbo.asst_AssessmentConfiguration (AssessmentConfigurationId) ON DELETE CASCADE,
    PaperId INT NOT NULL
        CONSTRAINT FK_asst_AssessmentConfigurationPaper_Paper REFERENCES dbo.asst_SubjectPaper (PaperId),
    DisplayOrder INT NOT NULL,
    IsActive BIT NOT NULL,
    Username NVARCHAR(100) NULL,
    CreatedDate DATETIME2 NOT NULL CONSTRAINT DF_asst_AssessmentConfigurationPaper_CreatedDate DEFAULT SYSDATETIME(),
    ModifiedDate DATETIME2 NOT NULL CONSTRAINT DF_asst_AssessmentConfigurationPaper_ModifiedDate DEFAULT SYSDATETIME(),
    CONSTRAINT UQ_asst_AssessmentConfigurationPaper_Paper UNIQUE (AssessmentConfigurationId, PaperId)
);

-- The components of a configured paper. ComponentType: ASSESSMENT (marks entered, out of MaxScore),
-- CALCULATED or RESULT (computed from the paper's ASSESSMENT marks). ComponentId optionally names the
-- asst_PaperComponent the component was taken from.
IF OBJECT_ID(N'dbo.asst_AssessmentConfigurationComponent', N'U') IS NULL
CREATE TABLE dbo.asst_AssessmentConfigurationComponent
(
    ConfigurationComponentId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_asst_AssessmentConfigurationComponent PRIMARY KEY,
    ConfigurationPaperId INT NOT NULL
        CONSTRAINT FK_asst_AssessmentConfigurationComponent_Paper
        REFERENCES dbo.asst_AssessmentConfigurationPaper (ConfigurationPaperId) ON DELETE CASCADE,
    ComponentId INT NULL,
    ComponentCode NVARCHAR(50) NOT NULL,
    ComponentName NVARCHAR(100) NOT NULL,
    ComponentType NVARCHAR(20) NOT NULL,
    MaxScore DECIMAL(8,2) NULL,
    WeightPercentage DECIMAL(8,2) NULL,
    ComponentOrder INT NOT NULL,
    AllowMarkEntry BIT NOT NULL,
    IsCalculated BIT NOT NULL,
    IsActive BIT NOT NULL,
    Username NVARCHAR(100) NULL,
    CreatedDate DATETIME2 NOT NULL CONSTRAINT DF_asst_AssessmentConfigurationComponent_CreatedDate DEFAULT SYSDATETIME(),
    ModifiedDate DATETIME2 NOT NULL CONSTRAINT DF_asst_AssessmentConfigurationComponent_ModifiedDate DEFAULT SYSDATETIME(),
    CONSTRAINT UQ_asst_AssessmentConfigurationComponent_Code UNIQUE (ConfigurationPaperId, ComponentCode)
);

-- A student's mark for one configured component (only components open for mark entry); a cleared
-- mark has no row.
IF OBJECT_ID(N'dbo.asst_StudentComponentMark', N'U') IS NULL
CREATE TABLE dbo.asst_StudentComponentMark
(
    StudentTermId INT NOT NULL
        CONSTRAINT FK_asst_StudentComponentMark_StudentTerm REFERENCES dbo.asst_StudentTerm (StudentTermId) ON DELETE CASCADE,
    ConfigurationComponentId INT NOT NULL
        CONSTRAINT FK_asst_StudentComponentMark_Component
        REFERENCES dbo.asst_AssessmentConfigurationComponent (ConfigurationComponentId) ON DELETE CASCADE,
    Mark DECIMAL(8,2) NOT NULL,
    GradedDate DATETIME2 NOT NULL CONSTRAINT DF_asst_StudentComponentMark_GradedDate DEFAULT SYSDATETIME(),
    CONSTRAINT PK_asst_StudentComponentMark PRIMARY KEY (StudentTermId, ConfigurationComponentId)
);

IF TYPE_ID(N'dbo.ClassSubjectConfigTVP') IS NULL
CREATE TYPE dbo.ClassSubjectConfigTVP AS TABLE
(
    AcademicYear NVARCHAR(20) NULL,
    Term NVARCHAR(20) NULL,
    Class NVARCHAR(50) NULL,
    SubjectCode NVARCHAR(50) NULL,
    IsCompulsory BIT NULL,
    MaxStudents INT NULL
);

-- ComponentId is the ConfigurationComponentId of asst_AssessmentConfigurationComponent.
IF TYPE_ID(N'dbo.asst_ComponentMarkTableType') IS NULL
CREATE TYPE dbo.asst_ComponentMarkTableType AS TABLE
(
    StudentTermId INT NOT NULL,
    ComponentId INT NOT NULL,
    Mark DECIMAL(8,2) NULL
);
