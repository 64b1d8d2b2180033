/*
 * Exposes HTTP endpoints for reading, creating, updating and deleting subject papers and paper
 * components, plus a read-only list of subjects. Each action hands its work to the injected paper
 * or subject service and wraps the result in the ApiResponseDTO envelope, so success and failure
 * bodies have the same shape. A null or false result from the service becomes a 404, and a failed
 * model-state check becomes a 400 before the service is called. Create and update actions pass the
 * caller's identity name to the service alongside the request body.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using LanvoVik.DTOs.Assessment;
using LanvoVik.DTOs.Common;
using LanvoVik.Models.Enums;
using LanvoVik.Services.Assessment;

namespace LanvoVik.Controllers.Assessment;

/// <summary>
/// The route template resolves to api/Paper, so every route below is relative to that prefix, for
/// example api/Paper/components/5.
/// </summary>
[ApiController]
[Route("api/[controller]")]
public class PaperController : ControllerBase
{
    /// <summary>
    /// Handles every subject-paper and paper-component operation in this controller.
    /// </summary>
    private readonly IPaperService _paperService;
    /// <summary>
    /// Used only to list subjects.
    /// </summary>
    private readonly ISubjectService _subjectService;
    private readonly ILogger<PaperController> _logger;

    public PaperController(IPaperService paperService, ISubjectService subjectService, ILogger<PaperController> logger)
    {
        _paperService = paperService;
        _subjectService = subjectService;
        _logger = logger;
    }

    // ==================== Subject Papers ====================
    [HttpGet("subject-papers")]
    public async Task<ActionResult<ApiResponseDTO<IEnumerable<SubjectPaperDTO>>>> GetAllSubjectPapers()
    {
        var papers = await _paperService.GetAllSubjectPapersAsync();
        return Ok(ApiResponseDTO<IEnumerable<SubjectPaperDTO>>.Ok(papers));
    }

    /// <summary>
    /// A literal segment is preferred over a parameter segment in routing, so subject-papers/search
    /// reaches this action rather than the {id} route. An omitted subjectCode reaches the service
    /// as null, and the service decides how to filter on it.
    /// </summary>
    [HttpGet("subject-papers/search")]
    public async Task<ActionResult<ApiResponseDTO<IEnumerable<SubjectPaperDTO>>>> GetSubjectPapers(
        [FromQuery] string? subjectCode = null)
    {
        var papers = await _paperService.GetSubjectPapersAsync(subjectCode);
        return Ok(ApiResponseDTO<IEnumerable<SubjectPaperDTO>>.Ok(papers));
    }

    /// <summary>
    /// The service signals a missing record by returning null, which this action turns into a 404
    /// with a failure envelope.
    /// </summary>
    [HttpGet("subject-papers/{id}")]
    public async Task<ActionResult<ApiResponseDTO<SubjectPaperDTO>>> GetSubjectPaperById(int id)
    {
        var paper = await _paperService.GetSubjectPaperByIdAsync(id);
        if (paper == null) return NotFound(ApiResponseDTO<SubjectPaperDTO>.Fail("Subject paper not found"));
        return Ok(ApiResponseDTO<SubjectPaperDTO>.Ok(paper));
    }

    [HttpPost("subject-papers")]
    public async Task<ActionResult<ApiResponseDTO<SubjectPaperDTO>>> CreateSubjectPaper([FromBody] SubjectPaperCreateDTO dto)
    {
        // When binding or validation fails, this returns a 400 with a generic message and never
        // calls the service.
        if (!ModelState.IsValid) return BadRequest(ApiResponseDTO<SubjectPaperDTO>.Fail("Invalid data"));
        // The name is null when the request has no identity, and it is still passed to the
        // service.
        var username = User.Identity?.Name;
        var result = await _paperService.CreateSubjectPaperAsync(dto, username);
        return Ok(ApiResponseDTO<SubjectPaperDTO>.Ok(result, "Subject paper created successfully"));
    }

    [HttpPut("subject-papers/{id}")]
    public async Task<ActionResult<ApiResponseDTO<SubjectPaperDTO>>> UpdateSubjectPaper(int id, [FromBody] SubjectPaperCreateDTO dto)
    {
        if (!ModelState.IsValid) return BadRequest(ApiResponseDTO<SubjectPaperDTO>.Fail("Invalid data"));
        var username = User.Identity?.Name;
        var result = await _paperService.UpdateSubjectPaperAsync(id, dto, username);
        // Update reports an unknown id as null, so a missing record gives a 404 instead of
        // creating a new one.
        if (result == null) return NotFound(ApiResponseDTO<SubjectPaperDTO>.Fail("Subject paper not found"));
        return Ok(ApiResponseDTO<SubjectPaperDTO>.Ok(result, "Subject paper updated successfully"));
    }

    [HttpDelete("subject-papers/{id}")]
    public async Task<ActionResult<ApiResponseDTO<object>>> DeleteSubjectPaper(int id)
    {
        // The service reports whether a record was deleted with a boolean. False gives a 404, and
        // success returns an envelope whose data is null.
        var result = await _paperService.DeleteSubjectPaperAsync(id);
        if (!result) return NotFound(ApiResponseDTO<object>.Fail("Subject paper not found"));
        return Ok(ApiResponseDTO<object>.Ok(null, "Subject paper deleted successfully"));
    }

    // ==================== Paper Components ====================
    [HttpGet("components")]
    public async Task<ActionResult<ApiResponseDTO<IEnumerable<PaperComponentDTO>>>> GetAllPaperComponents()
    {
        var components = await _paperService.GetAllPaperComponentsAsync();
        return Ok(ApiResponseDTO<IEnumerable<PaperComponentDTO>>.Ok(components));
    }

    /// <summary>
    /// Both filters are optional and are passed to the service unchanged, so a request may give
    /// either one, both or neither. As with subject papers, the literal search segment takes
    /// precedence over components/{id}.
    /// </summary>
    [HttpGet("components/search")]
    public async Task<ActionResult<ApiResponseDTO<IEnumerable<PaperComponentDTO>>>> GetPaperComponents(
        [FromQuery] int? paperId = null,
        [FromQuery] string? subjectCode = null)
    {
        var components = await _paperService.GetPaperComponentsAsync(paperId, subjectCode);
        return Ok(ApiResponseDTO<IEnumerable<PaperComponentDTO>>.Ok(components));
    }

    [HttpGet("components/{id}")]
    public async Task<ActionResult<ApiResponseDTO<PaperComponentDTO>>> GetPaperComponentById(int id)
    {
        var component = await _paperService.GetPaperComponentByIdAsync(id);
        if (component == null) return NotFound(ApiResponseDTO<PaperComponentDTO>.Fail("Paper component not found"));
        return Ok(ApiResponseDTO<PaperComponentDTO>.Ok(component));
    }

    [HttpPost("components")]
    public async Task<ActionResult<ApiResponseDTO<PaperComponentDTO>>> CreatePaperComponent([FromBody] PaperComponentCreateDTO dto)
    {
        if (!ModelState.IsValid) return BadRequest(ApiResponseDTO<PaperComponentDTO>.Fail("Invalid data"));
        var username = User.Identity?.Name;
        // Unlike update, create has no not-found branch, so whatever the service returns is
        // wrapped as a success.
        var result = await _paperService.CreatePaperComponentAsync(dto, username);
        return Ok(ApiResponseDTO<PaperComponentDTO>.Ok(result, "Paper component created successfully"));
    }

    [HttpPut("components/{id}")]
    public async Task<ActionResult<ApiResponseDTO<PaperComponentDTO>>> UpdatePaperComponent(int id, [FromBody] PaperComponentCreateDTO dto)
    {
        if (!ModelState.IsValid) return BadRequest(ApiResponseDTO<PaperComponentDTO>.Fail("Invalid data"));
        var username = User.Identity?.Name;
        var result = await _paperService.UpdatePaperComponentAsync(id, dto, username);
        // A null result from the service is read as an unknown component id.
        if (result == null) return NotFound(ApiResponseDTO<PaperComponentDTO>.Fail("Paper component not found"));
        return Ok(ApiResponseDTO<PaperComponentDTO>.Ok(result, "Paper component updated successfully"));
    }

    [HttpDelete("components/{id}")]
    public async Task<ActionResult<ApiResponseDTO<object>>> DeletePaperComponent(int id)
    {
        // Behaves like subject-paper deletion: a false result means no component had that id.
        var result = await _paperService.DeletePaperComponentAsync(id);
        if (!result) return NotFound(ApiResponseDTO<object>.Fail("Paper component not found"));
        return Ok(ApiResponseDTO<object>.Ok(null, "Paper component deleted successfully"));
    }

    // ==================== Subjects ====================
    [HttpGet("subjects")]
    public async Task<ActionResult<ApiResponseDTO<IEnumerable<SubjectDTO>>>> GetAllSubjects()
    {
        // This is the only action that uses the subject service. It has no filter or lookup by id,
        // so the whole list comes back in one envelope.
        var subjects = await _subjectService.GetAllSubjectsAsync();
        return Ok(ApiResponseDTO<IEnumerable<SubjectDTO>>.Ok(subjects));
    }
}
