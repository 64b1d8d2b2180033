/*
 * Serves the api/Basic endpoints that list, count, move and edit student enrolment per academic
 * year and term. Each action does its own light input checks and then hands the work to the
 * injected IStudentBasicService. Every action except the upsert wraps its result in
 * ApiResponseDTO, and the upsert returns a bare anonymous object. Optional list filters go through
 * NormalizeFilter first, so a blank value or "All" means no filter. Only the bulk endpoint catches
 * and logs exceptions; in the other actions, service exceptions propagate to the framework.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using LanvoVik.DTOs.Assessment;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Master;
using LanvoVik.Services.Basic;

namespace LanvoVik.Controllers.Assessment
{
    [ApiController]
    [Route("api/[controller]")]
    public class BasicController : ControllerBase
    {
        /// <summary>
        /// All data access goes through this service; the controller itself holds no state between
        /// requests.
        /// </summary>
        private readonly IStudentBasicService _studentBasicService;
        /// <summary>
        /// Used only by the bulk endpoint's catch block.
        /// </summary>
        private readonly ILogger<BasicController> _logger;

        public BasicController(
    IStudentBasicService studentBasicService,
    ILogger<BasicController> logger)
        {
            _studentBasicService = studentBasicService;
            _logger = logger;
        }

        [HttpGet("by-year-term-class")]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<StudentBasicDTOs>>>> GetStudentsByYearTermStreamClass(
    [FromQuery] string academicYear,
    [FromQuery] string term,
    [FromQuery] string? className = null,
    [FromQuery] string? stream = null,
    [FromQuery] string? category = null,
    [FromQuery] string? status = null,
    [FromQuery] string? search = null)
        {
            // Each optional filter is normalized so the service gets null for "no filter", e.g.
            // "all" becomes null and " 7B " becomes "7B"; academicYear and term are passed on as
            // given, with no required-value check.
            className = NormalizeFilter(className);
            stream = NormalizeFilter(stream);
            category = NormalizeFilter(category);
            status = NormalizeFilter(status);
            search = NormalizeFilter(search);

            var result = await _studentBasicService
                .GetStudentsByYearTermClassStreamAsync(
                    academicYear,
                    term,
                    className,
                    stream,
                    category,
                    status,
                    search);

            return Ok(ApiResponseDTO<IEnumerable<StudentBasicDTOs>>.Ok(result));
        }

        [HttpGet("count-by-year-term")]
        public async Task<ActionResult<ApiResponseDTO<DashboardStatsDTO>>> GetStudentCountByYearTerm(
    [FromQuery] string academicYear,
    [FromQuery] string term)
        {
            // Class and stream are forced to null, so the stats cover the whole year and term.
            var result = await _studentBasicService
                .GetDashboardStatsAsync(
                    academicYear,
                    term,
                    className: null,
                    stream: null);

            return Ok(ApiResponseDTO<DashboardStatsDTO>.Ok(result));
        }

        [HttpPost("bulk")]
        public async Task<ActionResult<ApiResponseDTO<bool>>> BulkUpdateStudentTerm([FromBody] BulkStudentTermDTO dto)
        {
            // Any exception from the service is logged and sent back as a 500 whose message is the
            // exception's Message.
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest(ApiResponseDTO<bool>.Fail("Invalid data"));
                }

                var result = await _studentBasicService.BulkUpdateStudentTermAsync(dto);

                // A false result still returns 200, so callers must read the data flag or message
                // to tell success from failure.
                return Ok(ApiResponseDTO<bool>.Ok(result,
                    result ? "Bulk update successful" : "Bulk update failed"));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Bulk update error");
                return StatusCode(500, ApiResponseDTO<bool>.Fail(ex.Message));
            }
        }

        [HttpGet("missing-in-term")]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<StudentNotInTermDTO>>>>
    GetStudentsNotInTerm(
        [FromQuery] string academicYear,
        [FromQuery] string term)
        {
            // Whitespace-only values count as missing.
            if (string.IsNullOrWhiteSpace(academicYear) || string.IsNullOrWhiteSpace(term))
            {
                return BadRequest(
                    ApiResponseDTO<IEnumerable<StudentNotInTermDTO>>.Fail(
                        "Academic year and term are required"));
            }

            var students = await _studentBasicService
                .GetStudentsNotInTermAsync(academicYear, term);

            return Ok(
                ApiResponseDTO<IEnumerable<StudentNotInTermDTO>>.Ok(students));
        }


        [HttpGet("missing-between-terms")]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<StudentNotInTermDTO>>>>
    GetStudentsMissingBetweenTerms(
        [FromQuery] string academicYear,
        [FromQuery] string sourceTerm,
        [FromQuery] string targetTerm)
        {
            // All three values are required; a blank in any one returns 400 before the service is
            // called.
            if (string.IsNullOrWhiteSpace(academicYear)
                || string.IsNullOrWhiteSpace(sourceTerm)
                || string.IsNullOrWhiteSpace(targetTerm))
            {
                return BadRequest(
                    ApiResponseDTO<IEnumerable<StudentNotInTermDTO>>.Fail(
                        "Academic year, source term and target term are required"));
            }

            var students = await _studentBasicService
                .GetStudentsMissingBetweenTermsAsync(academicYear, sourceTerm, targetTerm);

            return Ok(
                ApiResponseDTO<IEnumerable<StudentNotInTermDTO>>.Ok(students));
        }


        [HttpPost("add-students-to-term")]
        public async Task<ActionResult<ApiResponseDTO<object>>> AddStudentsToTerm(
    [FromBody] AddStudentsToTermDTO request)
        {
            // Year and term are checked before the student list, so each failure gets its own
            // message.
            if (request == null ||
                string.IsNullOrWhiteSpace(request.AcademicYear) ||
                string.IsNullOrWhiteSpace(request.Term))
            {
                return BadRequest(ApiResponseDTO<object>.Fail("AcademicYear, Term are required."));
            }

            if (request.Students == null || !request.Students.Any())
            {
                return BadRequest(ApiResponseDTO<object>.Fail("At least one student number is required."));
            }

            // The service reports per-student outcomes as counts, e.g. 3 requested with 2 added
            // and 1 failed gives "Added 2 student(s) to term. Failed: 1." with data
            // {successCount=2, failedCount=1}.
            var (successCount, failedCount) =
                await _studentBasicService.AddStudentsToTermAsync(request);

            // Zero successes returns 400 even when failedCount is also zero.
            if (successCount == 0)
            {
                return BadRequest(ApiResponseDTO<object>.Fail("No selected students were added to term."));
            }

            var message = failedCount > 0
                ? $"Added {successCount} student(s) to term. Failed: {failedCount}."
                : $"Added {successCount} student(s) to term successfully.";

            return Ok(ApiResponseDTO<object>.Ok(
                new { successCount, failedCount },
                message));
        }

        [HttpPost("exclude-student-from-term")]
        public async Task<ActionResult<ApiResponseDTO<object>>> ExcludeStudentFromTerm(
    [FromBody] ExcludeStudentFromTermDTO request)
        {
            // Exclusion also needs a class. A list whose student numbers are all blank is
            // rejected, but a list that mixes blank and filled numbers is passed to the service.
            // Every failure here gets the same message.
            if (request == null ||
                string.IsNullOrWhiteSpace(request.AcademicYear) ||
                string.IsNullOrWhiteSpace(request.Term) ||
                string.IsNullOrWhiteSpace(request.Class) ||
                request.Students == null ||
                !request.Students.Any() ||
                request.Students.All(x => string.IsNullOrWhiteSpace(x.StudentNumber)))
            {
                return BadRequest(ApiResponseDTO<object>.Fail("At least one student number is required."));
            }

            var (successCount, failedCount) =
                await _studentBasicService.ExcludeStudentFromTermAsync(request);

            if (successCount == 0)
            {
                return BadRequest(ApiResponseDTO<object>.Fail("No selected students were excluded from term."));
            }

            // No data is returned, only a message: 4 excluded and 0 failed gives "Successfully
            // excluded 4 student(s).", and with 1 failed " Failed: 1." is appended.
            return Ok(ApiResponseDTO<object>.Ok(
                null,
                $"Successfully excluded {successCount} student(s)." +
                (failedCount > 0 ? $" Failed: {failedCount}." : "")));
        }

        [HttpPost("upsert-student-term")]
        public async Task<IActionResult> UpsertStudentTerm(
     [FromBody] StudentTermEditDTO dto)
        {
            // No validation or error handling here: the DTO goes straight to the service, and the
            // result is a plain {success=true} object, not an ApiResponseDTO.
            await _studentBasicService.UpsertStudentTermAsync(dto);
            return Ok(new { success = true });
        }

        /// <summary>
        /// Returns null for null, empty, whitespace or "All" in any letter case; otherwise returns
        /// the value trimmed.
        /// </summary>
        private static string? NormalizeFilter(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            if (value.Equals("All", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return value.Trim();
        }
    }
}
