using LanvoVik.DTOs.Sync;

namespace LanvoVik.Services;

/// <summary>
/// Service interface for the Sync module.
/// Handles registration, push (client→server) and pull (server→client) sync operations.
/// </summary>
public interface ISyncService
{
    /// <summary>
    /// Register or identify a client device by MAC address and hostname/IP.
    /// Returns the assigned SyncNode with its SyncNodeId and current status.
    /// </summary>
    Task<RegisterClientResponse> RegisterClientAsync(RegisterClientRequest request);

    /// <summary>
    /// Receive changed records from a sub-system client and apply them to the main server.
    /// Compares LastModified / CheckSum to detect conflicts.
    /// </summary>
    Task<SyncResponse> SyncAsync(SyncRequest request);

    /// <summary>
    /// Return all changed records from the main server whose LastModified is after
    /// the LastSyncTime stored for this node. Used for server→client pull.
    /// </summary>
    Task<GetChangesResponse> GetChangesAsync(GetChangesRequest request);

    /// <summary>
    /// Return the list of tables that are configured to be synced (for download to sub-systems).
    /// </summary>
    Task<SyncableEntitiesResponse> GetSyncableEntitiesAsync();

    /// <summary>
    /// Resolve an outstanding conflict by applying 'ServerWins' or 'ClientWins'.
    /// </summary>
    Task<bool> ResolveConflictAsync(ResolveConflictRequest request);

    /// <summary>
    /// Record a single entity change into SyncChangeLog (called internally after every write).
    /// </summary>
    Task RecordChangeAsync(string entityType, int entityId, string changeType,
        object? oldValues, object? newValues, string changedBy);
}
