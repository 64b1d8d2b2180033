/*
 * Exposes read-only parent portal data over HTTP by passing route and query values straight to
 * IParentPortalService and turning its result into a status code. No action reads the request
 * itself or keeps state between calls; the service does every check. When the service reports
 * failure, the parent-wide endpoints (dashboard, students) answer 400 and the per-student
 * endpoints answer 401. The failed result is still sent as the body in both cases.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using LanvoVik.Services;

namespace LanvoVik.Controllers.ParentPortal;

[ApiController]
[Route("api/ParentPortal")]
public sealed class ParentPortalController : ControllerBase
{
    private readonly IParentPortalService _service;

    public ParentPortalController(IParentPortalService service)
    {
        _service = service;
    }

    /// <summary>
    /// The :int constraint means a non-numeric parentId does not match this route at all, so it
    /// gets a 404 and never reaches the service.
    /// </summary>
    [HttpGet("dashboard/{parentId:int}")]
    public async Task<IActionResult> GetDashboard(
        int parentId,
        [FromQuery] string? academicYear = null,
        [FromQuery] string? term = null)
    {
        var result = await _service.GetDashboardAsync(parentId, academicYear, term);
        // Failure maps to 400 here, not 401, because no single student is being checked.
        return result.Success ? Ok(result) : BadRequest(result);
    }

    [HttpGet("students/{parentId:int}")]
    public async Task<IActionResult> GetStudents(
        int parentId,
        [FromQuery] string? academicYear = null,
        [FromQuery] string? term = null)
    {
        var result = await _service.GetStudentsAsync(parentId, academicYear, term);
        return result.Success ? Ok(result) : BadRequest(result);
    }

    /// <summary>
    /// Every per-student endpoint below follows the same shape: a parentId plus a studentNumber,
    /// scoped by academicYear and term.
    /// </summary>
    [HttpGet("authorize/{parentId:int}/{studentNumber}")]
    public async Task<IActionResult> AuthorizeStudent(
        int parentId,
        string studentNumber,
        [FromQuery] string academicYear,
        [FromQuery] string term)
    {
        var result = await _service.AuthorizeStudentAsync(parentId, studentNumber, academicYear, term);
        // A false Success is treated as the parent being refused access to this student, so it
        // returns 401.
        return result.Success ? Ok(result) : Unauthorized(result);
    }

    [HttpGet("attendance/{parentId:int}/{studentNumber}")]
    public async Task<IActionResult> GetAttendance(
        int parentId,
        string studentNumber,
        [FromQuery] string academicYear,
        [FromQuery] string term,
        [FromQuery] DateTime? startDate,
        [FromQuery] DateTime? endDate)
    {
        // startDate and endDate are optional and reach the service as null when the query omits
        // them.
        var result = await _service.GetAttendanceAsync(parentId, studentNumber, academicYear, term, startDate, endDate);
        return result.Success ? Ok(result) : Unauthorized(result);
    }

    [HttpGet("assessment/{parentId:int}/{studentNumber}")]
    public async Task<IActionResult> GetAssessment(
        int parentId,
        string studentNumber,
        [FromQuery] string academicYear,
        [FromQuery] string term)
    {
        var result = await _service.GetAssessmentAsync(parentId, studentNumber, academicYear, term);
        return result.Success ? Ok(result) : Unauthorized(result);
    }

    [HttpGet("finance/{parentId:int}/{studentNumber}")]
    public async Task<IActionResult> GetFinance(
        int parentId,
        string studentNumber,
        [FromQuery] string academicYear,
        [FromQuery] string term)
    {
        var result = await _service.GetFinanceAsync(parentId, studentNumber, academicYear, term);
        return result.Success ? Ok(result) : Unauthorized(result);
    }

    [HttpGet("timetable/{parentId:int}/{studentNumber}")]
    public async Task<IActionResult> GetTimetable(
        int parentId,
        string studentNumber,
        [FromQuery] string academicYear,
        [FromQuery] string term)
    {
        var result = await _service.GetTimetableAsync(parentId, studentNumber, academicYear, term);
        return result.Success ? Ok(result) : Unauthorized(result);
    }
}
