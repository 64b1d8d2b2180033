/*
 * Exposes HTTP endpoints for subject records and passes each call on to ISubjectService. Every
 * response wraps its result in ApiResponseDTO with a Success flag. Missing records become 404 and
 * invalid bodies become 400. Create and update first trim and upper-case the subject code. They
 * then reject a code already held by another record before saving. A later unique-key failure from
 * the database is also mapped to the same 409 reply, so a duplicate the lookup did not catch still
 * gets a conflict rather than an error.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using LanvoVik.DTOs.Assessment;
using LanvoVik.DTOs.Common;
using LanvoVik.Services.Assessment;

namespace LanvoVik.Controllers.Assessment
{
    [ApiController]
    [Route("api/[controller]")]
    public class SubjectsController : ControllerBase
    {
        /// <summary>
        /// The injected service is the controller's only state, so each request depends only on its
        /// own arguments.
        /// </summary>
        private readonly ISubjectService _subjectService;

        public SubjectsController(ISubjectService subjectService)
        {
            _subjectService = subjectService;
        }

        [HttpGet]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<SubjectDTO>>>> GetAllSubjects()
        {
            // An empty result still returns 200 with Success true; the endpoint has no not-found
            // case.
            var subjects = await _subjectService.GetAllSubjectsAsync();
            return Ok(new ApiResponseDTO<IEnumerable<SubjectDTO>>
            {
                Success = true,
                Data    = subjects
            });
        }

        [HttpGet("{id}")]
        public async Task<ActionResult<ApiResponseDTO<SubjectDTO>>> GetSubjectById(int id)
        {
            var subject = await _subjectService.GetSubjectByIdAsync(id);
            // A null from the service is the only not-found signal, giving 404 with no Data.
            if (subject == null)
            {
                return NotFound(new ApiResponseDTO<SubjectDTO>
                {
                    Success = false,
                    Message = "Subject not found"
                });
            }

            return Ok(new ApiResponseDTO<SubjectDTO>
            {
                Success = true,
                Data    = subject
            });
        }

        /// <summary>
        /// Get a single subject by its unique short code (e.g. "COMD").
        /// </summary>
        [HttpGet("code/{code}")]
        public async Task<ActionResult<ApiResponseDTO<SubjectDTO>>> GetSubjectByCode(string code)
        {
            // The route value is passed on as typed, not trimmed or upper-cased as on create and
            // update, so whether "comd" finds "COMD" depends on the service.
            var subject = await _subjectService.GetSubjectByCodeAsync(code);
            if (subject == null)
            {
                return NotFound(new ApiResponseDTO<SubjectDTO>
                {
                    Success = false,
                    Message = "Subject not found"
                });
            }

            return Ok(new ApiResponseDTO<SubjectDTO>
            {
                Success = true,
                Data    = subject
            });
        }

        [HttpPost]
        public async Task<ActionResult<ApiResponseDTO<SubjectDTO>>> CreateSubject([FromBody] SubjectCreateDTO dto)
        {
            // An invalid body gets 400 with a generic message and no field detail, before any
            // normalization or lookup runs.
            if (!ModelState.IsValid)
                return BadRequest(new ApiResponseDTO<SubjectDTO>
                {
                    Success = false,
                    Message = "Invalid data"
                });

            // Normalizing here means, for example, " comd " is stored and checked as "COMD", so
            // the duplicate lookup compares codes in the same form they are saved.
            dto.SubjectCode = dto.SubjectCode.Trim().ToUpperInvariant();
            dto.SubjectName = dto.SubjectName.Trim();

            // Pre-validate: reject duplicate SubjectCode before hitting the DB constraint.
            if (await _subjectService.GetSubjectByCodeAsync(dto.SubjectCode) is not null)
                return Conflict(new ApiResponseDTO<SubjectDTO>
                {
                    Success = false,
                    Message = $"Subject code '{dto.SubjectCode}' already exists."
                });

            // Only a DbUpdateException that IsUniqueKeyViolation matches is turned into 409; any
            // other failure propagates out of the action.
            try
            {
                var created = await _subjectService.CreateSubjectAsync(dto);
                // Gives 201 with a Location header built from GetSubjectById and the new
                // SubjectId.
                return CreatedAtAction(nameof(GetSubjectById), new { id = created.SubjectId },
                    new ApiResponseDTO<SubjectDTO>
                    {
                        Success = true,
                        Data    = created,
                        Message = "Subject created successfully"
                    });
            }
            catch (DbUpdateException ex) when (IsUniqueKeyViolation(ex))
            {
                return Conflict(new ApiResponseDTO<SubjectDTO>
                {
                    Success = false,
                    Message = $"Subject code '{dto.SubjectCode}' already exists."
                });
            }
        }

        [HttpPut("{id}")]
        public async Task<ActionResult<ApiResponseDTO<SubjectDTO>>> UpdateSubject(int id, [FromBody] SubjectCreateDTO dto)
        {
            if (!ModelState.IsValid)
                return BadRequest(new ApiResponseDTO<SubjectDTO>
                {
                    Success = false,
                    Message = "Invalid data"
                });

            // Uses the same normalization as create so both paths check and store codes the same
            // way.
            dto.SubjectCode = dto.SubjectCode.Trim().ToUpperInvariant();
            dto.SubjectName = dto.SubjectName.Trim();

            // Pre-validate: reject duplicate SubjectCode unless it belongs to this record.
            var existingByCode = await _subjectService.GetSubjectByCodeAsync(dto.SubjectCode);
            // A subject keeping its own code passes: updating id 5 with COMD owned by 5 continues,
            // while COMD owned by 7 returns 409.
            if (existingByCode is not null && existingByCode.SubjectId != id)
                return Conflict(new ApiResponseDTO<SubjectDTO>
                {
                    Success = false,
                    Message = $"Subject code '{dto.SubjectCode}' already exists."
                });

            try
            {
                // The conflict check runs before this call, so a missing id whose new code is
                // taken by another record gets 409, not 404.
                var subject = await _subjectService.UpdateSubjectAsync(id, dto);
                if (subject == null)
                {
                    return NotFound(new ApiResponseDTO<SubjectDTO>
                    {
                        Success = false,
                        Message = "Subject not found"
                    });
                }

                return Ok(new ApiResponseDTO<SubjectDTO>
                {
                    Success = true,
                    Data    = subject,
                    Message = "Subject updated successfully"
                });
            }
            catch (DbUpdateException ex) when (IsUniqueKeyViolation(ex))
            {
                return Conflict(new ApiResponseDTO<SubjectDTO>
                {
                    Success = false,
                    Message = $"Subject code '{dto.SubjectCode}' already exists."
                });
            }
        }

        [HttpDelete("{id}")]
        public async Task<ActionResult<ApiResponseDTO<object>>> DeleteSubject(int id)
        {
            // The service reports the outcome as a bool; false is treated as not found.
            var deleted = await _subjectService.DeleteSubjectAsync(id);
            if (!deleted)
            {
                return NotFound(new ApiResponseDTO<object>
                {
                    Success = false,
                    Message = "Subject not found"
                });
            }

            return Ok(new ApiResponseDTO<object>
            {
                Success = true,
                Message = "Subject deleted successfully"
            });
        }

        [HttpGet("class/{className}")]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<SubjectDTO>>>> GetSubjectsByClass(string className)
        {
            // The class name is passed unchanged, and no matches still yield 200 with an empty
            // list.
            var subjects = await _subjectService.GetSubjectsByClassAsync(className);
            return Ok(new ApiResponseDTO<IEnumerable<SubjectDTO>>
            {
                Success = true,
                Data    = subjects
            });
        }

        [HttpGet("optional")]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<SubjectDTO>>>> GetOptionalSubjects(
            [FromQuery] string? studentNumber = null,
            [FromQuery] string? academicYear = null,
            [FromQuery] string? term = null,
            [FromQuery] string? className = null,
            [FromQuery] string? stream = null)
        {
            // All five filters are optional and arrive as null when left out of the query string;
            // how they combine is decided by the service.
            var subjects = await _subjectService.GetOptionalSubjectsAsync(studentNumber, academicYear, term, className, stream);
            return Ok(new ApiResponseDTO<IEnumerable<SubjectDTO>>
            {
                Success = true,
                Data    = subjects
            });
        }

        // Returns true when the exception message indicates a unique-key constraint violation.
        private static bool IsUniqueKeyViolation(DbUpdateException ex) =>
            ex.InnerException?.Message.Contains("UNIQUE KEY", StringComparison.OrdinalIgnoreCase) == true
            || ex.Message.Contains("UNIQUE KEY", StringComparison.OrdinalIgnoreCase);
    }
}
