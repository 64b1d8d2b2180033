/*
 * Serves the student portal over HTTP: an open login call, calls for the Student role keyed by the
 * username in the caller's Name claim, and an admin-only call that provisions accounts. Login,
 * profile, password change and provisioning hand off to the portal service, and its Success flag
 * picks the status code. Attendance, assessment and timetable first look up the caller's profile
 * in the student repository. They then read their data from the parent portal repository by that
 * profile's StudentTermId.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using LanvoVik.DTOs.Students;
using LanvoVik.Repositories;
using LanvoVik.Repositories.Students;
using LanvoVik.Services.Students;
using System.Security.Claims;

namespace LanvoVik.Controllers.Students;

[ApiController]
[Route("api/StudentPortal")]
public sealed class StudentPortalController(IStudentPortalService service, IStudentPortalRepository studentRepository, IParentPortalRepository parentPortalRepository) : ControllerBase
{
    /// <summary>
    /// No Authorize attribute is on this action or the class, so callers need no token; a failed
    /// login returns the result with 401.
    /// </summary>
    [HttpPost("login")]
    public async Task<IActionResult> Login(StudentPortalLoginRequest request, CancellationToken ct)
    {
        var result = await service.LoginAsync(request, ct);
        return result.Success ? Ok(result) : Unauthorized(result);
    }

    [Authorize(Roles = "Student")]
    [HttpGet("me")]
    public async Task<IActionResult> GetProfile(CancellationToken ct)
    {
        // A missing Name claim becomes an empty username, which goes on to the service rather than
        // being rejected here.
        var username = User.FindFirstValue(ClaimTypes.Name) ?? string.Empty;
        var result = await service.GetProfileAsync(username, ct);
        return result.Success ? Ok(result) : NotFound(result);
    }

    [Authorize(Roles = "Student")]
    [HttpPost("change-password")]
    public async Task<IActionResult> ChangePassword(StudentPortalChangePasswordRequest request, CancellationToken ct)
    {
        var username = User.FindFirstValue(ClaimTypes.Name) ?? string.Empty;
        var result = await service.ChangePasswordAsync(username, request, ct);
        return result.Success ? Ok(result) : BadRequest(result);
    }

    [Authorize(Roles = "Student")]
    [HttpGet("attendance")]
    public async Task<IActionResult> GetAttendance(CancellationToken ct)
    {
        // Returns 404 with no body when the caller has no profile or no usable term.
        var profile = await CurrentProfileAsync(ct);
        if (profile is null)
        {
            return NotFound();
        }

        var data = await parentPortalRepository.GetAttendanceAsync(profile.StudentTermId, null, null);
        return Ok(data);
    }

    [Authorize(Roles = "Student")]
    [HttpGet("assessment")]
    public async Task<IActionResult> GetAssessment(CancellationToken ct)
    {
        var profile = await CurrentProfileAsync(ct);
        if (profile is null)
        {
            return NotFound();
        }

        var data = await parentPortalRepository.GetAssessmentAsync(profile.StudentTermId);
        return Ok(data);
    }

    [Authorize(Roles = "Student")]
    [HttpGet("timetable")]
    public async Task<IActionResult> GetTimetable(CancellationToken ct)
    {
        var profile = await CurrentProfileAsync(ct);
        if (profile is null)
        {
            return NotFound();
        }

        var data = await parentPortalRepository.GetTimetableAsync(profile.StudentTermId);
        return Ok(data);
    }

    /// <summary>
    /// A profile whose StudentTermId is zero or negative counts as absent; for a null profile the
    /// lifted comparison is false, so null comes back. Example: a StudentTermId of 0 gives null,
    /// and 17 gives the profile.
    /// </summary>
    private async Task<StudentPortalProfileDto?> CurrentProfileAsync(CancellationToken ct)
    {
        var username = User.FindFirstValue(ClaimTypes.Name) ?? string.Empty;
        var profile = await studentRepository.GetProfileAsync(username, ct);
        return profile?.StudentTermId > 0 ? profile : null;
    }

    /// <summary>
    /// Only the Admin or SystemAdmin roles may provision accounts, and a failure maps to 400.
    /// </summary>
    [Authorize(Roles = "Admin,SystemAdmin")]
    [HttpPost("accounts/provision")]
    public async Task<IActionResult> Provision(StudentPortalProvisionRequest request, CancellationToken ct)
    {
        var result = await service.ProvisionAsync(request, ct);
        return result.Success ? Ok(result) : BadRequest(result);
    }
}
