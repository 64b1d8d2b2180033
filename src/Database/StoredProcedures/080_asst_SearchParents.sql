-- Parent rows with the number of students each reaches (APPROVED links). @SearchTerm matches the
-- name, number, phones, e-mail or national id; a NULL term lists every parent. asst_GetAllParents
-- and asst_GetParentById call it, the latter with @ParentId.
CREATE OR ALTER PROCEDURE dbo.asst_SearchParents
    @SearchTerm NVARCHAR(150) = NULL,
    @ParentId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SET @SearchTerm = NULLIF(LTRIM(RTRIM(@SearchTerm)), N'');

    SELECT p.ParentId, p.ParentNumber, p.ParentName, p.PhoneNumber, p.AlternativePhone, p.Email,
           p.Address, p.NationalId, p.Occupation, p.Status, p.CreatedDate, p.ModifiedDate,
           (SELECT COUNT(*) FROM dbo.asst_ParentStudent ps
            WHERE ps.ParentId = p.ParentId AND ps.Status = N'APPROVED') AS StudentCount
    FROM dbo.asst_Parent p
    WHERE (@ParentId IS NULL OR p.ParentId = @ParentId)
      AND (@SearchTerm IS NULL
           OR p.ParentName LIKE N'%' + @SearchTerm + N'%'
           OR p.ParentNumber LIKE N'%' + @SearchTerm + N'%'
           OR p.PhoneNumber LIKE N'%' + @SearchTerm + N'%'
           OR p.AlternativePhone LIKE N'%' + @SearchTerm + N'%'
           OR p.Email LIKE N'%' + @SearchTerm + N'%'
           OR p.NationalId LIKE N'%' + @SearchTerm + N'%')
    ORDER BY p.ParentName, p.ParentId;
END
