/*
 * Exposes HTTP endpoints under api/assessment-configuration for reading an assessment structure
 * and for saving, deleting, activating and copying configurations, papers and components. Each
 * action forwards its inputs to the injected assessment configuration service. It wraps the
 * returned value in an ApiResponseDTO success envelope and turns any exception into a 400 response
 * that carries the exception message. Write actions also pass the caller's identity name to the
 * service, while the structure read and the deletes do not. The controller holds no state beyond
 * its two injected dependencies.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using LanvoVik.DTOs.Assessment;
using LanvoVik.DTOs.Common;
using LanvoVik.Services.Assessment;

namespace LanvoVik.Controllers.Assessment
{
    [ApiController]
    [Route("api/assessment-configuration")]
    public class AssessmentConfigurationController : ControllerBase
    {
        /// <summary>
        /// This is the single collaborator for all business logic, and each action awaits exactly
        /// one method on it.
        /// </summary>
        private readonly IAssessmentConfigurationService _service;
        /// <summary>
        /// Only the GetStructure failure path writes to this logger; the other actions return their
        /// errors without logging.
        /// </summary>
        private readonly ILogger<AssessmentConfigurationController> _logger;

        public AssessmentConfigurationController(
            IAssessmentConfigurationService service,
            ILogger<AssessmentConfigurationController> logger)
        {
            _service = service;
            _logger = logger;
        }

        [HttpGet("structure")]
        public async Task<ActionResult<ApiResponseDTO<AssessmentStructureDTO>>> GetStructure(
            [FromQuery] string academicYear,
            [FromQuery] string term,
            [FromQuery] string className,
            [FromQuery] string subjectCode)
        {
            // The four query values reach the service unchecked here, so anything it throws for a
            // bad or missing combination is reported below as a 400.
            try
            {
                var result = await _service.GetStructureAsync(academicYear, term, className, subjectCode);
                return Ok(ApiResponseDTO<AssessmentStructureDTO>.Ok(result));
            }
            catch (Exception ex)
            {
                // The full exception is logged here, but only its message goes back to the client.
                _logger.LogError(ex, "Failed loading assessment structure.");
                return BadRequest(ApiResponseDTO<AssessmentStructureDTO>.Fail(ex.Message));
            }
        }

        [HttpPost("configuration")]
        public async Task<ActionResult<ApiResponseDTO<AssessmentConfigurationDTO>>> SaveConfiguration(
            [FromBody] AssessmentConfigurationSaveDTO dto)
        {
            try
            {
                // This is null when the request has no identity or the identity carries no name,
                // and it is passed on unchanged either way.
                var currentUser = User.Identity?.Name;
                var result = await _service.SaveConfigurationAsync(dto, currentUser);
                return Ok(ApiResponseDTO<AssessmentConfigurationDTO>.Ok(result, "Assessment configuration saved successfully"));
            }
            catch (Exception ex)
            {
                // Every failure, including unexpected ones, becomes a 400 with the raw exception
                // message rather than a 500.
                return BadRequest(ApiResponseDTO<AssessmentConfigurationDTO>.Fail(ex.Message));
            }
        }

        [HttpPost("paper")]
        public async Task<ActionResult<ApiResponseDTO<AssessmentConfigurationPaperDTO>>> SavePaper(
            [FromBody] AssessmentConfigurationPaperSaveDTO dto)
        {
            try
            {
                var currentUser = User.Identity?.Name;
                var result = await _service.SavePaperAsync(dto, currentUser);
                return Ok(ApiResponseDTO<AssessmentConfigurationPaperDTO>.Ok(result, "Paper saved successfully"));
            }
            catch (Exception ex)
            {
                return BadRequest(ApiResponseDTO<AssessmentConfigurationPaperDTO>.Fail(ex.Message));
            }
        }

        [HttpPost("component")]
        public async Task<ActionResult<ApiResponseDTO<AssessmentConfigurationComponentDTO>>> SaveComponent(
            [FromBody] AssessmentConfigurationComponentSaveDTO dto)
        {
            try
            {
                var currentUser = User.Identity?.Name;
                var result = await _service.SaveComponentAsync(dto, currentUser);
                return Ok(ApiResponseDTO<AssessmentConfigurationComponentDTO>.Ok(result, "Component saved successfully"));
            }
            catch (Exception ex)
            {
                return BadRequest(ApiResponseDTO<AssessmentConfigurationComponentDTO>.Fail(ex.Message));
            }
        }

        /// <summary>
        /// The int constraint means a non-numeric id never matches this route, so the action is not
        /// reached.
        /// </summary>
        [HttpDelete("component/{id:int}")]
        public async Task<ActionResult<ApiResponseDTO<AssessmentConfigurationDeleteResultDTO>>> DeleteComponent(int id)
        {
            try
            {
                var result = await _service.DeleteComponentAsync(id);
                // The success message is taken from the service result, so the client sees
                // whatever the delete reported. A null result would throw on result.Message and
                // end up as a 400 in the catch.
                return Ok(ApiResponseDTO<AssessmentConfigurationDeleteResultDTO>.Ok(result, result.Message));
            }
            catch (Exception ex)
            {
                return BadRequest(ApiResponseDTO<AssessmentConfigurationDeleteResultDTO>.Fail(ex.Message));
            }
        }

        [HttpDelete("paper/{id:int}")]
        public async Task<ActionResult<ApiResponseDTO<AssessmentConfigurationDeleteResultDTO>>> DeletePaper(int id)
        {
            try
            {
                var result = await _service.DeletePaperAsync(id);
                // This mirrors DeleteComponent: the response message comes from the returned
                // delete result.
                return Ok(ApiResponseDTO<AssessmentConfigurationDeleteResultDTO>.Ok(result, result.Message));
            }
            catch (Exception ex)
            {
                return BadRequest(ApiResponseDTO<AssessmentConfigurationDeleteResultDTO>.Fail(ex.Message));
            }
        }

        /// <summary>
        /// The configuration id comes from the route, and only the IsActive flag is read from the
        /// body.
        /// </summary>
        [HttpPatch("configuration/{id:int}/status")]
        public async Task<ActionResult<ApiResponseDTO<AssessmentConfigurationDTO>>> SetStatus(
            int id,
            [FromBody] AssessmentConfigurationStatusDTO dto)
        {
            try
            {
                var currentUser = User.Identity?.Name;
                var result = await _service.SetStatusAsync(id, dto.IsActive, currentUser);
                return Ok(ApiResponseDTO<AssessmentConfigurationDTO>.Ok(result, "Configuration status updated"));
            }
            catch (Exception ex)
            {
                return BadRequest(ApiResponseDTO<AssessmentConfigurationDTO>.Fail(ex.Message));
            }
        }

        [HttpPost("copy")]
        public async Task<ActionResult<ApiResponseDTO<AssessmentConfigurationDTO>>> Copy(
            [FromBody] AssessmentConfigurationCopyDTO dto)
        {
            try
            {
                var currentUser = User.Identity?.Name;
                var result = await _service.CopyAsync(dto, currentUser);
                return Ok(ApiResponseDTO<AssessmentConfigurationDTO>.Ok(result, "Assessment configuration copied successfully"));
            }
            catch (Exception ex)
            {
                return BadRequest(ApiResponseDTO<AssessmentConfigurationDTO>.Fail(ex.Message));
            }
        }
    }
}
