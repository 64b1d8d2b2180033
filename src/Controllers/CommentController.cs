/*
 * Serves HTTP endpoints under api/Comment for three resources: comment descriptors, the comment
 * texts that belong to a descriptor, and comment types. It also serves batch, copy, validation and
 * lookup operations. Each action passes its bound input to one method of the injected
 * ICommentService and turns the returned ApiResponseDTO into a status code. A response without
 * Success becomes 400 or 404, depending on the action, and success becomes 200, or 201 with a
 * Location header for inserts. Any exception inside an action is logged and answered with 500. The
 * controller keeps no state of its own beyond the two injected dependencies.
 */
using Microsoft.AspNetCore.Mvc;
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Comment;
using LanvoVik.Services;

namespace LanvoVik.Controllers
{
    /// <summary>
    /// With [ApiController], ASP.NET Core answers an invalid model with an automatic 400 before the
    /// action runs, unless that behaviour is turned off in configuration, so the ModelState checks
    /// inside the actions are a second guard. The [controller] token resolves to "Comment", giving
    /// routes such as api/Comment/types.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class CommentController : ControllerBase
    {
        /// <summary>
        /// Every action awaits exactly one method on this service. All data access, lookups and
        /// business rules live behind it, so this class only validates input and chooses status
        /// codes.
        /// </summary>
        private readonly ICommentService _service;
        /// <summary>
        /// Used only inside catch blocks, to record the exception with a message naming the action
        /// and, where there is one, the id involved.
        /// </summary>
        private readonly ILogger<CommentController> _logger;

        /// <summary>
        /// Both dependencies come from dependency injection, so the service and logger lifetimes
        /// are decided by the container registration, not here.
        /// </summary>
        public CommentController(ICommentService service, ILogger<CommentController> logger)
        {
            _service = service;
            _logger = logger;
        }

        [HttpGet]
        public async Task<IActionResult> GetCommentDescriptors([FromQuery] int? academicYear, 
            [FromQuery] string? term, [FromQuery] string? @class, [FromQuery] string? commentType)
        {
            try
            {
                // Nulls are copied into the filter as they are. For example, ?academicYear=2 with
                // no other keys yields a filter with only AcademicYear set.
                var filter = new CommentFilterDTO
                {
                    AcademicYear = academicYear,
                    Term = term,
                    Class = @class,
                    CommentType = commentType
                };

                var response = await _service.GetCommentDescriptorsAsync(filter);
                // For this list query a failed service response is reported as 400, while the
                // by-id lookups below report failure as 404.
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting comment descriptors");
                // The generic argument only shapes the error envelope to match the success payload
                // type. The client receives the exception message prefixed with "Error: ".
                return StatusCode(500, ApiResponseDTO<List<CommentDescriptorDTO>>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpGet("{id}")]
        public async Task<IActionResult> GetCommentDescriptorById(int id)
        {
            try
            {
                // A null or failed result is not distinguished here; any response without Success
                // is sent back unchanged as 404.
                var response = await _service.GetCommentDescriptorByIdAsync(id);
                if (!response.Success)
                {
                    return NotFound(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error getting comment descriptor with ID {id}");
                return StatusCode(500, ApiResponseDTO<CommentDescriptorDTO>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpPost]
        public async Task<IActionResult> InsertCommentDescriptor([FromBody] CommentDescriptorDTO dto)
        {
            try
            {
                // The checks run in order and the first failure wins. A body that fails model
                // binding never reaches the field checks below.
                if (!ModelState.IsValid)
                {
                    return BadRequest(ApiResponseDTO<int>.Error("Invalid data"));
                }

                // Zero and negative years are both rejected. For example, AcademicYear 0 returns
                // "Academic Year is required", and the service is never called.
                if (dto.AcademicYear <= 0)
                {
                    return BadRequest(ApiResponseDTO<int>.Error("Academic Year is required"));
                }

                // IsNullOrWhiteSpace rejects null, empty and whitespace-only values, so a Term of
                // "   " fails just as a missing one does.
                if (string.IsNullOrWhiteSpace(dto.Term))
                {
                    return BadRequest(ApiResponseDTO<int>.Error("Term is required"));
                }

                if (string.IsNullOrWhiteSpace(dto.Class))
                {
                    return BadRequest(ApiResponseDTO<int>.Error("Class is required"));
                }

                if (string.IsNullOrWhiteSpace(dto.CommentType))
                {
                    return BadRequest(ApiResponseDTO<int>.Error("Comment Type is required"));
                }

                // The service receives a fresh DTO with CommentDescriptorId forced to 0, so an id
                // sent in the request body can never reach the insert. Only the listed properties
                // are copied.
                var descriptorDTO = new CommentDescriptorDTO
                {
                    CommentDescriptorId = 0,
                    AcademicYear = dto.AcademicYear,
                    Term = dto.Term,
                    Class = dto.Class,
                    CommentType = dto.CommentType,
                    IsActive = dto.IsActive
                };

                var response = await _service.InsertCommentDescriptorAsync(descriptorDTO);
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                // CreatedAtAction produces 201 with a Location header built from
                // GetCommentDescriptorById's route and the new id in response.Data. For example,
                // Data 42 gives api/Comment/42, and the whole response envelope is the body.
                return CreatedAtAction(nameof(GetCommentDescriptorById), new { id = response.Data }, response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error inserting comment descriptor");
                return StatusCode(500, ApiResponseDTO<int>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpPut("{id}")]
        public async Task<IActionResult> UpdateCommentDescriptor(int id, [FromBody] UpdateCommentDescriptorDTO dto)
        {
            try
            {
                // Update takes UpdateCommentDescriptorDTO rather than the insert type. Unlike
                // insert, it does not check year, term, class or comment type here; blank values
                // are forwarded for the service to judge.
                if (!ModelState.IsValid)
                {
                    return BadRequest(ApiResponseDTO<bool>.Error("Invalid data"));
                }

                // The route id and body id must agree. For example, PUT api/Comment/5 with
                // CommentDescriptorId 7 returns "ID mismatch" before any other check.
                if (id != dto.CommentDescriptorId)
                {
                    return BadRequest(ApiResponseDTO<bool>.Error("ID mismatch"));
                }

                // This check runs after the equality check, so it only rejects cases where both
                // ids are equal and zero or negative. For example, route 0 with body 0 reaches
                // here.
                if (dto.CommentDescriptorId <= 0)
                {
                    return BadRequest(ApiResponseDTO<bool>.Error("Comment Descriptor ID is required for update"));
                }

                // The update DTO is mapped field by field onto CommentDescriptorDTO, because the
                // service's update method takes that type.
                var descriptorDTO = new CommentDescriptorDTO
                {
                    CommentDescriptorId = dto.CommentDescriptorId,
                    AcademicYear = dto.AcademicYear,
                    Term = dto.Term,
                    Class = dto.Class,
                    CommentType = dto.CommentType,
                    IsActive = dto.IsActive
                };

                var response = await _service.UpdateCommentDescriptorAsync(descriptorDTO);
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error updating comment descriptor with ID {id}");
                return StatusCode(500, ApiResponseDTO<bool>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteCommentDescriptor(int id, [FromQuery] bool softDelete = true)
        {
            // softDelete defaults to true, so a plain DELETE uses soft mode; a caller must send
            // ?softDelete=false to choose the other mode. What each mode does to the data is
            // decided by the service.
            try
            {
                var response = await _service.DeleteCommentDescriptorAsync(id, softDelete);
                if (!response.Success)
                {
                    // Every failure from the delete is reported as 404, so the client cannot tell
                    // a missing id from another refusal by status code alone.
                    return NotFound(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error deleting comment descriptor with ID {id}");
                return StatusCode(500, ApiResponseDTO<bool>.Error($"Error: {ex.Message}"));
            }
        }

        // CommentText endpoints
        [HttpGet("{commentDescriptorId}/texts")]
        public async Task<IActionResult> GetCommentTextsByDescriptor(int commentDescriptorId)
        {
            // The descriptor id is a route segment, giving
            // api/Comment/{commentDescriptorId}/texts. A failed response here is 400, not 404,
            // even though it is a lookup by id.
            try
            {
                var response = await _service.GetCommentTextsByDescriptorAsync(commentDescriptorId);
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error getting texts for descriptor {commentDescriptorId}");
                return StatusCode(500, ApiResponseDTO<List<CommentTextDTO>>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpGet("texts/{id}")]
        public async Task<IActionResult> GetCommentTextById(int id)
        {
            // The two-segment template texts/{id} never collides with the one-segment {id} route
            // used for descriptors.
            try
            {
                var response = await _service.GetCommentTextByIdAsync(id);
                if (!response.Success)
                {
                    return NotFound(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error getting comment text with ID {id}");
                return StatusCode(500, ApiResponseDTO<CommentTextDTO>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpPost("texts")]
        public async Task<IActionResult> InsertCommentText([FromBody] CommentTextDTO dto)
        {
            try
            {
                // Unlike descriptor insert, the body goes to the service as it is, including any
                // CommentTextId the client supplied.
                if (!ModelState.IsValid)
                {
                    return BadRequest(ApiResponseDTO<int>.Error("Invalid data"));
                }

                var response = await _service.InsertCommentTextAsync(dto);
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                // The Location header points at texts/{id}, using the id the service returns in
                // response.Data.
                return CreatedAtAction(nameof(GetCommentTextById), new { id = response.Data }, response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error inserting comment text");
                return StatusCode(500, ApiResponseDTO<int>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpPut("texts/{id}")]
        public async Task<IActionResult> UpdateCommentText(int id, [FromBody] CommentTextDTO dto)
        {
            try
            {
                // The checks follow the descriptor update order: model state, then route/body id
                // equality, then a positive id. Here the body DTO itself is forwarded rather than
                // a copy.
                if (!ModelState.IsValid)
                {
                    return BadRequest(ApiResponseDTO<bool>.Error("Invalid data"));
                }

                if (id != dto.CommentTextId)
                {
                    return BadRequest(ApiResponseDTO<bool>.Error("ID mismatch"));
                }

                if (dto.CommentTextId <= 0)
                {
                    return BadRequest(ApiResponseDTO<bool>.Error("Comment Text ID is required for update"));
                }

                var response = await _service.UpdateCommentTextAsync(dto);
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error updating comment text with ID {id}");
                return StatusCode(500, ApiResponseDTO<bool>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpDelete("texts/{id}")]
        public async Task<IActionResult> DeleteCommentText(int id, [FromQuery] bool softDelete = true)
        {
            try
            {
                // Soft mode is the default here as well, matching descriptor deletion.
                var response = await _service.DeleteCommentTextAsync(id, softDelete);
                if (!response.Success)
                {
                    return NotFound(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error deleting comment text with ID {id}");
                return StatusCode(500, ApiResponseDTO<bool>.Error($"Error: {ex.Message}"));
            }
        }

        // Comment Type endpoints
        [HttpGet("types")]
        public async Task<IActionResult> GetCommentTypes()
        {
            // GET api/Comment/types matches this literal route rather than "{id}", because ASP.NET
            // Core routing ranks literal segments above parameters.
            try
            {
                var response = await _service.GetCommentTypesAsync();
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting comment types");
                return StatusCode(500, ApiResponseDTO<List<CommentTypeDTO>>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpGet("types/{id}")]
        public async Task<IActionResult> GetCommentTypeById(int id)
        {
            try
            {
                // Failure maps to 404, the same as the other by-id lookups.
                var response = await _service.GetCommentTypeByIdAsync(id);
                if (!response.Success)
                {
                    return NotFound(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error getting comment type with ID {id}");
                return StatusCode(500, ApiResponseDTO<CommentTypeDTO>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpPost("types")]
        public async Task<IActionResult> InsertCommentType([FromBody] CommentTypeDTO dto)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest(ApiResponseDTO<int>.Error("Invalid data"));
                }

                // The type DTO is forwarded unchanged. Any id or field validation beyond
                // ModelState is left to the service.
                var response = await _service.InsertCommentTypeAsync(dto);
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                return CreatedAtAction(nameof(GetCommentTypeById), new { id = response.Data }, response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error inserting comment type");
                return StatusCode(500, ApiResponseDTO<int>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpPut("types/{id}")]
        public async Task<IActionResult> UpdateCommentType(int id, [FromBody] CommentTypeDTO dto)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest(ApiResponseDTO<bool>.Error("Invalid data"));
                }

                // A mismatch between route and body ids is rejected first, then non-positive ids,
                // the same as the other two update actions.
                if (id != dto.CommentTypeId)
                {
                    return BadRequest(ApiResponseDTO<bool>.Error("ID mismatch"));
                }

                if (dto.CommentTypeId <= 0)
                {
                    return BadRequest(ApiResponseDTO<bool>.Error("Comment Type ID is required for update"));
                }

                var response = await _service.UpdateCommentTypeAsync(dto);
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error updating comment type with ID {id}");
                return StatusCode(500, ApiResponseDTO<bool>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpDelete("types/{id}")]
        public async Task<IActionResult> DeleteCommentType(int id, [FromQuery] bool forceDelete = false)
        {
            // This delete uses forceDelete with a default of false, the reverse polarity of the
            // soft-delete flag on descriptors and texts. A caller must send ?forceDelete=true to
            // opt in.
            try
            {
                var response = await _service.DeleteCommentTypeAsync(id, forceDelete);
                if (!response.Success)
                {
                    // Failure is reported as 404 even when the service refuses for some other
                    // reason.
                    return NotFound(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error deleting comment type with ID {id}");
                return StatusCode(500, ApiResponseDTO<bool>.Error($"Error: {ex.Message}"));
            }
        }

        // Special endpoints
        [HttpPost("get-by-mark")]
        public async Task<IActionResult> GetCommentByMark([FromBody] CommentByMarkRequestDTO request)
        {
            // The lookup uses POST so that the mark criteria in CommentByMarkRequestDTO travel in
            // the request body. When no matching comment is found, or the lookup fails in any
            // other way, the reply is 404.
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest(ApiResponseDTO<CommentTextDTO>.Error("Invalid request"));
                }

                var response = await _service.GetCommentByMarkAsync(request);
                if (!response.Success)
                {
                    return NotFound(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting comment by mark");
                return StatusCode(500, ApiResponseDTO<CommentTextDTO>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpPost("bulk-insert")]
        public async Task<IActionResult> BulkInsertComments([FromBody] CommentBulkInsertDTO bulkDTO)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest(ApiResponseDTO<int>.Error("Invalid data"));
                }

                // The whole batch is forwarded in one service call. This action does not inspect
                // individual items or count them; any per-item rules belong to the service.
                var response = await _service.BulkInsertCommentsAsync(bulkDTO);
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error bulk inserting comments");
                return StatusCode(500, ApiResponseDTO<int>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpPut("bulk-update")]
        public async Task<IActionResult> BulkUpdateComments([FromBody] List<CommentTextDTO> commentTexts)
        {
            try
            {
                // ModelState covers the bound list, but this action performs no per-item id checks
                // like the single-text update does. An empty list is forwarded as it is.
                if (!ModelState.IsValid)
                {
                    return BadRequest(ApiResponseDTO<bool>.Error("Invalid data"));
                }

                var response = await _service.BulkUpdateCommentsAsync(commentTexts);
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error bulk updating comments");
                return StatusCode(500, ApiResponseDTO<bool>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpDelete("bulk-delete")]
        public async Task<IActionResult> BulkDeleteComments([FromBody] List<int> commentTextIds)
        {
            try
            {
                // The ids are read from the body of a DELETE request. HTTP gives such a body no
                // defined meaning, so clients must send the id list explicitly as JSON in the
                // body, not in the query string.
                if (!ModelState.IsValid)
                {
                    return BadRequest(ApiResponseDTO<bool>.Error("Invalid data"));
                }

                // Unlike the single deletes, there is no soft or force flag here, so the deletion
                // mode for the batch is fixed by the service.
                var response = await _service.BulkDeleteCommentsAsync(commentTextIds);
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error bulk deleting comments");
                return StatusCode(500, ApiResponseDTO<bool>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpPost("copy-periods")]
        public async Task<IActionResult> CopyCommentsBetweenPeriods([FromBody] CommentCopyDTO copyDTO)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest(ApiResponseDTO<int>.Error("Invalid data"));
                }

                // The source and target periods come entirely from CommentCopyDTO. Errors use the
                // int envelope, the same type used for insert counts and ids elsewhere in this
                // controller.
                var response = await _service.CopyCommentsBetweenPeriodsAsync(copyDTO);
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error copying comments between periods");
                return StatusCode(500, ApiResponseDTO<int>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpGet("{commentDescriptorId}/validate")]
        public async Task<IActionResult> ValidateMarkRanges(int commentDescriptorId)
        {
            try
            {
                // The check is read-only: it runs the service's mark-range validation for one
                // descriptor and returns its ValidationResultDTO. A failed service response is
                // 400.
                var response = await _service.ValidateMarkRangesAsync(commentDescriptorId);
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error validating mark ranges for descriptor {commentDescriptorId}");
                return StatusCode(500, ApiResponseDTO<ValidationResultDTO>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpGet("filteroptions")]
        public async Task<IActionResult> GetFilterOptions()
        {
            try
            {
                // The error envelope type shows the payload is a map from option names to lists of
                // strings. The keys come from the service.
                var response = await _service.GetFilterOptionsAsync();
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting filter options");
                return StatusCode(500, ApiResponseDTO<Dictionary<string, List<string>>>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpGet("{commentDescriptorId}/exists")]
        public async Task<IActionResult> CommentDescriptorExists(int commentDescriptorId)
        {
            try
            {
                // A failure is reported as 400, not 404. Whether a missing descriptor comes back
                // as success with false data or as failure is the service's choice; this action
                // only maps failure.
                var response = await _service.CommentDescriptorExistsAsync(commentDescriptorId);
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error checking comment descriptor existence for ID {commentDescriptorId}");
                return StatusCode(500, ApiResponseDTO<bool>.Error($"Error: {ex.Message}"));
            }
        }

        [HttpGet("texts/{commentTextId}/exists")]
        public async Task<IActionResult> CommentTextExists(int commentTextId)
        {
            try
            {
                // Like the descriptor existence check, this checks one comment text by id: failure
                // becomes 400 and success becomes 200 with the service's response as the body.
                var response = await _service.CommentTextExistsAsync(commentTextId);
                if (!response.Success)
                {
                    return BadRequest(response);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error checking comment text existence for ID {commentTextId}");
                return StatusCode(500, ApiResponseDTO<bool>.Error($"Error: {ex.Message}"));
            }
        }
    }
}
