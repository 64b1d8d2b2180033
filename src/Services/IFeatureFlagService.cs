/*
 * Declares feature flag checks and administration keyed by a string feature key, where a check can
 * also take a user role and a school id.
 */
using LanvoVik.Models.Common;

namespace LanvoVik.Services
{
    public interface IFeatureFlagService
    {
        /// <summary>
        /// userRole and schoolId default to null, so a plain check passes only the key.
        /// </summary>
        Task<bool> IsFeatureEnabledAsync(string featureKey, string? userRole = null, int? schoolId = null);
        Task<List<FeatureFlag>> GetAllFeaturesAsync();
        Task<FeatureFlag> GetFeatureAsync(string featureKey);
        Task<FeatureFlag> CreateFeatureAsync(FeatureFlag feature);
        Task<FeatureFlag> UpdateFeatureAsync(string featureKey, FeatureFlag feature);
        Task<bool> ToggleFeatureAsync(string featureKey, bool enabled);
        /// <summary>
        /// Returns a string-to-bool map for one role and an optional school.
        /// </summary>
        Task<Dictionary<string, bool>> GetEnabledFeaturesForUserAsync(string userRole, int? schoolId);
    }
}
