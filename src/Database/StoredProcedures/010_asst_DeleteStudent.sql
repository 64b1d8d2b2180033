-- Deletes a student and the student's term rows. Only the master row's DELETE reports a row count:
-- the caller answers 404 when it is 0.
CREATE OR ALTER PROCEDURE dbo.asst_DeleteStudent
    @StudentNumber NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.asst_StudentTerm WHERE StudentNumber = @StudentNumber;

    SET NOCOUNT OFF;
    DELETE FROM dbo.asst_StudentMaster WHERE StudentNumber = @StudentNumber;
END
