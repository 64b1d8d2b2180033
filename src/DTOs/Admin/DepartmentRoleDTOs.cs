/*
 * Read, create and update shapes for departments and for roles, where a role may point at a
 * department through a nullable DepartmentId. The read shapes carry CreatedAt and a nullable
 * UpdatedAt, and the create and update bodies carry neither. Create and update bodies default
 * IsActive to true, so a body that omits it arrives active.
 */
namespace LanvoVik.DTOs.Admin
{
    public class DepartmentDTO
    {
        public int DepartmentId { get; set; }
        public string DepartmentName { get; set; } = string.Empty;
        public string? Description { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Nullable, unlike CreatedAt, so a department may come back without an update time.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
    }

    public class CreateDepartmentDTO
    {
        public string DepartmentName { get; set; } = string.Empty;
        public string? Description { get; set; }
        public bool IsActive { get; set; } = true;
    }

    public class UpdateDepartmentDTO
    {
        public int DepartmentId { get; set; }
        public string DepartmentName { get; set; } = string.Empty;
        public string? Description { get; set; }
        public bool IsActive { get; set; } = true;
    }

    public class RoleDTO
    {
        public int RoleId { get; set; }
        public string RoleName { get; set; } = string.Empty;
        public string? Description { get; set; }
        public int? DepartmentId { get; set; }
        public string? DepartmentName { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }

    public class CreateRoleDTO
    {
        public string RoleName { get; set; } = string.Empty;
        public string? Description { get; set; }
        /// <summary>
        /// Null leaves the role outside any department.
        /// </summary>
        public int? DepartmentId { get; set; }
        public bool IsActive { get; set; } = true;
    }

    public class UpdateRoleDTO
    {
        public int RoleId { get; set; }
        public string RoleName { get; set; } = string.Empty;
        public string? Description { get; set; }
        /// <summary>
        /// Nullable here too, so an update body can carry a role with no department.
        /// </summary>
        public int? DepartmentId { get; set; }
        public bool IsActive { get; set; } = true;
    }
}
