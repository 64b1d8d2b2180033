/*
 * Exposes feature flag management and evaluation over HTTP, with each action passing its call to
 * the injected feature flag service and shaping the result into a response. The read actions list
 * or fetch flags, or evaluate one flag or all flags for an optional role and school; create,
 * update and toggle change them. Every action wraps its service call the same way: where a
 * KeyNotFoundException is caught it becomes a 404, and any other exception is logged and returned
 * as a 500 whose body holds a fixed error text and the exception message. The controller holds no
 * state beyond its two injected dependencies.
 */
using LanvoVik.Models.Common;
using LanvoVik.Services;
using Microsoft.AspNetCore.Mvc;

namespace LanvoVik.Controllers;

[ApiController]
[Route("api/[controller]")]
[Produces("application/json")]
public class FeatureFlagsController : ControllerBase
{
    /// <summary>
    /// Holds all flag storage and evaluation logic; this controller only turns its results and
    /// exceptions into HTTP responses.
    /// </summary>
    private readonly IFeatureFlagService _featureFlagService;
    private readonly ILogger<FeatureFlagsController> _logger;

    public FeatureFlagsController(IFeatureFlagService featureFlagService, ILogger<FeatureFlagsController> logger)
    {
        _featureFlagService = featureFlagService;
        _logger = logger;
    }

    /// <summary>
    /// Get all feature flags
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(List<FeatureFlag>), 200)]
    public async Task<IActionResult> GetAll()
    {
        try
        {
            var features = await _featureFlagService.GetAllFeaturesAsync();
            return Ok(features);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get feature flags");
            return StatusCode(500, new { error = "Failed to get feature flags", details = ex.Message });
        }
    }

    /// <summary>
    /// Get specific feature flag
    /// </summary>
    [HttpGet("{featureKey}")]
    [ProducesResponseType(typeof(FeatureFlag), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> Get(string featureKey)
    {
        try
        {
            // A missing key is expected to come back as a KeyNotFoundException, which the next
            // catch maps to 404 with the exception's message.
            var feature = await _featureFlagService.GetFeatureAsync(featureKey);
            return Ok(feature);
        }
        catch (KeyNotFoundException ex)
        {
            return NotFound(new { error = ex.Message });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get feature flag: {FeatureKey}", featureKey);
            return StatusCode(500, new { error = "Failed to get feature flag", details = ex.Message });
        }
    }

    /// <summary>
    /// Check if a feature is enabled (simple check)
    /// </summary>
    [HttpGet("{featureKey}/check")]
    [ProducesResponseType(typeof(object), 200)]
    public async Task<IActionResult> CheckFeature(string featureKey, [FromQuery] string? userRole = null, [FromQuery] int? schoolId = null)
    {
        try
        {
            // Both query values are optional and passed as null when absent, so the service
            // decides how a missing role or school affects the answer. This action has no 404
            // branch, so an unknown key that throws ends in the generic 500 handler.
            var isEnabled = await _featureFlagService.IsFeatureEnabledAsync(featureKey, userRole, schoolId);
            // The reply echoes the requested key together with the evaluated result and the
            // server's current UTC time.
            return Ok(new { featureKey, isEnabled, timestamp = DateTime.UtcNow });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to check feature: {FeatureKey}", featureKey);
            return StatusCode(500, new { error = "Failed to check feature", details = ex.Message });
        }
    }

    /// <summary>
    /// Create new feature flag
    /// </summary>
    [HttpPost]
    [ProducesResponseType(typeof(FeatureFlag), 201)]
    [ProducesResponseType(400)]
    public async Task<IActionResult> Create([FromBody] FeatureFlag feature)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        try
        {
            var createdFeature = await _featureFlagService.CreateFeatureAsync(feature);
            // Answers 201 with a Location header built from the Get route and the key on the flag
            // the service returned, not the key that was posted.
            return CreatedAtAction(nameof(Get), new { featureKey = createdFeature.FeatureKey }, createdFeature);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to create feature flag");
            return StatusCode(500, new { error = "Failed to create feature flag", details = ex.Message });
        }
    }

    /// <summary>
    /// Update feature flag
    /// </summary>
    [HttpPut("{featureKey}")]
    [ProducesResponseType(typeof(FeatureFlag), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> Update(string featureKey, [FromBody] FeatureFlag feature)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        try
        {
            // The route key and the body are passed separately, and the service receives both.
            var updatedFeature = await _featureFlagService.UpdateFeatureAsync(featureKey, feature);
            return Ok(updatedFeature);
        }
        catch (KeyNotFoundException ex)
        {
            return NotFound(new { error = ex.Message });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to update feature flag: {FeatureKey}", featureKey);
            return StatusCode(500, new { error = "Failed to update feature flag", details = ex.Message });
        }
    }

    /// <summary>
    /// Enable or disable a feature flag (toggle)
    /// </summary>
    [HttpPatch("{featureKey}/toggle")]
    [ProducesResponseType(typeof(object), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> Toggle(string featureKey, [FromBody] bool enabled)
    {
        // The request body must be a bare JSON boolean such as true, not an object, because
        // enabled is bound directly from the body.
        try
        {
            var isEnabled = await _featureFlagService.ToggleFeatureAsync(featureKey, enabled);
            // isEnabled is the value the service reports after the change, so the client sees that
            // value and not the requested one.
            return Ok(new { featureKey, isEnabled, timestamp = DateTime.UtcNow });
        }
        catch (KeyNotFoundException ex)
        {
            return NotFound(new { error = ex.Message });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to toggle feature: {FeatureKey}", featureKey);
            return StatusCode(500, new { error = "Failed to toggle feature", details = ex.Message });
        }
    }

    /// <summary>
    /// Get feature flags for current user context
    /// </summary>
    [HttpGet("user/features")]
    [ProducesResponseType(typeof(Dictionary<string, bool>), 200)]
    public async Task<IActionResult> GetFeaturesForUser([FromQuery] string? userRole = null, [FromQuery] int? schoolId = null)
    {
        try
        {
            // Returns a map from each flag key to its evaluated state for the given role and
            // school, both of which may be null.
            var features = await _featureFlagService.GetEnabledFeaturesForUserAsync(userRole, schoolId);
            return Ok(features);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get features for user");
            return StatusCode(500, new { error = "Failed to get features for user", details = ex.Message });
        }
    }
}
