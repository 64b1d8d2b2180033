/*
 * Declares management of API versions (create, deprecate, retire, choose a default) and of the
 * endpoints registered for each version, all addressed by a version-number string.
 */
using LanvoVik.Models.Common;

namespace LanvoVik.Services
{
    public interface IApiVersioningService
    {
        Task<List<ApiVersion>> GetAllVersionsAsync();
        /// <summary>
        /// The active and default lookups return a nullable ApiVersion.
        /// </summary>
        Task<ApiVersion?> GetActiveVersionAsync(string versionNumber);
        Task<ApiVersion?> GetDefaultVersionAsync();
        Task<ApiVersion> CreateVersionAsync(ApiVersion version);
        Task<ApiVersion> DeprecateVersionAsync(string versionNumber);
        Task<ApiVersion> RetireVersionAsync(string versionNumber);
        Task SetDefaultVersionAsync(string versionNumber);
        
        Task<List<ApiEndpoint>> GetEndpointsForVersionAsync(string versionNumber);
        Task RegisterEndpointAsync(ApiEndpoint endpoint);
        /// <summary>
        /// The only synchronous member, returning a plain string.
        /// </summary>
        string GetCurrentApiVersion();
    }
}
