-- Stores a new password hash for an online parent; returns Success = 1, no row when the parent has
-- no online account.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentChangePassword
    @ParentId INT,
    @PasswordHash NVARCHAR(500)
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE dbo.asst_ParentOnlineAccount
    SET PasswordHash = @PasswordHash, ModifiedDate = GETDATE()
    WHERE ParentId = @ParentId;

    IF @@ROWCOUNT > 0 SELECT CAST(1 AS BIT) AS Success;
END
