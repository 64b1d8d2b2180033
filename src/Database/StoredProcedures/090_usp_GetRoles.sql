-- Roles by name with their department: all of them, or one (@RoleId), or those of a department or
-- of an active state. The pick-list sends no parameters.
CREATE OR ALTER PROCEDURE dbo.usp_GetRoles
    @RoleId INT = NULL,
    @DepartmentId INT = NULL,
    @IsActive BIT = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT r.RoleId, r.RoleName, r.Description, r.DepartmentId, d.DepartmentName, r.IsActive, r.CreatedAt, r.UpdatedAt
    FROM dbo.Roles r
    LEFT JOIN dbo.Departments d ON d.DepartmentId = r.DepartmentId
    WHERE (@RoleId IS NULL OR r.RoleId = @RoleId)
      AND (@DepartmentId IS NULL OR r.DepartmentId = @DepartmentId)
      AND (@IsActive IS NULL OR r.IsActive = @IsActive)
    ORDER BY r.RoleName, r.RoleId;
END
