-- Inserts the imported rows that carry no student number, one at a time, each with a generated
-- number. Each insert reports its row count to the calling bulk procedure's caller.
CREATE OR ALTER PROCEDURE dbo.asst_InsertStudentsWithoutNumber
    @Students dbo.StudentMasterBulkTVP READONLY
AS
BEGIN
    SET NOCOUNT ON;

    CREATE TABLE #NewStudents
    (
        RowId INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
        FirstName NVARCHAR(100) NULL,
        LastName NVARCHAR(100) NULL,
        OtherName NVARCHAR(100) NULL,
        Gender NVARCHAR(20) NULL,
        DefaultClass NVARCHAR(50) NULL,
        DefaultStream NVARCHAR(50) NULL,
        DefaultSection NVARCHAR(50) NULL,
        DefaultHouse NVARCHAR(50) NULL,
        Category NVARCHAR(50) NULL,
        LIN NVARCHAR(50) NULL,
        PaymentCode NVARCHAR(50) NULL,
        Status NVARCHAR(20) NULL
    );

    INSERT INTO #NewStudents (FirstName, LastName, OtherName, Gender, DefaultClass, DefaultStream,
                              DefaultSection, DefaultHouse, Category, LIN, PaymentCode, Status)
    SELECT FirstName, LastName, OtherName, Gender, DefaultClass, DefaultStream,
           DefaultSection, DefaultHouse, Category, LIN, PaymentCode, Status
    FROM @Students
    WHERE StudentNumber IS NULL;

    DECLARE @RowId INT = 1, @LastRowId INT = (SELECT ISNULL(MAX(RowId), 0) FROM #NewStudents);
    DECLARE @StudentNumber NVARCHAR(50);

    WHILE @RowId <= @LastRowId
    BEGIN
        EXEC dbo.asst_GenerateStudentNumber @StudentNumber = @StudentNumber OUTPUT;

        SET NOCOUNT OFF;
        INSERT INTO dbo.asst_StudentMaster
            (StudentNumber, FirstName, LastName, OtherName, Gender, DefaultClass, DefaultStream,
             DefaultSection, DefaultHouse, Category, LIN, PaymentCode, Status, EntryDate, ModifiedDate)
        SELECT @StudentNumber, FirstName, LastName, OtherName, Gender, DefaultClass, DefaultStream,
               DefaultSection, DefaultHouse, Category, LIN, PaymentCode, ISNULL(Status, N'Active'),
               GETDATE(), GETDATE()
        FROM #NewStudents
        WHERE RowId = @RowId;
        SET NOCOUNT ON;

        SET @RowId = @RowId + 1;
    END
END
