-- Inserts the imported rows whose number is not taken yet (rows with a taken number are skipped);
-- a row without a number gets a generated one. The caller's count is the rows inserted.
-- All rows are saved or none.
CREATE OR ALTER PROCEDURE dbo.asst_BulkInsertStudentMaster
    @Students dbo.StudentMasterBulkTVP READONLY
AS
BEGIN
    SET NOCOUNT OFF;

    BEGIN TRY
        BEGIN TRANSACTION;

        INSERT INTO dbo.asst_StudentMaster
            (StudentNumber, FirstName, LastName, OtherName, Gender, DefaultClass, DefaultStream,
             DefaultSection, DefaultHouse, Category, LIN, PaymentCode, Status, EntryDate, ModifiedDate)
        SELECT LTRIM(RTRIM(s.StudentNumber)), s.FirstName, s.LastName, s.OtherName, s.Gender, s.DefaultClass,
               s.DefaultStream, s.DefaultSection, s.DefaultHouse, s.Category, s.LIN, s.PaymentCode,
               ISNULL(s.Status, N'Active'), GETDATE(), GETDATE()
        FROM @Students s
        WHERE s.StudentNumber IS NOT NULL
          AND NOT EXISTS (SELECT 1 FROM dbo.asst_StudentMaster m
                          WHERE m.StudentNumber = LTRIM(RTRIM(s.StudentNumber)));

        EXEC dbo.asst_InsertStudentsWithoutNumber @Students = @Students;

        COMMIT TRANSACTION;
    END TRY
    BEGIN CATCH
        IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION;
        THROW;
    END CATCH
END
