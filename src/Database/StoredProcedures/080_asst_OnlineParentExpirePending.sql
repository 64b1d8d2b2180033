-- PENDING online registrations whose expiry date has passed become EXPIRED; returns how many.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentExpirePending
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE dbo.asst_Parent
    SET Status = N'EXPIRED', ModifiedDate = GETDATE()
    WHERE Status = N'PENDING'
      AND ParentId IN (SELECT ParentId FROM dbo.asst_ParentOnlineAccount WHERE RegistrationExpiresDate <= GETDATE());

    SELECT @@ROWCOUNT AS ExpiredCount;
END
