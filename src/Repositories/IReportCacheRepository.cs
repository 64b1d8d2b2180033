using LanvoVik.DTOs.Assessment.ReportCache;

namespace LanvoVik.Repositories
{
    /// <summary>
    /// Repository for managing report performance cache
    /// </summary>
    public interface IReportCacheRepository
    {
        /// <summary>
        /// Check if cache table exists
        /// </summary>
        Task<bool> CacheExistsAsync();

        /// <summary>
        /// Refresh the report cache for specific filters
        /// </summary>
        Task<CacheRefreshResultDto> RefreshCacheAsync(
            string academicYear,
            string term,
            string class_,
            string stream,
            bool refreshAll = false);

        /// <summary>
        /// Refresh cache with category filter
        /// </summary>
        Task<CacheRefreshResultDto> RefreshCacheWithCategoryAsync(
            string academicYear,
            string term,
            string class_,
            string category);

        /// <summary>
        /// Refresh cache with stream filter
        /// </summary>
        Task<CacheRefreshResultDto> RefreshCacheWithStreamAsync(
            string academicYear,
            string term,
            string class_,
            string stream);

        /// <summary>
        /// Get cache statistics
        /// </summary>
        Task<CacheStatisticsDto> GetCacheStatisticsAsync();

        /// <summary>
        /// Get cache summary by class
        /// </summary>
        Task<List<CacheSummaryDto>> GetCacheSummaryAsync();

        /// <summary>
        /// Get count of cached students for specific filters
        /// </summary>
        Task<int> GetCachedStudentCountAsync(string academicYear, string term, string class_, string stream = null);

        /// <summary>
        /// Check if cache is valid for given filters
        /// </summary>
        Task<bool> IsCacheValidForFiltersAsync(string academicYear, string term, string class_, string stream = null);

        /// <summary>
        /// Clear cache for specific filters
        /// </summary>
        Task<bool> ClearCacheAsync(string academicYear = null, string term = null, string class_ = null, string stream = null);
    }
}
