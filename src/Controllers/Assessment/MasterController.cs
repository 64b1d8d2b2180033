/*
 * Exposes HTTP endpoints under api/Master for student master records: fetching the next student
 * number, creating, upserting and deleting one student, a filtered paged listing, an enrollment
 * dashboard, and bulk insert, update and upsert of student lists. Each action passes its input to
 * the injected IStudentMasterService and turns the result, or an exception where it catches one,
 * into a status code. The controller keeps no state beyond its two injected dependencies. Response
 * shapes differ: next-number, upsert, create and delete use ApiResponseDTO, the listing returns
 * the service result unwrapped, the dashboard uses an anonymous object, and the bulk actions use
 * the nested BulkOperationResponse.
 */
using Microsoft.AspNetCore.Mvc;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Master;
using LanvoVik.Services.Master;

namespace LanvoVik.Controllers.Assessment;

[ApiController]
[Route("api/[controller]")]
public class MasterController : ControllerBase
{
    /// <summary>
    /// All data access goes through this service, and each action calls it at most once, after its
    /// own input checks pass.
    /// </summary>
    private readonly IStudentMasterService _studentService;
    private readonly ILogger<MasterController> _logger;

    public MasterController(
        IStudentMasterService studentService,
        ILogger<MasterController> logger)
    {
        _studentService = studentService;
        _logger = logger;
    }

    // GET: api/Master/next-number
    [HttpGet("next-number")]
    public async Task<ActionResult<ApiResponseDTO<string>>> GetNextStudentNumber()
    {
        // There is no try/catch here, so a failure in the service reaches the framework's
        // exception handling rather than producing an ApiResponseDTO failure body.
        var number = await _studentService.GetNextStudentNumberAsync();
        return Ok(ApiResponseDTO<string>.Ok(number, null));
    }

    // POST: api/Master/upsert
    [HttpPost("upsert")]
    public async Task<ActionResult<ApiResponseDTO<StudentMasterDTOs>>> UpsertStudent([FromBody] StudentCreateDTO dto)
    {
        try
        {
            // The same DTO is used whether or not it carries a StudentNumber. The success message
            // depends only on that field: a blank or whitespace StudentNumber gives "Student
            // created successfully", and any other value gives the updated message.
            var student = await _studentService.UpsertStudentMasterAsync(dto);
            return Ok(ApiResponseDTO<StudentMasterDTOs>.Ok(
                student,
                string.IsNullOrWhiteSpace(dto.StudentNumber) ? "Student created successfully" : "Student updated successfully"
            ));
        }
        catch (Exception ex)
        {
            // Any exception is logged and turned into a 500 whose body includes the exception
            // message.
            _logger.LogError(ex, "UpsertStudent failed: {Message}", ex.Message);
            return StatusCode(500, ApiResponseDTO<StudentMasterDTOs>.Fail("Upsert operation failed: " + ex.Message, null));
        }
    }

    // DELETE: api/Master/{studentNumber}
    [HttpDelete("{studentNumber}")]
    public async Task<ActionResult<ApiResponseDTO<object>>> DeleteStudent(string studentNumber)
    {
        // The service reports a boolean, and false is treated as a missing student and answered
        // with 404.
        var success = await _studentService.DeleteStudentAsync(studentNumber);
        
        if (!success)
        {
            return NotFound(ApiResponseDTO<object>.Fail("Student not found", null));
        }

        // On success the data field is default(object), which is null, so only the message carries
        // information.
        return Ok(ApiResponseDTO<object>.Ok(default, "Student deleted successfully"));
    }

    // GET: api/Master/fast?lastStudentId=5&pageSize=50
    // GET: /api/Master/fast?pageSize=50&search=joh&status=Active
    [HttpGet("fast")]
    public async Task<IActionResult> GetStudentsFastAsync(
        [FromQuery] int? lastStudentId,
        [FromQuery] int pageSize = 50,
        [FromQuery] string? search = null,
        [FromQuery] string? status = null)
    {
        try
        {
            // Page sizes outside 1 to 500 are replaced rather than rejected. For example,
            // pageSize=0 or pageSize=600 both become 50, while 500 is kept.
            if (pageSize <= 0 || pageSize > 500)
                pageSize = 50;

            // lastStudentId, search and status are forwarded unchanged, including when they are
            // null.
            var students = await _studentService.LoadStudentsFastAsync(lastStudentId, pageSize, search, status);

            return Ok(students);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading students fast");
            return StatusCode(500, new { message = ex.Message });
        }
    }

    // POST: api/Master/create
    [HttpPost("create")]
    public async Task<ActionResult<ApiResponseDTO<StudentMasterDTOs>>> CreateNewStudent([FromBody] StudentCreateDTO dto)
    {
        // The checks run in order and the first failure returns 400. A whitespace-only FirstName
        // or LastName is rejected here even if model validation passed.
        if (!ModelState.IsValid)
        {
            return BadRequest(ApiResponseDTO<StudentMasterDTOs>.Fail("Invalid data", null));
        }

        if (string.IsNullOrWhiteSpace(dto.FirstName))
        {
            return BadRequest(ApiResponseDTO<StudentMasterDTOs>.Fail("FirstName is required", null));
        }

        if (string.IsNullOrWhiteSpace(dto.LastName))
        {
            return BadRequest(ApiResponseDTO<StudentMasterDTOs>.Fail("LastName is required", null));
        }

        try
        {
            // Unlike UpsertStudent, this always calls the insert path, so the message is always
            // the created one.
            var student = await _studentService.InsertNewStudentAsync(dto);
            return Ok(ApiResponseDTO<StudentMasterDTOs>.Ok(
                student,
                "Student created successfully"
            ));
        }
        catch (InvalidOperationException ex)
        {
            // Both catch blocks return 500 and differ only in log text and message prefix. This
            // specific catch has to come before the general one for C# to accept it.
            _logger.LogError(ex, "CreateNewStudent failed: {Message}", ex.Message);
            return StatusCode(500, ApiResponseDTO<StudentMasterDTOs>.Fail("Failed to create student: " + ex.Message, null));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "CreateNewStudent unexpected error: {Message}", ex.Message);
            return StatusCode(500, ApiResponseDTO<StudentMasterDTOs>.Fail("An unexpected error occurred: " + ex.Message, null));
        }
    }

    [HttpGet("enrollment-dashboard")]
    public async Task<IActionResult> GetEnrollmentDashboard()
    
    {
        try
        {
            // Success wraps the result as { success, data }. A failure returns 500 with { success
            // = false, message } and, unlike the other actions, is not logged.
            var result = await _studentService.GetEnrollmentDashboardAsync();
            return Ok(new { success = true, data = result });
        }
        catch (Exception ex)
        {
            return StatusCode(500, new { success = false, message = ex.Message });
        }
    }

    // POST: api/Master/bulk-upsert
    [HttpPost("bulk-upsert")]
    public async Task<ActionResult<BulkOperationResponse>> BulkUpsertStudents([FromBody] List<StudentUpsertDto> students)
    {
        try
        {
            // A null or empty list is rejected with 400 before the service is called. The same
            // guard appears in each bulk action.
            if (students == null || students.Count == 0)
            {
                return BadRequest(new BulkOperationResponse
                {
                    Success = false,
                    Message = "No students provided"
                });
            }

            // The service returns an int count, which is echoed both in the message and in
            // RowsAffected.
            var result = await _studentService.BulkUpsertStudentsAsync(students);

            return Ok(new BulkOperationResponse
            {
                Success = true,
                Message = $"Successfully processed {result} records",
                RowsAffected = result
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Bulk upsert failed");
            return StatusCode(500, new BulkOperationResponse
            {
                Success = false,
                Message = ex.Message,
                RowsAffected = 0
            });
        }
    }

    // POST: api/Master/bulk-insert
    [HttpPost("bulk-insert")]
    public async Task<ActionResult<BulkOperationResponse>> BulkInsertStudents([FromBody] List<StudentUpsertDto> students)
    {
        try
        {
            if (students == null || students.Count == 0)
            {
                return BadRequest(new BulkOperationResponse
                {
                    Success = false,
                    Message = "No students provided"
                });
            }

            var result = await _studentService.BulkInsertNewStudentsAsync(students);

            return Ok(new BulkOperationResponse
            {
                Success = true,
                Message = $"Successfully inserted {result} records",
                RowsAffected = result
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Bulk insert failed");
            // RowsAffected is not set here, so it keeps its default of 0.
            return StatusCode(500, new BulkOperationResponse
            {
                Success = false,
                Message = ex.Message
            });
        }
    }

    // POST: api/Master/bulk-update
    [HttpPost("bulk-update")]
    public async Task<ActionResult<BulkOperationResponse>> BulkUpdateStudents([FromBody] List<StudentUpsertDto> students)
    {
        try
        {
            if (students == null || students.Count == 0)
            {
                return BadRequest(new BulkOperationResponse
                {
                    Success = false,
                    Message = "No students provided"
                });
            }

            // This uses the same guard and response pattern as bulk-insert, but calls the update
            // path and reports "updated" in its message.
            var result = await _studentService.BulkUpdateStudentsAsync(students);

            return Ok(new BulkOperationResponse
            {
                Success = true,
                Message = $"Successfully updated {result} records",
                RowsAffected = result
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Bulk update failed");
            return StatusCode(500, new BulkOperationResponse
            {
                Success = false,
                Message = ex.Message
            });
        }
    }

    /// <summary>
    /// Bulk operation response
    /// </summary>
    public class BulkOperationResponse
    {
        public bool Success { get; set; }
        /// <summary>
        /// This defaults to 0, so failure responses that omit it still serialize as zero.
        /// </summary>
        public int RowsAffected { get; set; }
        /// <summary>
        /// Initialised to an empty string so the property is never null, even when a response
        /// leaves it unset.
        /// </summary>
        public string Message { get; set; } = string.Empty;
    }
}
