-- Online registrations waiting for the school (PENDING), oldest first.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentGetPendingRegistrations
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_OnlineParentRows @Status = N'PENDING';
END
