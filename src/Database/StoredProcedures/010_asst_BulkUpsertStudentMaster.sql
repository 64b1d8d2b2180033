-- Imports student master rows: a row whose number exists updates that student (a NULL value keeps
-- the stored one), any other row is inserted; a row without a number gets a generated one. Only
-- the MERGE and the inserts report row counts, so the caller's count is the rows processed. All
-- rows are saved or none.
CREATE OR ALTER PROCEDURE dbo.asst_BulkUpsertStudentMaster
    @Students dbo.StudentMasterBulkTVP READONLY
AS
BEGIN
    SET NOCOUNT OFF;

    BEGIN TRY
        BEGIN TRANSACTION;

        MERGE dbo.asst_StudentMaster AS target
        USING (SELECT LTRIM(RTRIM(StudentNumber)) AS StudentNumber, FirstName, LastName, OtherName, Gender,
                      DefaultClass, DefaultStream, DefaultSection, DefaultHouse, Category, LIN, PaymentCode, Status
               FROM @Students
               WHERE StudentNumber IS NOT NULL) AS source
        ON target.StudentNumber = source.StudentNumber
        WHEN MATCHED THEN UPDATE SET
            FirstName = ISNULL(source.FirstName, target.FirstName),
            LastName = ISNULL(source.LastName, target.LastName),
            OtherName = ISNULL(source.OtherName, target.OtherName),
            Gender = ISNULL(source.Gender, target.Gender),
            DefaultClass = ISNULL(source.DefaultClass, target.DefaultClass),
            DefaultStream = ISNULL(source.DefaultStream, target.DefaultStream),
            DefaultSection = ISNULL(source.DefaultSection, target.DefaultSection),
            DefaultHouse = ISNULL(source.DefaultHouse, target.DefaultHouse),
            Category = ISNULL(source.Category, target.Category),
            LIN = ISNULL(source.LIN, target.LIN),
            PaymentCode = ISNULL(source.PaymentCode, target.PaymentCode),
            Status = ISNULL(source.Status, target.Status),
            ModifiedDate = GETDATE()
        WHEN NOT MATCHED THEN
            INSERT (StudentNumber, FirstName, LastName, OtherName, Gender, DefaultClass, DefaultStream,
                    DefaultSection, DefaultHouse, Category, LIN, PaymentCode, Status, EntryDate, ModifiedDate)
            VALUES (source.StudentNumber, source.FirstName, source.LastName, source.OtherName, source.Gender,
                    source.DefaultClass, source.DefaultStream, source.DefaultSection, source.DefaultHouse,
                    source.Category, source.LIN, source.PaymentCode, ISNULL(source.Status, N'Active'),
                    GETDATE(), GETDATE());

        EXEC dbo.asst_InsertStudentsWithoutNumber @Students = @Students;

        COMMIT TRANSACTION;
    END TRY
    BEGIN CATCH
        IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION;
        THROW;
    END CATCH
END
