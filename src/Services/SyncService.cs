/*
 * Two-way sync between client devices and the school database, with every change tracked as a
 * SyncChange row. A device first registers through RegisterClientAsync, which gives a new device a
 * SyncAnchor starting at DateTime.MinValue. SyncAsync then, in order, applies the device's queued
 * operations, pulls one batch of server changes past its anchor, moves that anchor and saves, and
 * reports status. Other code logs edits with RecordChangeAsync. GetChangesAsync reads the same
 * change feed without touching any anchor, and ResolveConflictAsync closes rows marked CONFLICT.
 * All methods share one SchoolDbContext, so a SaveChangesAsync call in any step also flushes
 * whatever earlier steps left tracked.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Sync;
using LanvoVik.Models.Sync;

namespace LanvoVik.Services
{
    /// <summary>
    /// Sync service implementation for 2-way data synchronization with client devices
    /// </summary>
    public class SyncService : ISyncService
    {
        private readonly SchoolDbContext _context;
        private readonly ILogger<SyncService> _logger;
        /// <summary>
        /// camelCase naming policy, used both when writing OldValues/NewValues in RecordChangeAsync
        /// and when reading attendance payloads.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions;

        // Entities that support sync operations
        private static readonly Dictionary<string, SyncableEntity> SupportedEntities = new()
        {
            ["Student"] = new SyncableEntity { EntityType = "Student", DisplayName = "Student", SupportsCreate = true, SupportsUpdate = true, SupportsDelete = true },
            ["StudentEnrollment"] = new SyncableEntity { EntityType = "StudentEnrollment", DisplayName = "Student Enrollment", SupportsCreate = true, SupportsUpdate = true, SupportsDelete = true },
            ["StudentGuardian"] = new SyncableEntity { EntityType = "StudentGuardian", DisplayName = "Guardian", SupportsCreate = true, SupportsUpdate = true, SupportsDelete = true },
            ["FinFeeStructure"] = new SyncableEntity { EntityType = "FinFeeStructure", DisplayName = "Fee Structure", SupportsCreate = true, SupportsUpdate = true, SupportsDelete = true },
            ["FinStudentFee"] = new SyncableEntity { EntityType = "FinStudentFee", DisplayName = "Student Fee", SupportsCreate = true, SupportsUpdate = true, SupportsDelete = true },
            ["FinInvoice"] = new SyncableEntity { EntityType = "FinInvoice", DisplayName = "Invoice", SupportsCreate = true, SupportsUpdate = true, SupportsDelete = true },
            ["FinPayment"] = new SyncableEntity { EntityType = "FinPayment", DisplayName = "Payment", SupportsCreate = true, SupportsUpdate = true, SupportsDelete = true },
            ["AttStudentAttendance"] = new SyncableEntity { EntityType = "AttStudentAttendance", DisplayName = "Attendance", SupportsCreate = true, SupportsUpdate = true, SupportsDelete = true }
        };

        /// <summary>
        /// The JSON options are built once per instance, so every serialization in this service
        /// uses the same naming policy.
        /// </summary>
        public SyncService(SchoolDbContext context, ILogger<SyncService> logger)
        {
            _context = context;
            _logger = logger;
            _jsonOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            };
        }

        /// <summary>
        /// Looks the device up by DeviceId, so registering the same device again updates it in
        /// place rather than adding a row. Each call returns a freshly generated AuthToken.
        /// </summary>
        public async Task<RegisterClientResponse> RegisterClientAsync(RegisterClientRequest request)
        {
            // Check if device is already registered
            var existingClient = await _context.SyncClients
                .FirstOrDefaultAsync(c => c.DeviceId == request.DeviceId);

            // A re-registration keeps its RegisteredAt, IsPrimary and existing anchor, and sets
            // Status back to "Active" so SyncAsync accepts the device again.
            if (existingClient != null)
            {
                // Update existing client
                existingClient.ClientName = request.ClientName;
                existingClient.DeviceType = request.DeviceType;
                existingClient.AppVersion = request.AppVersion;
                existingClient.Status = "Active";
                await _context.SaveChangesAsync();

                return new RegisterClientResponse
                {
                    ClientId = existingClient.ClientId,
                    DeviceId = existingClient.DeviceId,
                    AuthToken = GenerateAuthToken(),
                    RegisteredAt = existingClient.RegisteredAt
                };
            }

            // Create new client registration
            var client = new SyncClient
            {
                ClientName = request.ClientName,
                DeviceType = request.DeviceType,
                DeviceId = request.DeviceId,
                AppVersion = request.AppVersion,
                RegisteredAt = DateTime.UtcNow,
                Status = "Active",
                IsPrimary = !await _context.SyncClients.AnyAsync()
            };

            // This is saved before the anchor is added, so two saves happen. If the first one
            // fails, no anchor is written.
            _context.SyncClients.Add(client);
            await _context.SaveChangesAsync();

            // Create initial sync anchor
            var anchor = new SyncAnchor
            {
                DeviceId = request.DeviceId,
                LastSyncTime = DateTime.MinValue,
                SyncToken = GenerateSyncToken()
            };
            // The anchor starts at DateTime.MinValue, so the device's first pull sees every change
            // not yet marked SYNCED.
            _context.SyncAnchors.Add(anchor);
            await _context.SaveChangesAsync();

            _logger.LogInformation("Registered new sync client: {ClientName} ({DeviceId})", 
                request.ClientName, request.DeviceId);

            return new RegisterClientResponse
            {
                ClientId = client.ClientId,
                DeviceId = client.DeviceId,
                AuthToken = GenerateAuthToken(),
                RegisteredAt = client.RegisteredAt
            };
        }

        /// <summary>
        /// The order matters: client operations are applied before server changes are read, so the
        /// device's own pushes are already recorded when its pull runs.
        /// </summary>
        public async Task<SyncResponse> SyncAsync(SyncRequest request)
        {
            var response = new SyncResponse
            {
                SyncToken = GenerateSyncToken(),
                SyncTimestamp = DateTime.UtcNow
            };

            // Verify client is registered
            var client = await _context.SyncClients
                .FirstOrDefaultAsync(c => c.DeviceId == request.DeviceId && c.Status == "Active");

            // Only devices with Status "Active" may sync. An unknown device and an inactive one
            // throw the same exception.
            if (client == null)
            {
                throw new InvalidOperationException("Invalid or inactive client device");
            }

            // 1. Process incoming changes from client
            if (request.PendingOperations.Any())
            {
                // When there are no pending operations, OperationResults keeps whatever default
                // the response type gives it.
                response.OperationResults = await ProcessClientOperationsAsync(client, request.PendingOperations);
            }

            // 2. Get changes from server since last sync
            var lastSyncTime = request.LastSyncTime ?? client.LastSyncAt ?? DateTime.MinValue;
            // This lastSyncTime is used only if the device has no SyncAnchor. When an anchor
            // exists, its LastSyncTime takes priority over the request's value.
            var serverChanges = await GetServerChangesAsync(client.DeviceId, lastSyncTime, request.BatchSize);
            response.Changes = serverChanges;
            // With BatchSize 50, returning 50 rows sets HasMore to true, while returning 49 sets
            // it to false.
            response.HasMore = serverChanges.Count >= request.BatchSize;

            // 3. Update client sync state
            client.LastSyncToken = response.SyncToken;
            client.LastSyncAt = DateTime.UtcNow;
            // This save also persists the anchor time moved inside GetServerChangesAsync, because
            // both are tracked by the same context.
            await _context.SaveChangesAsync();

            // 4. Get sync status
            response.Status = await GetSyncStatusAsync(client.DeviceId);

            _logger.LogInformation("Sync completed for device {DeviceId}: {ChangeCount} changes, {OperationCount} operations",
                request.DeviceId, response.Changes.Count, response.OperationResults.Count);

            return response;
        }

        /// <summary>
        /// Pages the change feed without any device anchor and never saves. The caller drives
        /// paging through Since, and only rows with ChangedAt strictly after Since and a status
        /// other than SYNCED are returned.
        /// </summary>
        public async Task<GetChangesResponse> GetChangesAsync(GetChangesRequest request)
        {
            var lastSyncTime = request.Since ?? DateTime.MinValue;
            var batchSize = request.BatchSize;

            var query = _context.SyncChanges
                .Where(c => c.ChangedAt > lastSyncTime && c.SyncStatus != "SYNCED");

            // A null or empty EntityTypes list means no type filter, so every entity type is
            // returned.
            if (request.EntityTypes?.Any() == true)
            {
                query = query.Where(c => request.EntityTypes.Contains(c.EntityType));
            }

            var changes = await query
                .OrderBy(c => c.ChangedAt)
                .Take(batchSize)
                .ToListAsync();

            // Missing NewValues become "{}" and a missing ChangedBy becomes "SYSTEM". For example,
            // a delete recorded with no new values reaches the client as EntityData "{}".
            return new GetChangesResponse
            {
                Changes = changes.Select(c => new ServerChange
                {
                    ChangeId = c.ChangeId,
                    EntityType = c.EntityType,
                    EntityId = c.EntityId,
                    ChangeType = c.ChangeType,
                    EntityData = c.NewValues ?? "{}",
                    ChangedAt = c.ChangedAt,
                    ChangedBy = c.ChangedBy ?? "SYSTEM"
                }).ToList(),
                SyncTimestamp = DateTime.UtcNow,
                NextSyncToken = GenerateSyncToken(),
                HasMore = changes.Count >= batchSize
            };
        }

        /// <summary>
        /// Lists the eight entries of SupportedEntities, each of which allows create, update and
        /// delete, together with the time of the newest tracked change for that type.
        /// </summary>
        public async Task<SyncableEntitiesResponse> GetSyncableEntitiesAsync()
        {
            var response = new SyncableEntitiesResponse
            {
                Entities = SupportedEntities.Values.ToList()
            };

            // Update last modified for each entity
            foreach (var entity in response.Entities)
            {
                // The list holds the same objects as the static dictionary, so the LastModified
                // value set here stays on them for later calls too. A type with no tracked changes
                // gets null.
                entity.LastModified = await GetEntityLastModifiedAsync(entity.EntityType);
            }

            return response;
        }

        /// <summary>
        /// Returns false, without saving, when the change is missing, is not in CONFLICT, or the
        /// resolution is not one of the three known values.
        /// </summary>
        public async Task<bool> ResolveConflictAsync(ResolveConflictRequest request)
        {
            var change = await _context.SyncChanges.FindAsync(request.ChangeId);
            if (change == null || change.SyncStatus != "CONFLICT")
            {
                return false;
            }

            // All three accepted resolutions end with the row marked SYNCED and stamped with a
            // time. After that, neither pull method returns the row again.
            switch (request.Resolution)
            {
                case "SERVER_WINS":
                    // Keep the server version, mark as resolved
                    change.SyncStatus = "SYNCED";
                    change.SyncedAt = DateTime.UtcNow;
                    change.ConflictResolution = "SERVER_WINS";
                    break;

                case "CLIENT_WINS":
                    // Apply client version to server
                    await ApplyClientVersionAsync(change, request.MergedData);
                    change.SyncStatus = "SYNCED";
                    change.SyncedAt = DateTime.UtcNow;
                    change.ConflictResolution = "CLIENT_WINS";
                    break;

                case "MERGED":
                    // Apply merged version
                    if (!string.IsNullOrEmpty(request.MergedData))
                    {
                        await ApplyClientVersionAsync(change, request.MergedData);
                    }
                    change.SyncStatus = "SYNCED";
                    change.SyncedAt = DateTime.UtcNow;
                    change.ConflictResolution = "MERGED";
                    break;

                // Leaving here skips SaveChangesAsync, so the row stays in CONFLICT.
                default:
                    return false;
            }

            await _context.SaveChangesAsync();
            _logger.LogInformation("Conflict {ChangeId} resolved with {Resolution}", request.ChangeId, request.Resolution);

            return true;
        }

        /// <summary>
        /// Stores old and new values as camelCase JSON, or null when no object is given, and marks
        /// the row "PENDING". This counts toward TotalPendingChanges and appears in pulls until the
        /// row is SYNCED.
        /// </summary>
        public async Task RecordChangeAsync(string entityType, int entityId, string changeType, object? oldValues, object? newValues, string? changedBy)
        {
            var changeRecord = new SyncChange
            {
                EntityType = entityType,
                EntityId = entityId,
                ChangeType = changeType,
                ChangedAt = DateTime.UtcNow,
                ChangedBy = changedBy,
                SyncStatus = "PENDING",
                OldValues = oldValues != null ? JsonSerializer.Serialize(oldValues, _jsonOptions) : null,
                NewValues = newValues != null ? JsonSerializer.Serialize(newValues, _jsonOptions) : null
            };

            // Saving here also commits any other changes already tracked on the shared context.
            _context.SyncChanges.Add(changeRecord);
            await _context.SaveChangesAsync();
        }

        #region Private Methods

        /// <summary>
        /// Finds the device's anchor and reads up to batchSize changes later than it, oldest first.
        /// It then moves the anchor to the last ChangedAt it returned but does not save it.
        /// </summary>
        private async Task<List<ServerChange>> GetServerChangesAsync(string deviceId, DateTime since, int batchSize)
        {
            var anchor = await _context.SyncAnchors
                .FirstOrDefaultAsync(a => a.DeviceId == deviceId);
            
            // The caller's since value applies only when the device has no anchor row.
            var anchorTime = anchor?.LastSyncTime ?? since;

            // The comparison is strictly greater than, so a change whose ChangedAt equals the
            // anchor is not included in the next pull.
            var changes = await _context.SyncChanges
                .Where(c => c.ChangedAt > anchorTime && c.SyncStatus != "SYNCED")
                .OrderBy(c => c.ChangedAt)
                .Take(batchSize)
                .ToListAsync();

            // Move the anchor past what this pull delivered; SyncAsync saves it with the client state.
            if (anchor != null && changes.Count > 0) anchor.LastSyncTime = changes[^1].ChangedAt;

            // Same mapping as in GetChangesAsync: a null NewValues becomes "{}" and a null
            // ChangedBy becomes "SYSTEM".
            return changes.Select(c => new ServerChange
            {
                ChangeId = c.ChangeId,
                EntityType = c.EntityType,
                EntityId = c.EntityId,
                ChangeType = c.ChangeType,
                EntityData = c.NewValues ?? "{}",
                ChangedAt = c.ChangedAt,
                ChangedBy = c.ChangedBy ?? "SYSTEM"
            }).ToList();
        }

        /// <summary>
        /// Handles each operation on its own, so one failure yields a result with Success false and
        /// the loop moves on. The results come back in the same order as the input operations.
        /// </summary>
        private async Task<List<OperationResult>> ProcessClientOperationsAsync(SyncClient client, List<ClientOperation> operations)
        {
            var results = new List<OperationResult>();

            foreach (var op in operations)
            {
                try
                {
                    // Check for duplicate operations using client transaction ID
                    if (!string.IsNullOrEmpty(op.ClientTransactionId))
                    {
                        // Only an earlier attempt with status COMPLETED counts as a duplicate.
                        // Operations without a ClientTransactionId are always applied again.
                        var exists = await _context.SyncPendingOperations
                            .AnyAsync(p => p.ClientTransactionId == op.ClientTransactionId && p.Status == "COMPLETED");
                        
                        if (exists)
                        {
                            // A replayed operation reports success with the EntityId the client
                            // sent, not an id the server produced.
                            results.Add(new OperationResult
                            {
                                ClientTransactionId = op.ClientTransactionId,
                                Success = true,
                                ServerEntityId = op.EntityId
                            });
                            continue;
                        }
                    }

                    // Record pending operation
                    var pendingOp = new SyncPendingOperation
                    {
                        ClientId = client.DeviceId,
                        EntityType = op.EntityType,
                        EntityId = op.EntityId,
                        OperationType = op.OperationType,
                        EntityData = op.EntityData,
                        ClientTransactionId = op.ClientTransactionId,
                        CreatedAt = op.ClientTimestamp,
                        Status = "PENDING"
                    };
                    // The pending row is only added here. The save below writes it already marked
                    // COMPLETED, so if the apply step throws first, it is never stored.
                    _context.SyncPendingOperations.Add(pendingOp);

                    // Apply the operation to the appropriate entity
                    var serverEntityId = await ApplyOperationAsync(op);

                    // Mark as completed
                    pendingOp.Status = "COMPLETED";
                    // Saving once per operation means each success is committed before the next
                    // operation starts.
                    await _context.SaveChangesAsync();

                    results.Add(new OperationResult
                    {
                        ClientTransactionId = op.ClientTransactionId,
                        Success = true,
                        ServerEntityId = serverEntityId
                    });
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to process client operation: {EntityType}:{EntityId}", op.EntityType, op.EntityId);
                    // A failed save leaves the operation tracked as added; detach it so the saves that follow don't fail on it again.
                    if (ex is DbUpdateException)
                        foreach (var entry in _context.ChangeTracker.Entries<SyncPendingOperation>().Where(e => e.State == EntityState.Added).ToList())
                            entry.State = EntityState.Detached;
                    // The exception message goes back to the client in ErrorMessage.
                    results.Add(new OperationResult
                    {
                        ClientTransactionId = op.ClientTransactionId,
                        Success = false,
                        ErrorMessage = ex.Message
                    });
                }
            }

            return results;
        }

        /// <summary>
        /// Of the supported entity types, only AttStudentAttendance has a handler.
        /// </summary>
        private async Task<int> ApplyOperationAsync(ClientOperation op)
        {
            // Route to the handler for the entity type
            switch (op.EntityType)
            {
                case "AttStudentAttendance":
                    return await ApplyAttendanceOperationAsync(op);
                
                // Any other type is logged and reported with the client's own EntityId, and the
                // caller still records the operation as COMPLETED.
                default:
                    _logger.LogWarning("Unknown entity type for sync: {EntityType}", op.EntityType);
                    return op.EntityId;
            }
        }

        /// <summary>
        /// Reads attendanceId from the JSON payload, logs according to OperationType, and returns
        /// that id as the server entity id.
        /// </summary>
        private async Task<int> ApplyAttendanceOperationAsync(ClientOperation op)
        {
            // A null EntityData throws, and the caller turns that into a failed result. A literal
            // JSON null yields a null dictionary and falls back to op.EntityId.
            var data = JsonSerializer.Deserialize<Dictionary<string, object>>(op.EntityData, _jsonOptions);
            if (data == null) return op.EntityId;

            // Values arrive as JsonElement, whose ToString gives the raw text, so both 42 and "42"
            // become 42. A missing key yields 0, and non-numeric text throws a FormatException.
            var attendanceId = data.TryGetValue("attendanceId", out var id) 
                ? Convert.ToInt32(id.ToString()) : 0;

            // An OperationType other than these three logs nothing, but the id is still returned.
            switch (op.OperationType)
            {
                case "CREATE":
                    _logger.LogInformation("Processing CREATE attendance operation");
                    break;
                case "UPDATE":
                    _logger.LogInformation("Processing UPDATE attendance operation for ID: {Id}", attendanceId);
                    break;
                case "DELETE":
                    _logger.LogInformation("Processing DELETE attendance operation for ID: {Id}", attendanceId);
                    break;
            }

            // For CREATE this is the attendanceId from the payload, or 0 if the payload has none.
            return attendanceId;
        }

        /// <summary>
        /// Returns at once when mergedData is null or empty. Otherwise it logs the entity it was
        /// asked to apply.
        /// </summary>
        private async Task ApplyClientVersionAsync(SyncChange change, string? mergedData)
        {
            if (string.IsNullOrEmpty(mergedData)) return;

            _logger.LogInformation("Applying client version for {EntityType}:{EntityId}", change.EntityType, change.EntityId);
            
            await Task.CompletedTask;
        }

        /// <summary>
        /// The pending and conflict counts cover all tracked changes, not just this device's. The
        /// deviceId only selects whose LastSyncAt is reported.
        /// </summary>
        private async Task<SyncStatusInfo> GetSyncStatusAsync(string deviceId)
        {
            // The two counts run as separate queries.
            var pendingCount = await _context.SyncChanges.CountAsync(c => c.SyncStatus == "PENDING");
            var conflictCount = await _context.SyncChanges.CountAsync(c => c.SyncStatus == "CONFLICT");
            
            var client = await _context.SyncClients.FirstOrDefaultAsync(c => c.DeviceId == deviceId);
            
            return new SyncStatusInfo
            {
                TotalPendingChanges = pendingCount,
                TotalConflicts = conflictCount,
                LastSuccessfulSync = client?.LastSyncAt,
                SyncDirection = "BIDIRECTIONAL"
            };
        }

        /// <summary>
        /// Returns the ChangedAt of the newest SyncChange for the type, or null if there is none.
        /// </summary>
        private async Task<DateTime?> GetEntityLastModifiedAsync(string entityType)
        {
            var lastChange = await _context.SyncChanges
                .Where(c => c.EntityType == entityType)
                .OrderByDescending(c => c.ChangedAt)
                .FirstOrDefaultAsync();
            
            return lastChange?.ChangedAt;
        }

        /// <summary>
        /// 32 random bytes from the cryptographic generator, which base64-encode to 44 characters.
        /// </summary>
        private static string GenerateAuthToken()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        }

        /// <summary>
        /// A new GUID's 16 bytes, which base64-encode to 24 characters ending in "==".
        /// </summary>
        private static string GenerateSyncToken()
        {
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        }

        #endregion
    }
}
