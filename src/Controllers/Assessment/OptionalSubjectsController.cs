/*
 * Exposes HTTP endpoints under api/OptionalSubjects for configuring a class's subjects and
 * managing each student's optional-subject enrollment, and forwards each request's query or body
 * values to the injected IOptionalSubjectsService. The read actions return the service's lists
 * directly, except missing-optional-subjects, which wraps its list in ApiResponseDTO. Each write
 * action maps a false result from the service to 400. configure-class and save-student-subjects
 * also turn caught exceptions into 400 rather than 500, while the remaining actions have no
 * exception handlers.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using LanvoVik.DTOs.Assessment;
using LanvoVik.DTOs.Common;
using LanvoVik.Services.Assessment;

namespace LanvoVik.Controllers.Assessment;

[ApiController]
[Route("api/[controller]")]
public class OptionalSubjectsController : ControllerBase
{
    private readonly IOptionalSubjectsService _optionalSubjectsService;

    public OptionalSubjectsController(IOptionalSubjectsService optionalSubjectsService)
    {
        _optionalSubjectsService = optionalSubjectsService;
    }

    [HttpGet("class-subjects")]
    public async Task<ActionResult<List<ClassSubjectDTO>>> GetClassSubjects(
        [FromQuery] string academicYear,
        [FromQuery] string term,
        [FromQuery] string @class)
    {
        // The @ prefix lets the C# keyword serve as a parameter name, so the value binds from the
        // query key "class".
        var result = await _optionalSubjectsService.GetClassSubjectsAsync(academicYear, term, @class);
        return Ok(result);
    }

    [HttpPost("configure-class")]
    public async Task<IActionResult> ConfigureClassSubjects(
    [FromBody] ClassSubjectConfigDTO config)
    {
        try
        {
            // A null body, a null Subjects list and an empty Subjects list are each rejected
            // before the service is called.
            if (config == null || config.Subjects == null || !config.Subjects.Any())
            {
                return BadRequest(new ApiResponse
                {
                    Success = false,
                    Message = "No subjects provided"
                });
            }

            var success = await _optionalSubjectsService.ConfigureClassSubjectsAsync(config);

            if (!success)
            {
                return BadRequest(new ApiResponse
                {
                    Success = false,
                    Message = "Failed to configure class subjects"
                });
            }

            // The reported count is the number of subjects submitted in the request, not a figure
            // returned by the service.
            return Ok(new ApiResponse
            {
                Success = true,
                Message = "Class subjects configured successfully",
                Data = new { subjectsConfigured = config.Subjects.Count }
            });
        }
        catch (Exception ex)
        {
            // Exceptions are reported as 400 with the exception message, not 500.
            return BadRequest(new ApiResponse
            {
                Success = false,
                Message = "Error: " + ex.Message
            });
        }
    }

    // GET: api/OptionalSubjects/optional-entry?academicYear=2025&term=1&className=Form1&stream=A&category=Science
    [HttpGet("optional-entry")]
    public async Task<ActionResult<List<StudentEnrollmentDTO>>> LoadOptionalSubjectsEntry(
        string academicYear,
        string term,
        string className,
        string? stream = null,
        string? category = null)
    {
        // These parameters have no [FromQuery], but ApiController binds simple-type parameters
        // that are not in the route from the query string. stream and category default to null
        // when absent.
        var students = await _optionalSubjectsService.LoadOptionalSubjectsEntryAsync(
            academicYear,
            term,
            className,
            stream,
            category);

        return Ok(students);
    }

    [HttpPost("register-subject")]
    public async Task<IActionResult> ManageStudentEnrollment(
        [FromBody] EnrollmentRequestDTO request)
    {
        // There is no try/catch, so exceptions from the service propagate to the framework.
        var success = await _optionalSubjectsService.ManageStudentEnrollmentAsync(request);

        if (!success)
            return BadRequest(new { message = "Failed to manage student enrollment" });

        // The verb is built by lowercasing Action and appending "ed". For example, Action "Add"
        // and SubjectCode "BIO" give "Successfully added students in BIO".
        return Ok(new { message = $"Successfully {request.Action.ToLower()}ed students in {request.SubjectCode}" });
    }

    [HttpPost("save-student-subjects")]
    public async Task<IActionResult> SaveStudentOptionalSubjects(
        [FromBody] StudentOptionalSubjectsRequestDTO request)
    {
        try
        {
            // A missing or unparseable body reaches this check as null.
            if (request == null)
            {
                return BadRequest(new { message = "Request cannot be null" });
            }

            // ← SubjectCodes can be empty (removing all subjects)
            request.SubjectCodes ??= new List<string>();

            var result = await _optionalSubjectsService.SaveStudentOptionalSubjectsAsync(
                request.StudentTermId,
                request.SubjectCodes);

            // Only a false result from the service is reported as a failure here, and exceptions
            // are handled below.
            if (!result)
            {
                return BadRequest(new { message = "Failed to save student optional subjects" });
            }

            return Ok(new { message = "Student optional subjects saved successfully" });
        }
        catch (SqlException sqlEx)
        {
            // SqlException is caught first so database errors get their own prefix. Both handlers
            // still return 400.
            return BadRequest(new { message = "Database error: " + sqlEx.Message });
        }
        catch (Exception ex)
        {
            return BadRequest(new { message = "Error: " + ex.Message });
        }
    }

    [HttpGet("available-subjects")]
    public async Task<ActionResult<List<AvailableOptionalSubjectDTO>>> GetAvailableOptionalSubjects(
    [FromQuery] int studentTermId,
    [FromQuery] string @class)
    {
        // Unlike save-student-subjects, this returns the service list with no wrapper and no error
        // handling.
        var result = await _optionalSubjectsService.GetAvailableOptionalSubjectsAsync(studentTermId, @class);
        return Ok(result);
    }


    [HttpGet("missing-optional-subjects")]
    public async Task<ActionResult<ApiResponseDTO<List<MissingOptionalSubjectDto>>>> GetMissingOptionalSubjects(
    [FromQuery] string academicYear,
    [FromQuery] string sourceTerm,
    [FromQuery] string targetTerm,
    [FromQuery] string className,
    [FromQuery] string? stream = null,
    [FromQuery] string? category = null)
    {
        // Both the source and target terms are forwarded with the other filters, and the result
        // goes out as ApiResponseDTO data with a null message.
        var result = await _optionalSubjectsService.GetMissingOptionalSubjectsAsync(
            academicYear,
            sourceTerm,
            targetTerm,
            className,
            stream,
            category);

        return Ok(ApiResponseDTO<List<MissingOptionalSubjectDto>>.Ok(result, null));
    }
}
