-- Departments by name: all of them, or one (@DepartmentId), or only active or inactive ones
-- (@IsActive). The pick-list sends no parameters.
CREATE OR ALTER PROCEDURE dbo.usp_GetDepartments
    @DepartmentId INT = NULL,
    @IsActive BIT = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT DepartmentId, DepartmentName, Description, IsActive, CreatedAt, UpdatedAt
    FROM dbo.Departments
    WHERE (@DepartmentId IS NULL OR DepartmentId = @DepartmentId)
      AND (@IsActive IS NULL OR IsActive = @IsActive)
    ORDER BY DepartmentName, DepartmentId;
END
