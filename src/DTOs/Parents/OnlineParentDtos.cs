/*
 * Holds the request and response shapes for online parent accounts: the registration, login and
 * password-change bodies, a lookup row for sign-in, a caller-facing account view and a
 * registration-status check. Only the three request bodies carry a plain password, and only
 * OnlineParentAuthDTO carries a hash. Neither of the two response shapes has a credential field.
 */
namespace LanvoVik.DTOs.Parents
{
    /// <summary>
    /// Self-registration by a parent; the plain Password is hashed by the service and never
    /// stored.
    /// </summary>
    public class OnlineParentRegisterDTO
    {
        /// <summary>
        /// Non-nullable strings with empty defaults, so an omitted required field binds as an empty
        /// string and blank checks must test for empty rather than null.
        /// </summary>
        public string ParentName { get; set; } = string.Empty;
        public string PhoneNumber { get; set; } = string.Empty;
        public string? AlternativePhone { get; set; }
        public string? Email { get; set; }
        public string? Address { get; set; }
        public string? NationalId { get; set; }
        public string? Occupation { get; set; }
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string RegistrationStudentName { get; set; } = string.Empty;
    }

    public class OnlineParentLoginDTO
    {
        /// <summary>
        /// Carries both PhoneNumber and Username beside the password, and each defaults to empty
        /// when left out.
        /// </summary>
        public string PhoneNumber { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
    }

    public class OnlineParentPasswordChangeDTO
    {
        /// <summary>
        /// Carries only the two passwords and no account id.
        /// </summary>
        public string CurrentPassword { get; set; } = string.Empty;
        public string NewPassword { get; set; } = string.Empty;
    }

    /// <summary>
    /// Login lookup row; it carries the stored PasswordHash and stays inside the service.
    /// </summary>
    public class OnlineParentAuthDTO
    {
        public int ParentId { get; set; }
        public string ParentNumber { get; set; } = string.Empty;
        public string ParentName { get; set; } = string.Empty;
        public string? PhoneNumber { get; set; }
        public string? AlternativePhone { get; set; }
        public string? Email { get; set; }
        public string? Address { get; set; }
        public string? NationalId { get; set; }
        public string? Occupation { get; set; }
        public string? Username { get; set; }
        public string? PasswordHash { get; set; }
        public string? Status { get; set; }
        /// <summary>
        /// Dates are nullable here, while ParentPortalParentDTO declares CreatedDate as
        /// non-nullable.
        /// </summary>
        public DateTime? CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }

    /// <summary>
    /// An online parent account as returned to callers; it has no password field.
    /// </summary>
    public class OnlineParentDTO
    {
        /// <summary>
        /// Has the same fields as OnlineParentAuthDTO minus PasswordHash, plus the registration
        /// fields and StudentCount.
        /// </summary>
        public int ParentId { get; set; }
        public string ParentNumber { get; set; } = string.Empty;
        public string ParentName { get; set; } = string.Empty;
        public string? PhoneNumber { get; set; }
        public string? AlternativePhone { get; set; }
        public string? Email { get; set; }
        public string? Address { get; set; }
        public string? NationalId { get; set; }
        public string? Occupation { get; set; }
        public string? Username { get; set; }
        public string? Status { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string? RegistrationStudentName { get; set; }
        public DateTime? RegistrationExpiresDate { get; set; }
        public int StudentCount { get; set; }
    }

    /// <summary>
    /// ServerDate is the database's clock, so RegistrationExpiresDate can be compared with it.
    /// </summary>
    public class OnlineParentRegistrationStatusDTO
    {
        public int ParentId { get; set; }
        public string? ParentName { get; set; }
        public string? PhoneNumber { get; set; }
        public string? Username { get; set; }
        public string? Status { get; set; }
        public string? RegistrationStudentName { get; set; }
        public DateTime? RegistrationExpiresDate { get; set; }
        /// <summary>
        /// Non-nullable while RegistrationExpiresDate is nullable, so a comparison between them
        /// must handle a missing expiry.
        /// </summary>
        public DateTime ServerDate { get; set; }
    }
}
