namespace LanvoVik.DTOs.Students;

/// <summary>
/// The signed-in student with the current active term placement. StudentTermId is 0 when the
/// student has no active term row.
/// </summary>
public sealed class StudentPortalProfileDto
{
    public int StudentId { get; set; }
    public string StudentNumber { get; set; } = string.Empty;
    public string StudentName { get; set; } = string.Empty;
    public string? Gender { get; set; }
    public string? House { get; set; }
    public int StudentTermId { get; set; }
    public string? AcademicYear { get; set; }
    public string? Term { get; set; }
    public string? Class { get; set; }
    public string? Stream { get; set; }
    public string? Section { get; set; }
    public string? Category { get; set; }
}

public sealed class StudentPortalLoginRequest
{
    public string StudentNumber { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}

/// <summary>
/// A successful login: the bearer token, when it expires (UTC), whether the student must change
/// the password first, and the profile.
/// </summary>
public sealed class StudentPortalLoginResponse
{
    public string Token { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
    public bool MustChangePassword { get; set; }
    public StudentPortalProfileDto? Profile { get; set; }
}

public sealed class StudentPortalChangePasswordRequest
{
    public string CurrentPassword { get; set; } = string.Empty;
    public string NewPassword { get; set; } = string.Empty;
}

/// <summary>
/// Admin payload that creates a student's portal login or resets its password; the plain
/// Password is hashed by the service and never stored.
/// </summary>
public sealed class StudentPortalProvisionRequest
{
    public string StudentNumber { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}
