/*
 * Exposes parent records, parent–student links and the online parent account flow as HTTP
 * endpoints under api/parents, handing every operation to the injected parent service. Most
 * actions follow one path: await a single service method, turn a response whose Success is false
 * into a 400, 404 or 401, and otherwise return 200 with the service response unchanged. Each
 * action catches its own exceptions. Outside the registration-status lookup, the exception is
 * logged and returned as a 500 carrying an ApiResponseDTO error with the same payload type the
 * action uses elsewhere. The registration-status lookup builds its own anonymous envelope instead.
 * The controller holds no state beyond its two injected dependencies.
 */
using Microsoft.AspNetCore.Mvc;
using LanvoVik.DTOs.Parents;
using LanvoVik.Services.Parents;

namespace LanvoVik.Controllers
{
    /// <summary>
    /// [ApiController] makes attribute routing mandatory and infers [FromBody] for complex
    /// parameters. The [controller] token resolves to "parents", so every template below is
    /// relative to api/parents.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class ParentsController : ControllerBase
    {
        /// <summary>
        /// Holds all parent logic. Every action awaits exactly one of its methods, and all but the
        /// registration-status lookup return that method's response object unchanged as the body.
        /// </summary>
        private readonly IParentService _parentService;
        /// <summary>
        /// Used only in catch blocks. Placeholders such as {ParentId} make the id a structured log
        /// property rather than text joined into the message.
        /// </summary>
        private readonly ILogger<ParentsController> _logger;

        /// <summary>
        /// Both dependencies come from the DI container. If either service is not registered,
        /// ASP.NET Core fails while constructing the controller, before any action runs.
        /// </summary>
        public ParentsController(IParentService parentService, ILogger<ParentsController> logger)
        {
            _parentService = parentService;
            _logger = logger;
        }

        /// <summary>
        /// searchTerm is optional, so a request without it passes null to the service, which
        /// decides what an empty search means. A failed response maps to 400 here, whereas the
        /// single-item reads below map failure to 404.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetParents([FromQuery] string? searchTerm = null)
        {
            try
            {
                var response = await _parentService.GetParentsAsync(searchTerm);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting parents");
                // The 500 body joins a fixed prefix and the exception text, so an exception whose
                // Message is "Timeout" yields "An error occurred: Timeout". The List<ParentDTO>
                // argument keeps the error envelope's payload type the same as this action's
                // result type.
                return StatusCode(500, DTOs.Common.ApiResponseDTO<List<ParentDTO>>.Error("An error occurred: " + ex.Message));
            }
        }

        /// <summary>
        /// The :int constraint means a non-numeric segment never matches this route, so GET
        /// api/parents/abc gets a routing 404 instead of reaching the action. Every failed service
        /// response is also reported as 404.
        /// </summary>
        [HttpGet("{id:int}")]
        public async Task<IActionResult> GetParentById(int id)
        {
            try
            {
                var response = await _parentService.GetParentByIdAsync(id);
                if (!response.Success) return NotFound(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting parent {ParentId}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<ParentDTO>.Error("An error occurred: " + ex.Message));
            }
        }

        /// <summary>
        /// studentNumber is a free string rather than an int. It cannot collide with the {id:int}
        /// routes because the literal "student" segment comes first. Failure maps to 404.
        /// </summary>
        [HttpGet("student/{studentNumber}")]
        public async Task<IActionResult> GetStudentParents(string studentNumber)
        {
            try
            {
                var response = await _parentService.GetStudentParentsAsync(studentNumber);
                if (!response.Success) return NotFound(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting parents for student {StudentNumber}", studentNumber);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<List<ParentStudentDTO>>.Error("An error occurred: " + ex.Message));
            }
        }

        /// <summary>
        /// Works in the opposite direction to the student lookup above: it starts from a parent id
        /// and returns ParentStudentDTO items, the same element type that lookup uses.
        /// </summary>
        [HttpGet("{id:int}/students")]
        public async Task<IActionResult> GetParentStudents(int id)
        {
            try
            {
                var response = await _parentService.GetParentStudentsAsync(id);
                if (!response.Success) return NotFound(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting students for parent {ParentId}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<List<ParentStudentDTO>>.Error("An error occurred: " + ex.Message));
            }
        }

        /// <summary>
        /// ModelState holds the binding and data-annotation results for the DTO. Both the
        /// invalid-data branch and the 500 branch use an int payload type in their error envelope.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> CreateParent([FromBody] CreateParentDTO dto)
        {
            try
            {
                if (!ModelState.IsValid) return BadRequest(DTOs.Common.ApiResponseDTO<int>.Error("Invalid parent data."));
                var response = await _parentService.CreateParentAsync(dto);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating parent");
                return StatusCode(500, DTOs.Common.ApiResponseDTO<int>.Error("An error occurred: " + ex.Message));
            }
        }

        /// <summary>
        /// The route id is the existing parent's id, and the body DTO carries the rest of the link
        /// details. Both go to the service together, but the log message records only the parent
        /// id.
        /// </summary>
        [HttpPost("{id:int}/students")]
        public async Task<IActionResult> AddExistingParentToStudent(int id, [FromBody] AddExistingParentDTO dto)
        {
            try
            {
                if (!ModelState.IsValid) return BadRequest(DTOs.Common.ApiResponseDTO<bool>.Error("Invalid parent-student data."));
                var response = await _parentService.AddExistingParentToStudentAsync(id, dto);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error linking parent {ParentId} to student", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<bool>.Error("An error occurred: " + ex.Message));
            }
        }

        [HttpPut("{id:int}")]
        public async Task<IActionResult> UpdateParent(int id, [FromBody] UpdateParentDTO dto)
        {
            try
            {
                // The route id overwrites any ParentId sent in the body, so the URL decides which
                // parent is updated: a body with ParentId 7 sent to PUT api/parents/3 updates
                // parent 3. Validation already ran during binding, so this assignment does not
                // change ModelState.
                dto.ParentId = id;
                if (!ModelState.IsValid) return BadRequest(DTOs.Common.ApiResponseDTO<bool>.Error("Invalid parent data."));
                var response = await _parentService.UpdateParentAsync(dto);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating parent {ParentId}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<bool>.Error("An error occurred: " + ex.Message));
            }
        }

        /// <summary>
        /// In every student-link route, id identifies a parent–student relationship record rather
        /// than a parent, as the log messages label it. This action passes that id and the body DTO
        /// straight to the service.
        /// </summary>
        [HttpPut("student-link/{id:int}")]
        public async Task<IActionResult> UpdateParentStudent(int id, [FromBody] UpdateParentStudentDTO dto)
        {
            try
            {
                var response = await _parentService.UpdateParentStudentAsync(id, dto);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating parent-student relationship {Id}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<bool>.Error("An error occurred: " + ex.Message));
            }
        }

        /// <summary>
        /// Takes no body: the relationship id alone selects the link handed to
        /// SetPrimaryParentAsync, and a failed response maps to 400.
        /// </summary>
        [HttpPut("student-link/{id:int}/primary")]
        public async Task<IActionResult> SetPrimaryParent(int id)
        {
            try
            {
                var response = await _parentService.SetPrimaryParentAsync(id);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error setting primary parent {Id}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<bool>.Error("An error occurred: " + ex.Message));
            }
        }

        /// <summary>
        /// HTTP DELETE on a link calls RemoveParentFromStudentAsync, and the sibling PUT
        /// .../restore calls RestoreParentStudentAsync with the same relationship id. Failure here
        /// maps to 404, while restore failure maps to 400.
        /// </summary>
        [HttpDelete("student-link/{id:int}")]
        public async Task<IActionResult> RemoveParentFromStudent(int id)
        {
            try
            {
                var response = await _parentService.RemoveParentFromStudentAsync(id);
                if (!response.Success) return NotFound(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error removing parent-student relationship {Id}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<bool>.Error("An error occurred: " + ex.Message));
            }
        }

        [HttpPut("student-link/{id:int}/restore")]
        public async Task<IActionResult> RestoreParentStudent(int id)
        {
            try
            {
                var response = await _parentService.RestoreParentStudentAsync(id);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error restoring parent-student relationship {Id}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<bool>.Error("An error occurred: " + ex.Message));
            }
        }

        /// <summary>
        /// Pairs with the DELETE route below, which calls DeactivateParentAsync. Both take the same
        /// parent id, and a failed restore maps to 400.
        /// </summary>
        [HttpPut("{id:int}/restore")]
        public async Task<IActionResult> RestoreParent(int id)
        {
            try
            {
                var response = await _parentService.RestoreParentAsync(id);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error restoring parent {ParentId}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<bool>.Error("An error occurred: " + ex.Message));
            }
        }

        /// <summary>
        /// The DELETE verb maps to DeactivateParentAsync rather than to any removal method, and a
        /// failed response is reported as 404.
        /// </summary>
        [HttpDelete("{id:int}")]
        public async Task<IActionResult> DeactivateParent(int id)
        {
            try
            {
                var response = await _parentService.DeactivateParentAsync(id);
                if (!response.Success) return NotFound(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deactivating parent {ParentId}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<bool>.Error("An error occurred: " + ex.Message));
            }
        }

        /// <summary>
        /// The only action that builds its envelope as an anonymous object instead of an
        /// ApiResponseDTO. It sets success and isSuccess to the same value and always includes an
        /// errors collection. Both query parameters are optional and reach the service as given,
        /// null included.
        /// </summary>
        [HttpGet("online/registration-status")]
        public async Task<IActionResult> OnlineParentRegistrationStatus(
            [FromQuery] string? phoneNumber,
            [FromQuery] string? username)
        {
            try
            {
                var result = await _parentService.OnlineParentGetRegistrationStatusAsync(phoneNumber, username);
                // Not-found is signalled by a null result rather than a Success flag. When the
                // service returns null, the client receives 404 with data null and errors
                // ["Registration not found."].
                if (result == null)
                {
                    return NotFound(new { success = false, message = "Registration not found.", data = (object?)null, errors = new List<string> { "Registration not found." }, isSuccess = false });
                }
                return Ok(new { success = true, message = "Operation successful", data = result, errors = Array.Empty<string>(), isSuccess = true });
            }
            catch (Exception ex)
            {
                // Unlike every other action, an exception here is not logged and becomes a 400
                // whose message and errors both carry the exception text.
                return BadRequest(new { success = false, message = ex.Message, data = (object?)null, errors = new[] { ex.Message }, isSuccess = false });
            }
        }

        /// <summary>
        /// From here on, the catch blocks return fixed messages without the exception text, and
        /// exception details go only to the log.
        /// </summary>
        [HttpPost("online/register")]
        public async Task<IActionResult> OnlineParentRegister([FromBody] OnlineParentRegisterDTO dto)
        {
            try
            {
                if (!ModelState.IsValid) return BadRequest(DTOs.Common.ApiResponseDTO<OnlineParentDTO>.Error("Invalid parent registration data."));
                var response = await _parentService.OnlineParentRegisterAsync(dto);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error registering online parent");
                return StatusCode(500, DTOs.Common.ApiResponseDTO<OnlineParentDTO>.Error("An error occurred during parent registration."));
            }
        }

        /// <summary>
        /// A failed service response maps to 401 Unauthorized rather than 400. Invalid input still
        /// yields 400 through the ModelState check before the service is called.
        /// </summary>
        [HttpPost("online/login")]
        public async Task<IActionResult> OnlineParentLogin([FromBody] OnlineParentLoginDTO dto)
        {
            try
            {
                if (!ModelState.IsValid) return BadRequest(DTOs.Common.ApiResponseDTO<OnlineParentDTO>.Error("Invalid login data."));
                var response = await _parentService.OnlineParentLoginAsync(dto);
                if (!response.Success) return Unauthorized(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during online parent login");
                return StatusCode(500, DTOs.Common.ApiResponseDTO<OnlineParentDTO>.Error("An error occurred during login."));
            }
        }

        /// <summary>
        /// A failed profile response maps to 404. The other online reads by parent id map failure
        /// to 400.
        /// </summary>
        [HttpGet("online/{id:int}/profile")]
        public async Task<IActionResult> OnlineParentGetProfile(int id)
        {
            try
            {
                var response = await _parentService.OnlineParentGetProfileAsync(id);
                if (!response.Success) return NotFound(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting online parent profile {ParentId}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<OnlineParentDTO>.Error("An error occurred while loading the parent profile."));
            }
        }

        [HttpGet("online/{id:int}/students")]
        public async Task<IActionResult> OnlineParentGetStudents(int id)
        {
            try
            {
                var response = await _parentService.OnlineParentGetStudentsAsync(id);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting authorized students for parent {ParentId}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<List<ParentStudentDTO>>.Error("An error occurred while loading authorized students."));
            }
        }

        /// <summary>
        /// academicYear and term are optional query strings passed through unchanged. For example,
        /// GET api/parents/online/5/dashboard?term=2 calls the service with (5, null, "2").
        /// </summary>
        [HttpGet("online/{id:int}/dashboard")]
        public async Task<IActionResult> OnlineParentGetDashboard(int id, [FromQuery] string? academicYear = null, [FromQuery] string? term = null)
        {
            try
            {
                var response = await _parentService.OnlineParentGetDashboardAsync(id, academicYear, term);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading parent dashboard {ParentId}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<ParentDashboardDTO>.Error("An error occurred while loading the parent dashboard."));
            }
        }

        /// <summary>
        /// Returns requests for one parent. The parameterless online/pending-student-requests route
        /// below calls a separate ForAdmin method with no parent id and returns the same
        /// List&lt;ParentStudentDTO&gt; shape.
        /// </summary>
        [HttpGet("online/{id:int}/student-requests")]
        public async Task<IActionResult> OnlineParentGetPendingStudentRequests(int id)
        {
            try
            {
                var response = await _parentService.OnlineParentGetPendingStudentRequestsAsync(id);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting pending student requests for parent {ParentId}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<List<ParentStudentDTO>>.Error("An error occurred while loading student requests."));
            }
        }

        /// <summary>
        /// Takes no id. The online/{id:int}/... templates cannot capture this path because they
        /// need an integer segment and one more segment after it.
        /// </summary>
        [HttpGet("online/pending-registrations")]
        public async Task<IActionResult> OnlineParentGetPendingRegistrations()
        {
            try
            {
                var response = await _parentService.OnlineParentGetPendingRegistrationsAsync();
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting pending online parent registrations");
                return StatusCode(500, DTOs.Common.ApiResponseDTO<List<OnlineParentDTO>>.Error("An error occurred while loading pending registrations."));
            }
        }

        [HttpGet("online/pending-student-requests")]
        public async Task<IActionResult> OnlineParentGetPendingStudentRequestsForAdmin()
        {
            try
            {
                var response = await _parentService.OnlineParentGetPendingStudentRequestsForAdminAsync();
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting pending online student requests");
                return StatusCode(500, DTOs.Common.ApiResponseDTO<List<ParentStudentDTO>>.Error("An error occurred while loading pending student requests."));
            }
        }

        /// <summary>
        /// Approve and reject share one shape: the route id selects the online parent, there is no
        /// body, and failure maps to 400 with a bool-typed envelope.
        /// </summary>
        [HttpPut("online/{id:int}/approve")]
        public async Task<IActionResult> OnlineParentApprove(int id)
        {
            try
            {
                var response = await _parentService.OnlineParentApproveAsync(id);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error approving online parent {ParentId}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<bool>.Error("An error occurred while approving the parent."));
            }
        }

        [HttpPut("online/{id:int}/reject")]
        public async Task<IActionResult> OnlineParentReject(int id)
        {
            try
            {
                var response = await _parentService.OnlineParentRejectAsync(id);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error rejecting online parent {ParentId}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<bool>.Error("An error occurred while rejecting the parent."));
            }
        }

        /// <summary>
        /// id is the requesting parent, and the body DTO describes the requested student. The
        /// student-request/{id} routes below take a relationship id instead of this parent id.
        /// </summary>
        [HttpPost("online/{id:int}/student-request")]
        public async Task<IActionResult> OnlineParentRequestStudent(int id, [FromBody] OnlineParentStudentRequestDTO dto)
        {
            try
            {
                if (!ModelState.IsValid) return BadRequest(DTOs.Common.ApiResponseDTO<bool>.Error("Invalid student request."));
                var response = await _parentService.OnlineParentRequestStudentAsync(id, dto);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error requesting student access for parent {ParentId}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<bool>.Error("An error occurred while requesting student access."));
            }
        }

        /// <summary>
        /// id is a parent–student record id, logged as ParentStudentId. The approve, reject and
        /// revoke routes all share this id.
        /// </summary>
        [HttpPut("online/student-request/{id:int}/approve")]
        public async Task<IActionResult> OnlineParentApproveStudent(int id)
        {
            try
            {
                var response = await _parentService.OnlineParentApproveStudentAsync(id);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error approving student request {ParentStudentId}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<bool>.Error("An error occurred while approving student access."));
            }
        }

        [HttpPut("online/student-request/{id:int}/reject")]
        public async Task<IActionResult> OnlineParentRejectStudent(int id)
        {
            try
            {
                var response = await _parentService.OnlineParentRejectStudentAsync(id);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error rejecting student request {ParentStudentId}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<bool>.Error("An error occurred while rejecting student access."));
            }
        }

        [HttpPut("online/student-request/{id:int}/revoke")]
        public async Task<IActionResult> OnlineParentRevokeStudent(int id)
        {
            try
            {
                var response = await _parentService.OnlineParentRevokeStudentAsync(id);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error revoking student authorization {ParentStudentId}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<bool>.Error("An error occurred while revoking student access."));
            }
        }

        /// <summary>
        /// The service receives the parent id together with the request id, but only the request id
        /// is logged. Failure maps to 400.
        /// </summary>
        [HttpDelete("online/{parentId:int}/student-request/{parentStudentId:int}")]
        public async Task<IActionResult> OnlineParentCancelStudentRequest(int parentId, int parentStudentId)
        {
            try
            {
                var response = await _parentService.OnlineParentCancelStudentRequestAsync(parentId, parentStudentId);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error cancelling student request {ParentStudentId}", parentStudentId);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<bool>.Error("An error occurred while cancelling the request."));
            }
        }

        /// <summary>
        /// The route id selects the parent whose password changes. The body DTO is passed along
        /// unchanged, and a failed response maps to 400.
        /// </summary>
        [HttpPut("online/{id:int}/password")]
        public async Task<IActionResult> OnlineParentChangePassword(int id, [FromBody] OnlineParentPasswordChangeDTO dto)
        {
            try
            {
                var response = await _parentService.OnlineParentChangePasswordAsync(id, dto);
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error changing password for parent {ParentId}", id);
                return StatusCode(500, DTOs.Common.ApiResponseDTO<bool>.Error("An error occurred while changing the password."));
            }
        }

        /// <summary>
        /// Takes no input, so OnlineParentExpirePendingAsync alone decides which pending
        /// registrations it acts on. Its error envelope uses an int payload type.
        /// </summary>
        [HttpPost("online/expire-pending")]
        public async Task<IActionResult> OnlineParentExpirePending()
        {
            try
            {
                var response = await _parentService.OnlineParentExpirePendingAsync();
                if (!response.Success) return BadRequest(response);
                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error expiring pending parent registrations");
                return StatusCode(500, DTOs.Common.ApiResponseDTO<int>.Error("An error occurred while expiring registrations."));
            }
        }
    }
}
