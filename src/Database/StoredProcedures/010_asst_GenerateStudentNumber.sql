-- The next free student number: STD followed by at least five digits, counting on from the highest
-- StudentId and skipping numbers already taken. Used by every procedure that creates a student
-- without a number, and by asst_GetNextStudentNumber to show the number the next create will get.
CREATE OR ALTER PROCEDURE dbo.asst_GenerateStudentNumber
    @StudentNumber NVARCHAR(50) OUTPUT
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @Next INT = (SELECT ISNULL(MAX(StudentId), 0) FROM dbo.asst_StudentMaster);
    SET @StudentNumber = NULL;

    WHILE @StudentNumber IS NULL
        OR EXISTS (SELECT 1 FROM dbo.asst_StudentMaster WHERE StudentNumber = @StudentNumber)
    BEGIN
        SET @Next = @Next + 1;
        SET @StudentNumber = N'STD' + CASE WHEN @Next < 100000
            THEN RIGHT(N'0000' + CAST(@Next AS NVARCHAR(10)), 5)
            ELSE CAST(@Next AS NVARCHAR(10)) END;
    END
END
