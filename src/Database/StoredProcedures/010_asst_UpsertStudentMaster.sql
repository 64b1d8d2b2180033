-- Saves one student and returns the saved row. A NULL @StudentNumber creates a student with a
-- generated number; an existing number is updated (names are kept when sent as NULL). @EntryDate
-- (only asst_InsertNewStudent sends it) is the admission date of a new student, now when NULL.
CREATE OR ALTER PROCEDURE dbo.asst_UpsertStudentMaster
    @StudentNumber NVARCHAR(50),
    @FirstName NVARCHAR(100),
    @LastName NVARCHAR(100),
    @OtherName NVARCHAR(100),
    @Gender NVARCHAR(20),
    @DefaultClass NVARCHAR(50),
    @DefaultStream NVARCHAR(50),
    @DefaultSection NVARCHAR(50),
    @DefaultHouse NVARCHAR(50),
    @LIN NVARCHAR(50),
    @PaymentCode NVARCHAR(50),
    @Category NVARCHAR(50),
    @Status NVARCHAR(20),
    @EntryDate DATETIME2 = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SET @StudentNumber = NULLIF(LTRIM(RTRIM(@StudentNumber)), N'');
    IF @StudentNumber IS NULL
        EXEC dbo.asst_GenerateStudentNumber @StudentNumber = @StudentNumber OUTPUT;

    IF EXISTS (SELECT 1 FROM dbo.asst_StudentMaster WHERE StudentNumber = @StudentNumber)
        UPDATE dbo.asst_StudentMaster
        SET FirstName = ISNULL(@FirstName, FirstName),
            LastName = ISNULL(@LastName, LastName),
            OtherName = @OtherName,
            Gender = @Gender,
            DefaultClass = @DefaultClass,
            DefaultStream = @DefaultStream,
            DefaultSection = @DefaultSection,
            DefaultHouse = @DefaultHouse,
            LIN = @LIN,
            PaymentCode = @PaymentCode,
            Category = @Category,
            Status = ISNULL(@Status, Status),
            ModifiedDate = GETDATE()
        WHERE StudentNumber = @StudentNumber;
    ELSE
        INSERT INTO dbo.asst_StudentMaster
            (StudentNumber, FirstName, LastName, OtherName, Gender, DefaultClass, DefaultStream,
             DefaultSection, DefaultHouse, LIN, PaymentCode, Category, Status, EntryDate, ModifiedDate)
        VALUES
            (@StudentNumber, @FirstName, @LastName, @OtherName, @Gender, @DefaultClass, @DefaultStream,
             @DefaultSection, @DefaultHouse, @LIN, @PaymentCode, @Category, ISNULL(@Status, N'Active'),
             ISNULL(@EntryDate, GETDATE()), GETDATE());

    SELECT StudentId, StudentNumber, FirstName, LastName, OtherName, Gender, DefaultClass,
           DefaultStream, DefaultSection, DefaultHouse, EntryDate, Category, LIN, PaymentCode, Status
    FROM dbo.asst_StudentMaster
    WHERE StudentNumber = @StudentNumber;
END
