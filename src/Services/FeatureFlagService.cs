/*
 * Decides whether a feature flag is on for a caller and manages flag rows through the database
 * context. IsFeatureEnabledAsync first makes sure a key-to-IsEnabled map is no more than five
 * minutes old. It then reads the flag row and applies the date window, IsEnabled, the role list,
 * the school list and the rollout percentage in that order, returning false at the first check
 * that fails. Create, update and toggle save to the database and then rebuild the map at once. The
 * map, its lock and the refresh time are static, so every instance of the service shares them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LanvoVik.Data;
using LanvoVik.Models.Common;

namespace LanvoVik.Services;

public class FeatureFlagService : IFeatureFlagService
{
    private readonly SchoolDbContext _context;
    private readonly ILogger<FeatureFlagService> _logger;
    /// <summary>
    /// Shared by every instance and request. It holds only IsEnabled per key, not dates, roles or
    /// rollout, so it can only rule a flag out, never in.
    /// </summary>
    private static readonly Dictionary<string, bool> _memoryCache = new();
    private static readonly object _cacheLock = new();
    /// <summary>
    /// MinValue makes the first IsFeatureEnabledAsync call in the process refresh the map. It is
    /// set only after a successful load, so a failed refresh is tried again on the next call.
    /// </summary>
    private static DateTime _lastRefresh = DateTime.MinValue;
    private static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(5);

    public FeatureFlagService(SchoolDbContext context, ILogger<FeatureFlagService> logger)
    {
        _context = context;
        _logger = logger;
    }

    public async Task<bool> IsFeatureEnabledAsync(string featureKey, string? userRole = null, int? schoolId = null)
    {
        if (DateTime.UtcNow - _lastRefresh > CacheDuration)
            await RefreshCacheAsync();

        // After the refresh check, a key cached as disabled returns false without checking the
        // database. A key that is cached as enabled, or not cached at all, goes on to the full
        // database check.
        bool isCached;
        bool cached;
        lock (_cacheLock)
            isCached = _memoryCache.TryGetValue(featureKey, out cached);
        if (isCached && !cached)
            return false;

        var feature = await _context.FeatureFlags
            .FirstOrDefaultAsync(f => f.FeatureKey == featureKey);

        if (feature == null)
        {
            _logger.LogWarning("Feature flag '{FeatureKey}' not found, defaulting to disabled", featureKey);
            return false;
        }

        // The window includes both ends: at exactly StartDate or EndDate the flag passes these two
        // checks. Both compare against UtcNow, so stored dates are compared as if they were UTC.
        if (feature.StartDate.HasValue && DateTime.UtcNow < feature.StartDate)
            return false;

        if (feature.EndDate.HasValue && DateTime.UtcNow > feature.EndDate)
            return false;

        if (!feature.IsEnabled)
            return false;

        // Example: EnabledForRole "Admin, Teacher" splits and trims to Admin and Teacher, so
        // userRole "teacher" passes because the match ignores case.
        if (!string.IsNullOrEmpty(feature.EnabledForRole) && !string.IsNullOrEmpty(userRole))
        {
            var allowedRoles = feature.EnabledForRole.Split(',').Select(r => r.Trim());
            if (!allowedRoles.Contains(userRole, StringComparer.OrdinalIgnoreCase))
                return false;
        }

        // schoolId 7 becomes "7" and is matched exactly against the trimmed entries, so "7, 12"
        // lets it through while an entry of "07" would not.
        if (!string.IsNullOrEmpty(feature.EnabledForSchool) && schoolId.HasValue)
        {
            var allowedSchools = feature.EnabledForSchool.Split(',').Select(s => s.Trim());
            if (!allowedSchools.Contains(schoolId.Value.ToString()))
                return false;
        }

        // The exact string "100" skips the draw. Any other value that parses as an integer is
        // drawn against: 0 or below fails every time, and 100 or above passes every time. A value
        // that does not parse skips the draw and the flag stays on.
        if (feature.RolloutPercentage != "100")
        {
            if (int.TryParse(feature.RolloutPercentage, out var percentage))
            {
                var random = new Random();
                // Next(100) returns 0 to 99 and is drawn fresh on every call, so the same user can
                // get different answers. With percentage 30, a draw of 0 to 29 passes, which is 30
                // of the 100 values.
                if (random.Next(100) >= percentage)
                    return false;
            }
        }

        return true;
    }

    public async Task<List<FeatureFlag>> GetAllFeaturesAsync()
    {
        return await _context.FeatureFlags
            .OrderBy(f => f.FeatureKey)
            .ToListAsync();
    }

    /// <summary>
    /// An unknown key throws KeyNotFoundException instead of returning null.
    /// </summary>
    public async Task<FeatureFlag?> GetFeatureAsync(string featureKey)
    {
        var feature = await _context.FeatureFlags
            .FirstOrDefaultAsync(f => f.FeatureKey == featureKey);

        if (feature == null)
            throw new KeyNotFoundException($"Feature flag '{featureKey}' not found");

        return feature;
    }

    public async Task<FeatureFlag> CreateFeatureAsync(FeatureFlag feature)
    {
        // CreatedAt is overwritten with the current UTC time, whatever the caller set.
        feature.CreatedAt = DateTime.UtcNow;
        _context.FeatureFlags.Add(feature);
        await _context.SaveChangesAsync();
        // Refreshing right after the save puts the new key into the shared map, so a flag created
        // disabled is ruled out by the cache straight away.
        await RefreshCacheAsync();

        _logger.LogInformation("Created feature flag: {FeatureKey} = {IsEnabled}", 
            feature.FeatureKey, feature.IsEnabled);

        return feature;
    }

    public async Task<FeatureFlag?> UpdateFeatureAsync(string featureKey, FeatureFlag feature)
    {
        var existing = await _context.FeatureFlags
            .FirstOrDefaultAsync(f => f.FeatureKey == featureKey);

        if (existing == null)
            throw new KeyNotFoundException($"Feature flag '{featureKey}' not found");

        // Every field except FeatureKey and CreatedAt is copied from the argument, so the key
        // cannot be changed here, and nulls in the argument clear the stored values.
        existing.FeatureName = feature.FeatureName;
        existing.Description = feature.Description;
        existing.IsEnabled = feature.IsEnabled;
        existing.EnabledForRole = feature.EnabledForRole;
        existing.EnabledForSchool = feature.EnabledForSchool;
        existing.StartDate = feature.StartDate;
        existing.EndDate = feature.EndDate;
        existing.RolloutPercentage = feature.RolloutPercentage;
        existing.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync();
        await RefreshCacheAsync();

        _logger.LogInformation("Updated feature flag: {FeatureKey} = {IsEnabled}", 
            featureKey, existing.IsEnabled);

        return existing;
    }

    public async Task<bool> ToggleFeatureAsync(string featureKey, bool enabled)
    {
        var feature = await _context.FeatureFlags
            .FirstOrDefaultAsync(f => f.FeatureKey == featureKey);

        if (feature == null)
            throw new KeyNotFoundException($"Feature flag '{featureKey}' not found");

        // Only IsEnabled and ModifiedAt change; dates, roles and rollout stay as stored.
        feature.IsEnabled = enabled;
        feature.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync();
        await RefreshCacheAsync();

        _logger.LogInformation("Toggled feature flag: {FeatureKey} = {IsEnabled}", featureKey, enabled);
        return enabled;
    }

    /// <summary>
    /// Returns an entry for every stored key. Each value comes from IsFeatureEnabledAsync, which
    /// reads the row again and makes its own rollout draw.
    /// </summary>
    public async Task<Dictionary<string, bool>> GetEnabledFeaturesForUserAsync(string userRole, int? schoolId)
    {
        var features = await _context.FeatureFlags.ToListAsync();
        var result = new Dictionary<string, bool>();

        foreach (var feature in features)
        {
            result[feature.FeatureKey] = await IsFeatureEnabledAsync(feature.FeatureKey, userRole, schoolId);
        }

        return result;
    }

    private async Task RefreshCacheAsync()
    {
        try
        {
            var allFeatures = await _context.FeatureFlags.ToListAsync();
            // The cache is cleared and filled again under the lock, so readers never see it
            // partly filled.
            lock (_cacheLock)
            {
                _memoryCache.Clear();
                foreach (var feature in allFeatures)
                {
                    _memoryCache[feature.FeatureKey] = feature.IsEnabled;
                }
            }
            _lastRefresh = DateTime.UtcNow;
            _logger.LogInformation("Refreshed feature flag cache with {Count} features", allFeatures.Count);
        }
        catch (Exception ex)
        {
            // The error is logged and not rethrown, so create, update and toggle still return
            // normally after their save, and the map keeps its previous contents.
            _logger.LogError(ex, "Failed to refresh feature flag cache");
        }
    }
}
