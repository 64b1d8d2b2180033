/*
 * Stores API version records and registered endpoints through SchoolDbContext, and works out which
 * version a request asks for. The default row's version number is kept in a static field that
 * every instance in the process shares. GetDefaultVersionAsync and SetDefaultVersionAsync fill it,
 * DeprecateVersionAsync and RetireVersionAsync clear it, and GetCurrentApiVersion reads it as a
 * fallback without a query. Write methods change tracked rows and then call SaveChangesAsync once,
 * and lookups by an unknown number throw KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http;
using LanvoVik.Data;
using LanvoVik.Models.Common;

namespace LanvoVik.Services
{
    /// <summary>
    /// Service for managing API versioning
    /// </summary>
    public class ApiVersioningService : IApiVersioningService
    {
        private readonly SchoolDbContext _context;
        private readonly ILogger<ApiVersioningService> _logger;
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Static, so a value set through one scoped instance is seen by every later instance and
        /// request; it stays null until a default is read or set, and until then
        /// GetCurrentApiVersion falls back to "v1".
        /// </summary>
        private static string? _cachedDefaultVersion;

        public ApiVersioningService(
            SchoolDbContext context,
            ILogger<ApiVersioningService> logger,
            IHttpContextAccessor httpContextAccessor)
        {
            _context = context;
            _logger = logger;
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Get all API versions
        /// </summary>
        public async Task<List<ApiVersion>> GetAllVersionsAsync()
        {
            // Highest SortOrder comes first, so with the values CreateVersionAsync assigns, MAJOR
            // rows (100) precede MINOR (50), PATCH (10) and any other type (0); rows with equal
            // SortOrder have no set order among themselves.
            var versions = await _context.ApiVersions
                .OrderByDescending(v => v.SortOrder)
                .ToListAsync();

            return versions;
        }

        /// <summary>
        /// Get active version details
        /// </summary>
        public async Task<ApiVersion?> GetActiveVersionAsync(string versionNumber)
        {
            // Only a row whose Status is exactly "Active" matches; an unknown number or any other
            // status gives null, not an exception.
            var version = await _context.ApiVersions
                .FirstOrDefaultAsync(v => v.VersionNumber == versionNumber && v.Status == "Active");

            return version;
        }

        /// <summary>
        /// Get default version
        /// </summary>
        public async Task<ApiVersion?> GetDefaultVersionAsync()
        {
            if (!string.IsNullOrEmpty(_cachedDefaultVersion))
            {
                // The cached number's row is taken only while it is still the default; otherwise
                // the default is queried as when nothing is cached.
                var cached = await _context.ApiVersions
                    .FirstOrDefaultAsync(v => v.VersionNumber == _cachedDefaultVersion && v.IsDefault);
                if (cached != null)
                    return cached;
            }

            // Reached when nothing is cached or the cached row is no longer the default; if no row
            // is flagged default, the method returns null and leaves the cache unchanged, so the
            // next call runs both queries again.
            var version = await _context.ApiVersions
                .FirstOrDefaultAsync(v => v.IsDefault);

            if (version != null)
            {
                _cachedDefaultVersion = version.VersionNumber;
            }

            return version;
        }

        /// <summary>
        /// Create new API version
        /// </summary>
        public async Task<ApiVersion> CreateVersionAsync(ApiVersion version)
        {
            // Version numbers must be unique: a duplicate throws before anything is added, so
            // nothing is saved.
            var existing = await _context.ApiVersions
                .FirstOrDefaultAsync(v => v.VersionNumber == version.VersionNumber);

            if (existing != null)
            {
                throw new InvalidOperationException($"API version '{version.VersionNumber}' already exists");
            }

            // Set sort order based on version type
            version.SortOrder = version.VersionType switch
            {
                "MAJOR" => 100,
                "MINOR" => 50,
                "PATCH" => 10,
                _ => 0
            };

            // SortOrder has just been overwritten from VersionType by exact, case-sensitive match,
            // so "major" gets 0, not 100, and any value the caller set is lost.
            _context.ApiVersions.Add(version);
            await _context.SaveChangesAsync();

            _logger.LogInformation("Created API version: {VersionNumber} ({VersionType})",
                version.VersionNumber, version.VersionType);

            return version;
        }

        /// <summary>
        /// Deprecate a version
        /// </summary>
        public async Task<ApiVersion> DeprecateVersionAsync(string versionNumber)
        {
            var version = await _context.ApiVersions
                .FirstOrDefaultAsync(v => v.VersionNumber == versionNumber);

            if (version == null)
            {
                throw new KeyNotFoundException($"API version '{versionNumber}' not found");
            }

            // The row is kept; it gets a status and a UTC timestamp, and if it was the default it
            // loses the flag and the shared cache is emptied, so GetDefaultVersionAsync no longer
            // returns it.
            version.Status = "DEPRECATED";
            version.DeprecatedAt = DateTime.UtcNow;

            if (version.IsDefault)
            {
                version.IsDefault = false;
                _cachedDefaultVersion = null;
            }

            await _context.SaveChangesAsync();

            _logger.LogWarning("Deprecated API version: {VersionNumber}", versionNumber);

            return version;
        }

        /// <summary>
        /// Retire a version
        /// </summary>
        public async Task<ApiVersion> RetireVersionAsync(string versionNumber)
        {
            var version = await _context.ApiVersions
                .FirstOrDefaultAsync(v => v.VersionNumber == versionNumber);

            if (version == null)
            {
                throw new KeyNotFoundException($"API version '{versionNumber}' not found");
            }

            // Unlike deprecation, the default flag and the cache are cleared whether or not this
            // row was the default, so the next GetDefaultVersionAsync call reads the default from
            // the database.
            version.Status = "RETIRED";
            version.RetiredAt = DateTime.UtcNow;
            version.IsDefault = false;

            _cachedDefaultVersion = null;
            await _context.SaveChangesAsync();

            _logger.LogWarning("Retired API version: {VersionNumber}", versionNumber);

            return version;
        }

        /// <summary>
        /// Set a version as default
        /// </summary>
        public async Task SetDefaultVersionAsync(string versionNumber)
        {
            // Remove default from the current default version
            var currentDefault = await _context.ApiVersions
                .FirstOrDefaultAsync(v => v.IsDefault);

            // If the requested number is already the default, both queries return the same tracked
            // entity, so the flag is cleared here and set back to true before the save.
            if (currentDefault != null)
            {
                currentDefault.IsDefault = false;
            }

            // Set new default
            var newDefault = await _context.ApiVersions
                .FirstOrDefaultAsync(v => v.VersionNumber == versionNumber);

            if (newDefault == null)
            {
                throw new KeyNotFoundException($"API version '{versionNumber}' not found");
            }

            // The cache is set only after the save, so it never names a default the database
            // does not hold.
            newDefault.IsDefault = true;

            await _context.SaveChangesAsync();
            _cachedDefaultVersion = newDefault.VersionNumber;

            _logger.LogInformation("Set default API version to: {VersionNumber}", versionNumber);
        }

        /// <summary>
        /// Get endpoints for a version
        /// </summary>
        public async Task<List<ApiEndpoint>> GetEndpointsForVersionAsync(string? versionNumber)
        {
            // A null or empty versionNumber leaves the query unfiltered, so all endpoints are
            // returned, sorted by controller and then by action name.
            var query = _context.ApiEndpoints.AsQueryable();

            if (!string.IsNullOrEmpty(versionNumber))
            {
                query = query.Where(e => e.ApiVersion == versionNumber);
            }

            var endpoints = await query
                .OrderBy(e => e.ControllerName)
                .ThenBy(e => e.ActionName)
                .ToListAsync();

            return endpoints;
        }

        /// <summary>
        /// Register an endpoint
        /// </summary>
        public async Task RegisterEndpointAsync(ApiEndpoint endpoint)
        {
            // CreatedAt is set on the incoming object, which is only added when no match exists;
            // an update leaves the stored row's CreatedAt as it was.
            endpoint.CreatedAt = DateTime.UtcNow;

            // Controller, action and HTTP method together identify an endpoint. A match receives
            // only the version, feature key, status and replacement, so its route template stays
            // as stored, while the log below shows the incoming route.
            var existing = await _context.ApiEndpoints
                .FirstOrDefaultAsync(e => e.ControllerName == endpoint.ControllerName
                    && e.ActionName == endpoint.ActionName
                    && e.HttpMethod == endpoint.HttpMethod);

            if (existing != null)
            {
                existing.ApiVersion = endpoint.ApiVersion;
                existing.FeatureKey = endpoint.FeatureKey;
                existing.Status = endpoint.Status;
                existing.ReplacementEndpoint = endpoint.ReplacementEndpoint;
            }
            else
            {
                _context.ApiEndpoints.Add(endpoint);
            }

            await _context.SaveChangesAsync();

            _logger.LogInformation("Registered endpoint: {Method} {Route}",
                endpoint.HttpMethod, endpoint.RouteTemplate);
        }

        /// <summary>
        /// Get version from current request context
        /// </summary>
        public string GetCurrentApiVersion()
        {
            // The header takes precedence over the path, and the path over the cached default. For
            // example, header "v3" with path /api/v2/x gives "v3". No step queries the database.
            var context = _httpContextAccessor.HttpContext;

            // Outside a request, only the shared cache or "v1" can answer.
            if (context == null)
                return _cachedDefaultVersion ?? "v1"; // Fallback

            // Check header
            var headerVersion = context.Request.Headers["X-API-Version"].FirstOrDefault();
            if (!string.IsNullOrEmpty(headerVersion))
            {
                return headerVersion;
            }

            // Check route
            var path = context.Request.Path.Value ?? "";
            var segments = path.Split('/');

            // Look for version in path: /api/v1/... or /api/v2.0/...
            if (path.StartsWith("/api/v"))
            {
                // A path beginning "/api/v" always splits into at least three segments, so index 2
                // exists: "/api/v2.0/students" splits into "", "api", "v2.0", "students" and
                // returns "v2.0". The prefix check is case-sensitive, so "/API/v1" falls through
                // to the cache.
                var versionSegment = segments[2]; // /api/v1/... -> segments[0]="", [1]="api", [2]="v1"

                return versionSegment;
            }

            // Default to cached or fallback
            return _cachedDefaultVersion ?? "v1";
        }
    }
}
