-- The online account with this phone number and username, whatever its status, with its password
-- hash: the caller checks the status and the password.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentLogin
    @PhoneNumber NVARCHAR(50),
    @Username NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT p.ParentId, p.ParentNumber, p.ParentName, p.PhoneNumber, p.AlternativePhone, p.Email,
           p.Address, p.NationalId, p.Occupation, a.Username, a.PasswordHash, p.Status,
           p.CreatedDate, p.ModifiedDate
    FROM dbo.asst_Parent p
    JOIN dbo.asst_ParentOnlineAccount a ON a.ParentId = p.ParentId
    WHERE p.PhoneNumber = @PhoneNumber AND a.Username = @Username;
END
