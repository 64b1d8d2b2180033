/*
 * Models for device sync: registered clients, per-device sync anchors, a log of entity changes and
 * a queue of operations sent by clients. SyncClient and SyncChange mark their keys with [Key],
 * because ClientId and ChangeId match neither the plain Id name nor the type name followed by Id.
 * SyncAnchor and SyncPendingOperation use an Id property instead.
 */
using System.ComponentModel.DataAnnotations;

namespace LanvoVik.Models.Sync
{
    public class SyncClient
    {
        [Key]
        public int ClientId { get; set; }
        public string ClientName { get; set; } = string.Empty;
        public string DeviceType { get; set; } = string.Empty;
        public string DeviceId { get; set; } = string.Empty;
        public string AppVersion { get; set; } = string.Empty;
        public DateTime RegisteredAt { get; set; }
        public string Status { get; set; } = string.Empty;
        public bool IsPrimary { get; set; }
        /// <summary>
        /// Both last-sync values are nullable, so a newly registered client can carry neither.
        /// </summary>
        public string? LastSyncToken { get; set; }
        public DateTime? LastSyncAt { get; set; }
    }

    public class SyncAnchor
    {
        public int Id { get; set; }
        /// <summary>
        /// Matched to nothing by type; it is a plain string, as SyncClient.DeviceId is.
        /// </summary>
        public string DeviceId { get; set; } = string.Empty;
        public DateTime LastSyncTime { get; set; }
        public string SyncToken { get; set; } = string.Empty;
    }

    public class SyncChange
    {
        [Key]
        public int ChangeId { get; set; }
        public string EntityType { get; set; } = string.Empty;
        public int EntityId { get; set; }
        public string ChangeType { get; set; } = string.Empty;
        public DateTime ChangedAt { get; set; }
        public string? ChangedBy { get; set; }
        public string SyncStatus { get; set; } = string.Empty;
        /// <summary>
        /// Old and new values are kept as nullable text, so a change record can hold either side,
        /// both or neither.
        /// </summary>
        public string? OldValues { get; set; }
        public string? NewValues { get; set; }
        public DateTime? SyncedAt { get; set; }
        public string? ConflictResolution { get; set; }
    }

    public class SyncPendingOperation
    {
        public int Id { get; set; }
        /// <summary>
        /// A string here, while SyncClient.ClientId is an int, so the two do not match by type.
        /// </summary>
        public string ClientId { get; set; } = string.Empty;
        public string EntityType { get; set; } = string.Empty;
        public int EntityId { get; set; }
        public string OperationType { get; set; } = string.Empty;
        /// <summary>
        /// Entity data is required text defaulting to empty; its format is not fixed by this class.
        /// </summary>
        public string EntityData { get; set; } = string.Empty;
        public string? ClientTransactionId { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Status { get; set; } = string.Empty;
    }
}
