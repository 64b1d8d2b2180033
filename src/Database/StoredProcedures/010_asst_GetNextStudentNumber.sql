CREATE OR ALTER PROCEDURE dbo.asst_GetNextStudentNumber
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @NextStudentNumber NVARCHAR(50);
    EXEC dbo.asst_GenerateStudentNumber @StudentNumber = @NextStudentNumber OUTPUT;

    SELECT @NextStudentNumber AS NextStudentNumber;
END
