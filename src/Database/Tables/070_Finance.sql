IF OBJECT_ID(N'dbo.fin_FeeType', N'U') IS NULL
CREATE TABLE dbo.fin_FeeType
(
    FeeTypeId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_fin_FeeType PRIMARY KEY,
    FeeCode NVARCHAR(50) NOT NULL,
    FeeName NVARCHAR(150) NOT NULL,
    Description NVARCHAR(500) NULL,
    IsOptional BIT NOT NULL CONSTRAINT DF_fin_FeeType_IsOptional DEFAULT 0,
    IsActive BIT NOT NULL CONSTRAINT DF_fin_FeeType_IsActive DEFAULT 1,
    CreatedBy NVARCHAR(100) NULL,
    CreatedDate DATETIME2 NOT NULL CONSTRAINT DF_fin_FeeType_CreatedDate DEFAULT GETDATE(),
    ModifiedBy NVARCHAR(100) NULL,
    ModifiedDate DATETIME2 NULL
);

-- The fee of one fee type for a year, term and class; Section 'ALL' applies to every section.
-- A deleted structure keeps its row with Status 'Deleted', as student fees may point to it.
IF OBJECT_ID(N'dbo.fin_FeeStructure', N'U') IS NULL
CREATE TABLE dbo.fin_FeeStructure
(
    FeeStructureId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_fin_FeeStructure PRIMARY KEY,
    AcademicYear NVARCHAR(20) NOT NULL,
    Term NVARCHAR(20) NOT NULL,
    Class NVARCHAR(50) NOT NULL,
    Section NVARCHAR(50) NOT NULL CONSTRAINT DF_fin_FeeStructure_Section DEFAULT N'ALL',
    FeeTypeId INT NOT NULL CONSTRAINT FK_fin_FeeStructure_fin_FeeType REFERENCES dbo.fin_FeeType (FeeTypeId),
    Description NVARCHAR(500) NULL,
    Amount DECIMAL(18,2) NOT NULL,
    DueDate DATE NULL,
    IsOptional BIT NOT NULL CONSTRAINT DF_fin_FeeStructure_IsOptional DEFAULT 0,
    Status NVARCHAR(20) NOT NULL CONSTRAINT DF_fin_FeeStructure_Status DEFAULT N'Active',
    CreatedBy NVARCHAR(100) NULL,
    CreatedDate DATETIME2 NOT NULL CONSTRAINT DF_fin_FeeStructure_CreatedDate DEFAULT GETDATE(),
    ModifiedBy NVARCHAR(100) NULL,
    ModifiedDate DATETIME2 NULL,
    INDEX IX_fin_FeeStructure_AcademicYear_Term_Class (AcademicYear, Term, Class)
);

-- A decision on a student's unpaid balance of one term (FromStudentTermId) for a later term of the
-- same year. ActionCode 'CARRY_FORWARD' balances are carried into ToTerm once, which sets PostedDate.
IF OBJECT_ID(N'dbo.fin_PreviousTermBalanceAction', N'U') IS NULL
CREATE TABLE dbo.fin_PreviousTermBalanceAction
(
    BalanceActionId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_fin_PreviousTermBalanceAction PRIMARY KEY,
    StudentNumber NVARCHAR(50) NOT NULL,
    FromStudentTermId INT NOT NULL
        CONSTRAINT FK_fin_PreviousTermBalanceAction_asst_StudentTerm REFERENCES dbo.asst_StudentTerm (StudentTermId) ON DELETE CASCADE,
    ToStudentTermId INT NULL,
    AcademicYear NVARCHAR(20) NOT NULL,
    FromTerm NVARCHAR(20) NOT NULL,
    ToTerm NVARCHAR(20) NOT NULL,
    Class NVARCHAR(50) NULL,
    Section NVARCHAR(50) NULL,
    Stream NVARCHAR(50) NULL,
    PreviousBalance DECIMAL(18,2) NOT NULL,
    ActionCode NVARCHAR(30) NOT NULL,
    Reason NVARCHAR(500) NULL,
    ApprovedBy NVARCHAR(100) NULL,
    ActionDate DATETIME2 NOT NULL CONSTRAINT DF_fin_PreviousTermBalanceAction_ActionDate DEFAULT GETDATE(),
    PostedDate DATETIME2 NULL,
    PostedBy NVARCHAR(100) NULL,
    CONSTRAINT UQ_fin_PreviousTermBalanceAction_FromStudentTermId_ToTerm UNIQUE (FromStudentTermId, ToTerm)
);

-- What a student term is charged: fee structure lines (ChargeSource 'FEE_STRUCTURE', one per
-- structure) and balances brought forward from an earlier term ('CARRIED_FORWARD', one per action).
IF OBJECT_ID(N'dbo.fin_StudentFee', N'U') IS NULL
CREATE TABLE dbo.fin_StudentFee
(
    StudentFeeId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_fin_StudentFee PRIMARY KEY,
    StudentTermId INT NOT NULL
        CONSTRAINT FK_fin_StudentFee_asst_StudentTerm REFERENCES dbo.asst_StudentTerm (StudentTermId) ON DELETE CASCADE,
    FeeStructureId INT NULL CONSTRAINT FK_fin_StudentFee_fin_FeeStructure REFERENCES dbo.fin_FeeStructure (FeeStructureId),
    BalanceActionId INT NULL,
    FeeName NVARCHAR(150) NOT NULL,
    Description NVARCHAR(500) NULL,
    Amount DECIMAL(18,2) NOT NULL,
    DueDate DATE NULL,
    IsOptional BIT NOT NULL CONSTRAINT DF_fin_StudentFee_IsOptional DEFAULT 0,
    ChargeSource NVARCHAR(30) NOT NULL CONSTRAINT DF_fin_StudentFee_ChargeSource DEFAULT N'FEE_STRUCTURE',
    CreatedBy NVARCHAR(100) NULL,
    CreatedDate DATETIME2 NOT NULL CONSTRAINT DF_fin_StudentFee_CreatedDate DEFAULT GETDATE(),
    INDEX UX_fin_StudentFee_StudentTermId_FeeStructureId UNIQUE (StudentTermId, FeeStructureId) WHERE FeeStructureId IS NOT NULL,
    INDEX UX_fin_StudentFee_BalanceActionId UNIQUE (BalanceActionId) WHERE BalanceActionId IS NOT NULL
);

-- A payment against a student term. PreviousBalance and NewBalance are the term's outstanding
-- balance before and after it, kept for the receipt.
IF OBJECT_ID(N'dbo.fin_Payment', N'U') IS NULL
CREATE TABLE dbo.fin_Payment
(
    PaymentId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_fin_Payment PRIMARY KEY,
    ReceiptNumber NVARCHAR(30) NOT NULL CONSTRAINT UQ_fin_Payment_ReceiptNumber UNIQUE,
    StudentTermId INT NOT NULL
        CONSTRAINT FK_fin_Payment_asst_StudentTerm REFERENCES dbo.asst_StudentTerm (StudentTermId) ON DELETE CASCADE,
    PaymentDate DATE NOT NULL,
    PaymentMethod NVARCHAR(50) NOT NULL,
    ReferenceNumber NVARCHAR(100) NULL,
    Amount DECIMAL(18,2) NOT NULL,
    PaymentType NVARCHAR(30) NOT NULL,
    Remarks NVARCHAR(500) NULL,
    Status NVARCHAR(20) NOT NULL,
    ReceivedBy NVARCHAR(100) NULL,
    PreviousBalance DECIMAL(18,2) NOT NULL,
    NewBalance DECIMAL(18,2) NOT NULL,
    VerificationCode NVARCHAR(20) NOT NULL,
    CreatedDate DATETIME2 NOT NULL CONSTRAINT DF_fin_Payment_CreatedDate DEFAULT GETDATE()
);

-- The discount granted on a student term's fees (one per term; saving again replaces it).
IF OBJECT_ID(N'dbo.fin_StudentDiscount', N'U') IS NULL
CREATE TABLE dbo.fin_StudentDiscount
(
    StudentDiscountId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_fin_StudentDiscount PRIMARY KEY,
    StudentTermId INT NOT NULL CONSTRAINT UQ_fin_StudentDiscount_StudentTermId UNIQUE
        CONSTRAINT FK_fin_StudentDiscount_asst_StudentTerm REFERENCES dbo.asst_StudentTerm (StudentTermId) ON DELETE CASCADE,
    Amount DECIMAL(18,2) NOT NULL,
    Reason NVARCHAR(500) NULL,
    CreatedBy NVARCHAR(100) NULL,
    CreatedDate DATETIME2 NOT NULL CONSTRAINT DF_fin_StudentDiscount_CreatedDate DEFAULT GETDATE(),
    ModifiedDate DATETIME2 NULL
);
GO

-- Each student term's finance position, the one place the amounts are computed:
--   TotalCharges            all fin_StudentFee lines (fee structures + brought forward)
--   CarriedForwardAmount    the brought-forward part of TotalCharges
--   DiscountAmount          the term's discount
--   TotalExpected           TotalCharges - DiscountAmount
--   TotalPaid               POSTED payments
--   OutstandingBalance      TotalExpected - TotalPaid
--   GrossOutstandingBalance TotalCharges - TotalPaid (before the discount)
--   PaymentStatus           UNPAID, PARTIAL, PAID or OVERPAID, from OutstandingBalance and TotalPaid
CREATE OR ALTER VIEW dbo.fin_vStudentTermBalance
AS
SELECT
    x.*,
    x.TotalExpected - x.TotalPaid AS OutstandingBalance,
    x.TotalCharges - x.TotalPaid AS GrossOutstandingBalance,
    CASE WHEN x.TotalExpected - x.TotalPaid < 0 THEN N'OVERPAID'
         WHEN x.TotalExpected - x.TotalPaid = 0 THEN N'PAID'
         WHEN x.TotalPaid > 0 THEN N'PARTIAL'
         ELSE N'UNPAID' END AS PaymentStatus
FROM
(
    SELECT
        t.StudentTermId,
        t.StudentNumber,
        m.StudentId,
        m.FirstName + N' ' + m.LastName + ISNULL(N' ' + NULLIF(m.OtherName, N''), N'') AS StudentName,
        t.AcademicYear,
        t.Term,
        t.Class AS ClassName,
        t.Section,
        t.Stream,
        ISNULL(t.PaymentCode, m.PaymentCode) AS PaymentCode,
        t.Status,
        ISNULL(c.TotalCharges, 0) AS TotalCharges,
        ISNULL(c.CarriedForwardAmount, 0) AS CarriedForwardAmount,
        ISNULL(d.Amount, 0) AS DiscountAmount,
        ISNULL(c.TotalCharges, 0) - ISNULL(d.Amount, 0) AS TotalExpected,
        ISNULL(p.TotalPaid, 0) AS TotalPaid
    FROM dbo.asst_StudentTerm t
    INNER JOIN dbo.asst_StudentMaster m ON m.StudentNumber = t.StudentNumber
    LEFT JOIN
    (
        SELECT StudentTermId,
               SUM(Amount) AS TotalCharges,
               SUM(CASE WHEN ChargeSource = N'CARRIED_FORWARD' THEN Amount ELSE 0 END) AS CarriedForwardAmount
        FROM dbo.fin_StudentFee
        GROUP BY StudentTermId
    ) c ON c.StudentTermId = t.StudentTermId
    LEFT JOIN dbo.fin_StudentDiscount d ON d.StudentTermId = t.StudentTermId
    LEFT JOIN
    (
        SELECT StudentTermId, SUM(Amount) AS TotalPaid
        FROM dbo.fin_Payment
        WHERE Status = N'POSTED'
        GROUP BY StudentTermId
    ) p ON p.StudentTermId = t.StudentTermId
) x;
