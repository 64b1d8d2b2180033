using Microsoft.AspNetCore.Mvc;
using LanvoVik.DTOs.Sync;
using LanvoVik.Services;

namespace LanvoVik.Controllers;

/// <summary>
/// Controller for WPF desktop client sync operations
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Produces("application/json")]
public class SyncController : ControllerBase
{
    private readonly ISyncService _syncService;
    private readonly ILogger<SyncController> _logger;

    public SyncController(ISyncService syncService, ILogger<SyncController> logger)
    {
        _syncService = syncService;
        _logger = logger;
    }

    /// <summary>
    /// Register a new WPF client device
    /// </summary>
    /// <param name="request">Device registration details</param>
    /// <returns>Unique client identifier and sync status</returns>
    [HttpPost("register")]
    [ProducesResponseType(typeof(RegisterClientResponse), 200)]
    [ProducesResponseType(400)]
    public async Task<IActionResult> RegisterClient([FromBody] RegisterClientRequest request)
    {
        // With [ApiController], invalid models are normally rejected with 400 before the action
        // runs. This check only matters if that automatic response is turned off.
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        try
        {
            var response = await _syncService.RegisterClientAsync(request);
            return Ok(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to register client");
            // Every unexpected failure becomes a 500 whose body carries the exception message.
            return StatusCode(500, new { message = "Failed to register client", error = ex.Message });
        }
    }

    /// <summary>
    /// Perform bidirectional sync between WPF client and API server
    /// </summary>
    /// <param name="request">Sync request with local changes</param>
    /// <returns>Changes from server and conflict information</returns>
    [HttpPost("sync")]
    [ProducesResponseType(typeof(SyncResponse), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    public async Task<IActionResult> Sync([FromBody] SyncRequest request)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        try
        {
            var response = await _syncService.SyncAsync(request);
            return Ok(response);
        }
        catch (InvalidOperationException ex)
        {
            _logger.LogWarning("Sync failed - invalid client: {Message}", ex.Message);
            return Unauthorized(new { message = ex.Message });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Sync failed for device {DeviceId}", request.DeviceId);
            return StatusCode(500, new { message = "Sync failed", error = ex.Message });
        }
    }

    /// <summary>
    /// Get changes from API since last sync (pull only)
    /// </summary>
    /// <param name="request">Request with optional last sync timestamp</param>
    /// <returns>List of changes from server</returns>
    [HttpPost("changes")]
    [ProducesResponseType(typeof(GetChangesResponse), 200)]
    [ProducesResponseType(400)]
    public async Task<IActionResult> GetChanges([FromBody] GetChangesRequest request)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        try
        {
            var response = await _syncService.GetChangesAsync(request);
            return Ok(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get changes for device {DeviceId}", request.DeviceId);
            return StatusCode(500, new { message = "Failed to get changes", error = ex.Message });
        }
    }

    /// <summary>
    /// Get list of syncable entities
    /// </summary>
    /// <returns>List of entity names that can be synced</returns>
    [HttpGet("entities")]
    [ProducesResponseType(typeof(SyncableEntitiesResponse), 200)]
    public async Task<IActionResult> GetSyncableEntities()
    {
        // This endpoint takes no input, so there is no model-state check.
        try
        {
            var response = await _syncService.GetSyncableEntitiesAsync();
            return Ok(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get syncable entities");
            return StatusCode(500, new { message = "Failed to get syncable entities", error = ex.Message });
        }
    }

    /// <summary>
    /// Resolve a sync conflict manually
    /// </summary>
    /// <param name="request">Conflict resolution details</param>
    /// <returns>Success/failure status</returns>
    [HttpPost("conflict/resolve")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> ResolveConflict([FromBody] ResolveConflictRequest request)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        try
        {
            var resolved = await _syncService.ResolveConflictAsync(request);

            // False covers both a missing conflict and one that is already resolved. Either case
            // becomes 404.
            if (!resolved)
            {
                return NotFound(new { message = "Conflict not found or already resolved" });
            }

            return Ok(new { success = true });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to resolve conflict {ChangeId}", request.ChangeId);
            return StatusCode(500, new { message = "Failed to resolve conflict", error = ex.Message });
        }
    }

    /// <summary>
    /// Health check endpoint for sync service
    /// </summary>
    /// <returns>Service status</returns>
    [HttpGet("health")]
    [ProducesResponseType(200)]
    public IActionResult Health()
    {
        // Does not call the sync service. It reports healthy whenever the process can answer
        // requests. The timestamp is UTC.
        return Ok(new
        {
            status = "healthy",
            service = "SyncService",
            timestamp = DateTime.UtcNow
        });
    }
}
