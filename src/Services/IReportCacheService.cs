/*
 * Declares the report cache contract: statistics and summaries, refresh for one class or for
 * everything, readiness and validity checks, cached student counts, and clearing. Filters use
 * academic year, term and class_, and each result comes wrapped in ApiResponseDTO.
 */
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Assessment.ReportCache;

namespace LanvoVik.Services;

public interface IReportCacheService
{
    Task<ApiResponseDTO<CacheStatisticsDto>> GetCacheStatisticsAsync();
    Task<ApiResponseDTO<List<CacheSummaryDto>>> GetCacheSummaryAsync();
    /// <summary>
    /// RefreshCacheAsync and RefreshCacheWithStreamAsync have identical parameter lists; the
    /// category variant swaps stream for category.
    /// </summary>
    Task<ApiResponseDTO<CacheRefreshResultDto>> RefreshCacheAsync(string academicYear, string term, string class_, string? stream = null);
    Task<ApiResponseDTO<CacheRefreshResultDto>> RefreshCacheWithCategoryAsync(string academicYear, string term, string class_, string? category = null);
    Task<ApiResponseDTO<CacheRefreshResultDto>> RefreshCacheWithStreamAsync(string academicYear, string term, string class_, string? stream = null);
    Task<ApiResponseDTO<CacheRefreshResultDto>> RefreshAllCacheAsync();
    Task<ApiResponseDTO<bool>> IsCacheReadyAsync();
    Task<ApiResponseDTO<CacheValidationDto>> IsCacheValidForFiltersAsync(string academicYear, string term, string class_, string? stream = null);
    Task<ApiResponseDTO<int>> GetCachedStudentCountAsync(string academicYear, string term, string class_, string? stream = null);
    /// <summary>
    /// All four filters default to null, so the call can be made with no arguments.
    /// </summary>
    Task<ApiResponseDTO<bool>> ClearCacheAsync(string? academicYear = null, string? term = null, string? class_ = null, string? stream = null);
}
