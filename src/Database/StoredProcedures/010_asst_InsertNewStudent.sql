-- Creates a student with a generated number and status Active, and returns the new row.
CREATE OR ALTER PROCEDURE dbo.asst_InsertNewStudent
    @FirstName NVARCHAR(100),
    @LastName NVARCHAR(100),
    @OtherName NVARCHAR(100),
    @Gender NVARCHAR(20),
    @DefaultClass NVARCHAR(50),
    @DefaultStream NVARCHAR(50),
    @DefaultSection NVARCHAR(50),
    @DefaultHouse NVARCHAR(50),
    @Category NVARCHAR(50),
    @EntryDate DATETIME2,
    @LIN NVARCHAR(50),
    @PaymentCode NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @StudentNumber NVARCHAR(50);
    EXEC dbo.asst_GenerateStudentNumber @StudentNumber = @StudentNumber OUTPUT;

    INSERT INTO dbo.asst_StudentMaster
        (StudentNumber, FirstName, LastName, OtherName, Gender, DefaultClass, DefaultStream,
         DefaultSection, DefaultHouse, Category, LIN, PaymentCode, Status, EntryDate, ModifiedDate)
    VALUES
        (@StudentNumber, @FirstName, @LastName, @OtherName, @Gender, @DefaultClass, @DefaultStream,
         @DefaultSection, @DefaultHouse, @Category, @LIN, @PaymentCode, N'Active',
         ISNULL(@EntryDate, GETDATE()), GETDATE());

    SELECT StudentId, StudentNumber, FirstName, LastName, OtherName, Gender, DefaultClass,
           DefaultStream, DefaultSection, DefaultHouse, EntryDate, LIN, PaymentCode, Status, Category
    FROM dbo.asst_StudentMaster
    WHERE StudentId = SCOPE_IDENTITY();
END
