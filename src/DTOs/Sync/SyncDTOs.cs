/*
 * Request and response shapes for syncing a device with the server. A device registers with its
 * id, name, type and app version and receives a client id and auth token. Each sync then sends the
 * device's pending operations and last sync time, and the response carries per-operation results,
 * a batch of server changes, a HasMore flag and status counts. Changes can also be fetched on
 * their own, filtered by time and entity type, and a conflict is resolved by change id with an
 * optional merged payload.
 */
namespace LanvoVik.DTOs.Sync
{
    public class RegisterClientRequest
    {
        public string DeviceId { get; set; } = string.Empty;
        public string ClientName { get; set; } = string.Empty;
        public string DeviceType { get; set; } = string.Empty;
        public string AppVersion { get; set; } = string.Empty;
    }

    public class RegisterClientResponse
    {
        public int ClientId { get; set; }
        public string DeviceId { get; set; } = string.Empty;
        public string AuthToken { get; set; } = string.Empty;
        public DateTime RegisteredAt { get; set; }
    }

    public class SyncRequest
    {
        public string DeviceId { get; set; } = string.Empty;
        /// <summary>
        /// PendingOperations starts as an empty list, so a request with nothing queued still has a
        /// non-null list.
        /// </summary>
        public List<ClientOperation> PendingOperations { get; set; } = new();
        public DateTime? LastSyncTime { get; set; }
        /// <summary>
        /// BatchSize is 100 unless the caller sets it; GetChangesRequest uses the same default.
        /// </summary>
        public int BatchSize { get; set; } = 100;
    }

    public class SyncResponse
    {
        public string SyncToken { get; set; } = string.Empty;
        public DateTime SyncTimestamp { get; set; }
        public List<OperationResult> OperationResults { get; set; } = new();
        public List<ServerChange> Changes { get; set; } = new();
        public bool HasMore { get; set; }
        public SyncStatusInfo? Status { get; set; }
    }

    public class GetChangesRequest
    {
        public string DeviceId { get; set; } = string.Empty;
        public DateTime? Since { get; set; }
        public int BatchSize { get; set; } = 100;
        /// <summary>
        /// EntityTypes is nullable, so a null list and an empty list are two different inputs.
        /// </summary>
        public List<string>? EntityTypes { get; set; }
    }

    public class GetChangesResponse
    {
        public List<ServerChange> Changes { get; set; } = new();
        public DateTime SyncTimestamp { get; set; }
        public string NextSyncToken { get; set; } = string.Empty;
        public bool HasMore { get; set; }
    }

    public class SyncableEntitiesResponse
    {
        public List<SyncableEntity> Entities { get; set; } = new();
    }

    public class SyncableEntity
    {
        public string EntityType { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public bool SupportsCreate { get; set; }
        public bool SupportsUpdate { get; set; }
        public bool SupportsDelete { get; set; }
        public DateTime? LastModified { get; set; }
    }

    public class ResolveConflictRequest
    {
        public int ChangeId { get; set; }
        public string Resolution { get; set; } = string.Empty;
        public string? MergedData { get; set; }
    }

    public class ServerChange
    {
        public int ChangeId { get; set; }
        public string EntityType { get; set; } = string.Empty;
        public int EntityId { get; set; }
        public string ChangeType { get; set; } = string.Empty;
        /// <summary>
        /// EntityData carries the entity as a plain string rather than a typed object.
        /// </summary>
        public string EntityData { get; set; } = string.Empty;
        public DateTime ChangedAt { get; set; }
        public string ChangedBy { get; set; } = string.Empty;
    }

    public class ClientOperation
    {
        /// <summary>
        /// ClientTransactionId is optional here and reappears on OperationResult, as the shared
        /// field by which a result can be matched to its operation.
        /// </summary>
        public string? ClientTransactionId { get; set; }
        public string EntityType { get; set; } = string.Empty;
        public int EntityId { get; set; }
        public string OperationType { get; set; } = string.Empty;
        public string EntityData { get; set; } = string.Empty;
        public DateTime ClientTimestamp { get; set; }
    }

    public class OperationResult
    {
        public string? ClientTransactionId { get; set; }
        public bool Success { get; set; }
        /// <summary>
        /// ServerEntityId is a plain int and reads 0 when never set, so check Success before using
        /// it.
        /// </summary>
        public int ServerEntityId { get; set; }
        public string? ErrorMessage { get; set; }
    }

    public class SyncStatusInfo
    {
        public int TotalPendingChanges { get; set; }
        public int TotalConflicts { get; set; }
        public DateTime? LastSuccessfulSync { get; set; }
        public string SyncDirection { get; set; } = string.Empty;
    }
}
