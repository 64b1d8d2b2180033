-- Parents with online accounts, with the registration's student name and expiry and the number of
-- students each reaches (APPROVED links), filtered by parent and by status (a NULL filter takes
-- all), oldest registration first. Shared by the profile and the pending-registrations list.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentRows
    @ParentId INT = NULL,
    @Status NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT p.ParentId, p.ParentNumber, p.ParentName, p.PhoneNumber, p.AlternativePhone, p.Email,
           p.Address, p.NationalId, p.Occupation, a.Username, p.Status, p.CreatedDate, p.ModifiedDate,
           a.RegistrationStudentName, a.RegistrationExpiresDate,
           (SELECT COUNT(*) FROM dbo.asst_ParentStudent ps
            WHERE ps.ParentId = p.ParentId AND ps.Status = N'APPROVED') AS StudentCount
    FROM dbo.asst_Parent p
    JOIN dbo.asst_ParentOnlineAccount a ON a.ParentId = p.ParentId
    WHERE (@ParentId IS NULL OR p.ParentId = @ParentId)
      AND (@Status IS NULL OR p.Status = @Status)
    ORDER BY a.CreatedDate, p.ParentId;
END
