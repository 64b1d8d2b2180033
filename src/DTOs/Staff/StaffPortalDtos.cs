using System;

namespace LanvoVik.DTOs.Staff;

/// <summary>
/// The staff record matched by a staff number and telephone pair at signup.
/// </summary>
public class StaffPortalVerifiedDto
{
    public int StaffId { get; set; }
    public string StaffNumber { get; set; } = string.Empty;
    public string StaffName { get; set; } = string.Empty;
    public string? PhoneNumber { get; set; }
    public string? PhotoPath { get; set; }
    public string? Status { get; set; }
}

/// <summary>
/// An existing portal account found for a staff member or a username.
/// </summary>
public class StaffPortalAccountDto
{
    public int AccountId { get; set; }
    public int StaffId { get; set; }
    public string Username { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
}

/// <summary>
/// A new signup as stored: the password only as its hash and salt.
/// </summary>
public class StaffPortalSignupCreateDto
{
    public int StaffId { get; set; }
    public string Username { get; set; } = string.Empty;
    public string PasswordHash { get; set; } = string.Empty;
    public string PasswordSalt { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
}

/// <summary>
/// Login lookup row; it carries the stored hash and salt and stays inside the service.
/// </summary>
public class StaffPortalLoginAccountDto
{
    public int AccountId { get; set; }
    public int StaffId { get; set; }
    public string Username { get; set; } = string.Empty;
    public string PasswordHash { get; set; } = string.Empty;
    public string PasswordSalt { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
}

/// <summary>
/// The signed-in staff member with the current term record, when there is one.
/// </summary>
public class StaffPortalSessionDto
{
    public int StaffId { get; set; }
    public int? StaffTermlyId { get; set; }
    public string StaffNumber { get; set; } = string.Empty;
    public string StaffName { get; set; } = string.Empty;
    public string? PhoneNumber { get; set; }
    public string? PhotoPath { get; set; }
    public string? DepartmentName { get; set; }
    public string? PositionName { get; set; }
    public string? StaffCategory { get; set; }
    public string? AcademicYear { get; set; }
    public string? Term { get; set; }
}

/// <summary>
/// A signup waiting for an administrator's decision.
/// </summary>
public class StaffPortalPendingSignupDto
{
    public int AccountId { get; set; }
    public int StaffId { get; set; }
    public string StaffNumber { get; set; } = string.Empty;
    public string StaffName { get; set; } = string.Empty;
    public string? PhoneNumber { get; set; }
    public string? PhotoPath { get; set; }
    public string Username { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
    public DateTime RequestedDate { get; set; }
}

/// <summary>
/// One student's mark in a lesson register. A blank Status is saved as PRESENT.
/// </summary>
public class StaffLessonAttendanceRecordDto
{
    public int? StudentTermId { get; set; }
    public string StudentNumber { get; set; } = string.Empty;
    public string? Status { get; set; }
    public string? Remarks { get; set; }
}

/// <summary>
/// The signup as submitted: it waits for approval until ExpiresAt.
/// </summary>
public class StaffPortalSignupResultDto
{
    public int AccountId { get; set; }
    public int StaffId { get; set; }
    public string Username { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
}

/// <summary>
/// Outcome of a login: on success the session, otherwise a message saying why it was refused.
/// </summary>
public class StaffPortalLoginResultDto
{
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
    public StaffPortalSessionDto? Session { get; set; }
}
