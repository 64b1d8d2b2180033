namespace LanvoVik.DTOs.Users
{
    /// <summary>
    /// A user account as read back from the user procedures; it carries no password or hash.
    /// </summary>
    public class UserDTO
    {
        public int UserId { get; set; }
        public string Username { get; set; } = string.Empty;
        public string FullName { get; set; } = string.Empty;
        public string? Email { get; set; }
        public string? Telephone { get; set; }
        public int DepartmentId { get; set; }
        public string DepartmentName { get; set; } = string.Empty;
        public int? SectionId { get; set; }
        public string? SectionName { get; set; }
        public int RoleId { get; set; }
        public string RoleName { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public bool IsActive { get; set; }
        public string? SubjectCode { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public DateTime? LastLogin { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime? ExpiryDate { get; set; }
    }

    /// <summary>
    /// The user returned by a successful login: the same fields as UserDTO.
    /// </summary>
    public class LoginResponseDTO : UserDTO
    {
    }

    /// <summary>
    /// Every criterion is optional; a null one leaves that filter open.
    /// </summary>
    public class UserFilterDTO
    {
        public int? DepartmentId { get; set; }
        public int? RoleId { get; set; }
        public string? Status { get; set; }
        public string? SearchTerm { get; set; }
    }

    /// <summary>
    /// Registration payload; the plain Password is hashed before it is stored. A missing FullName
    /// is stored as the Username.
    /// </summary>
    public class CreateUserDTO
    {
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string? FullName { get; set; }
        public string? Email { get; set; }
        public string? Telephone { get; set; }
        public int DepartmentId { get; set; }
        public int? SectionId { get; set; }
        public int RoleId { get; set; }
        public string? SubjectCode { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
    }

    public class UpdateUserDTO
    {
        public int UserId { get; set; }
        public string FullName { get; set; } = string.Empty;
        public string? Email { get; set; }
        public string? Telephone { get; set; }
        public int DepartmentId { get; set; }
        public int RoleId { get; set; }
        public string Status { get; set; } = string.Empty;
        public string? SubjectCode { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
    }

    /// <summary>
    /// Approval assigns the teaching scope (subject, year, term, class, stream) along with it.
    /// </summary>
    public class ApproveUserDTO
    {
        public int UserId { get; set; }
        public string? SubjectCode { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
    }
}
