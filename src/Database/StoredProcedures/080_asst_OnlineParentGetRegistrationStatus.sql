-- The latest online registration with this phone number and/or username (no row when both are
-- NULL or nothing matches), with the server's clock to compare the expiry date with.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentGetRegistrationStatus
    @PhoneNumber NVARCHAR(50),
    @Username NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;

    SET @PhoneNumber = NULLIF(LTRIM(RTRIM(@PhoneNumber)), N'');
    SET @Username = NULLIF(LTRIM(RTRIM(@Username)), N'');

    SELECT TOP (1) p.ParentId, p.ParentName, p.PhoneNumber, a.Username, p.Status,
           a.RegistrationStudentName, a.RegistrationExpiresDate, GETDATE() AS ServerDate
    FROM dbo.asst_Parent p
    JOIN dbo.asst_ParentOnlineAccount a ON a.ParentId = p.ParentId
    WHERE (@PhoneNumber IS NOT NULL OR @Username IS NOT NULL)
      AND (@PhoneNumber IS NULL OR p.PhoneNumber = @PhoneNumber)
      AND (@Username IS NULL OR a.Username = @Username)
    ORDER BY a.CreatedDate DESC, p.ParentId DESC;
END
