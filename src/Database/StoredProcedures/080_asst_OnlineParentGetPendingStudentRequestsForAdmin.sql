-- Every parent's student requests waiting for the school (PENDING links), oldest first.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentGetPendingStudentRequestsForAdmin
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_ParentStudentRows @Status = N'PENDING';
END
