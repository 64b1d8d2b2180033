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

    EXEC dbo.asst_UpsertStudentMaster
        @StudentNumber = NULL, @FirstName = @FirstName, @LastName = @LastName, @OtherName = @OtherName,
        @Gender = @Gender, @DefaultClass = @DefaultClass, @DefaultStream = @DefaultStream,
        @DefaultSection = @DefaultSection, @DefaultHouse = @DefaultHouse, @LIN = @LIN,
        @PaymentCode = @PaymentCode, @Category = @Category, @Status = N'Active', @EntryDate = @EntryDate;
END
