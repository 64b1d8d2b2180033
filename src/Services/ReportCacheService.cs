/*
 * Turns report-cache repository calls into ApiResponseDTO results. Each method awaits the
 * repository, wraps the value with Ok, and catches any exception into an Error response whose text
 * includes the exception message, so no method here throws to its caller. The filtered refresh
 * methods first require academic year, term and class, and every refresh maps a repository result
 * whose Status is FAILED to Error. The category and stream variants also attach a readable
 * description of the filters to a successful result. The read and clear methods pass their filters
 * through unchanged.
 */
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Assessment.ReportCache;
using LanvoVik.Repositories;

namespace LanvoVik.Services
{
    public class ReportCacheService : IReportCacheService
    {
        private readonly IReportCacheRepository _repository;

        public ReportCacheService(IReportCacheRepository repository)
        {
            _repository = repository;
        }

        public async Task<ApiResponseDTO<CacheStatisticsDto>> GetCacheStatisticsAsync()
        {
            try
            {
                var statistics = await _repository.GetCacheStatisticsAsync();
                return ApiResponseDTO<CacheStatisticsDto>.Ok(statistics, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<CacheStatisticsDto>.Error($"Error retrieving cache statistics: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<List<CacheSummaryDto>>> GetCacheSummaryAsync()
        {
            try
            {
                var summary = await _repository.GetCacheSummaryAsync();
                return ApiResponseDTO<List<CacheSummaryDto>>.Ok(summary, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<CacheSummaryDto>>.Error($"Error retrieving cache summary: {ex.Message}");
            }
        }
        /// <summary>
        /// Stream is optional and is forwarded as given, whether null or empty. The last argument
        /// is false here, whereas RefreshAllCacheAsync passes true with all filters null.
        /// </summary>
        public async Task<ApiResponseDTO<CacheRefreshResultDto>> RefreshCacheAsync(
            string academicYear,
            string term,
            string class_,
            string stream = null)
        {
            try
            {
                // IsNullOrEmpty lets a whitespace-only value through to the repository; only null
                // or empty strings are refused.
                if (string.IsNullOrEmpty(academicYear))
                    return ApiResponseDTO<CacheRefreshResultDto>.Error("AcademicYear is required");

                if (string.IsNullOrEmpty(term))
                    return ApiResponseDTO<CacheRefreshResultDto>.Error("Term is required");

                if (string.IsNullOrEmpty(class_))
                    return ApiResponseDTO<CacheRefreshResultDto>.Error("Class is required");

                var result = await _repository.RefreshCacheAsync(academicYear, term, class_, stream,false);

                // A FAILED status is not an exception, so it is checked here and its message
                // becomes the error text. Any other status is returned as success.
                if (result.Status == "FAILED")
                    return ApiResponseDTO<CacheRefreshResultDto>.Error(result.Message);

                return ApiResponseDTO<CacheRefreshResultDto>.Ok(result, result.Message);
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<CacheRefreshResultDto>.Error($"Error refreshing cache: {ex.Message}");
            }
        }


        public async Task<ApiResponseDTO<CacheRefreshResultDto>> RefreshCacheWithCategoryAsync(
            string academicYear,
            string term,
            string class_,
            string category)
        {
            try
            {
                // A blank category shows as ALL in the description and is sent to the repository
                // as null; for example, "  " gives Category = 'ALL' and a null argument.
                var categoryDisplay = string.IsNullOrWhiteSpace(category) ? "ALL" : category;
                // This string is a description used for console output and for ExecutedQuery. It
                // is printed before validation, so refused requests are printed too.
                var query = $" Year = '{academicYear}', Term = '{term}', Class = '{class_}', Category = '{categoryDisplay}'";
                Console.WriteLine($"[Service] Executing: {query}");

                if (string.IsNullOrEmpty(academicYear))
                    return ApiResponseDTO<CacheRefreshResultDto>.Error("AcademicYear is required");

                if (string.IsNullOrEmpty(term))
                    return ApiResponseDTO<CacheRefreshResultDto>.Error("Term is required");

                if (string.IsNullOrEmpty(class_))
                    return ApiResponseDTO<CacheRefreshResultDto>.Error("Class is required");

                // Treat empty category as null
                var category2 = string.IsNullOrWhiteSpace(category) ? null : category;

                var result = await _repository.RefreshCacheWithCategoryAsync(
                    academicYear,
                    term,
                    class_,
                    category2);


                if (result.Status == "FAILED")
                    return ApiResponseDTO<CacheRefreshResultDto>.Error(result.Message);

                // The description fields are set only on success; a FAILED result returns just its
                // message.
                result.ExecutedQuery = query;
                result.QueryParameters = $"AcademicYear={academicYear}, Term={term}, Class={class_}, Category={categoryDisplay}";

                return ApiResponseDTO<CacheRefreshResultDto>.Ok(result, result.Message);
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<CacheRefreshResultDto>.Error($"Error refreshing cache: {ex.Message}");
            }
        }
        public async Task<ApiResponseDTO<CacheRefreshResultDto>> RefreshCacheWithStreamAsync(
            string academicYear,
            string term,
            string class_,
            string stream)
        {
            try
            {
                // A blank stream is handled the same way as a blank category, shown as ALL and
                // sent as null.
                var streamDisplay = string.IsNullOrWhiteSpace(stream) ? "ALL" : stream;
                var query = $"Year = '{academicYear}', Term = '{term}', Class = '{class_}', Stream = '{streamDisplay}'";
                Console.WriteLine($"[Service] Executing: {query}");

                if (string.IsNullOrEmpty(academicYear))
                    return ApiResponseDTO<CacheRefreshResultDto>.Error("AcademicYear is required");

                if (string.IsNullOrEmpty(term))
                    return ApiResponseDTO<CacheRefreshResultDto>.Error("Term is required");

                if (string.IsNullOrEmpty(class_))
                    return ApiResponseDTO<CacheRefreshResultDto>.Error("Class is required");

                // Treat empty stream as null (ALL streams)
                var stream2 = string.IsNullOrWhiteSpace(stream) ? null : stream;

                var result = await _repository.RefreshCacheWithStreamAsync(
                    academicYear,
                    term,
                    class_,
                    stream2);


                if (result.Status == "FAILED")
                    return ApiResponseDTO<CacheRefreshResultDto>.Error(result.Message);

                result.ExecutedQuery = query;
                result.QueryParameters = $"AcademicYear={academicYear}, Term={term}, Class={class_}, Stream={streamDisplay}";

                return ApiResponseDTO<CacheRefreshResultDto>.Ok(result, result.Message);
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<CacheRefreshResultDto>.Error($"Error refreshing cache: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<CacheRefreshResultDto>> RefreshAllCacheAsync()
        {
            try
            {
                // Every filter is null and the flag is true, and no validation applies before the
                // call.
                var result = await _repository.RefreshCacheAsync(null, null, null, null, true);

                if (result.Status == "FAILED")
                    return ApiResponseDTO<CacheRefreshResultDto>.Error(result.Message);

                return ApiResponseDTO<CacheRefreshResultDto>.Ok(result, result.Message);
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<CacheRefreshResultDto>.Error($"Error refreshing all cache: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> IsCacheReadyAsync()
        {
            try
            {
                var cacheExists = await _repository.CacheExistsAsync();
                return ApiResponseDTO<bool>.Ok(cacheExists, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error checking cache status: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<CacheValidationDto>> IsCacheValidForFiltersAsync(
            string academicYear,
            string term,
            string class_,
            string stream = null)
        {
            try
            {
                // Call repository method
                bool isValid = await _repository.IsCacheValidForFiltersAsync(
                    academicYear, term, class_, stream);

                // Get student count
                int studentCount = await _repository.GetCachedStudentCountAsync(
                    academicYear, term, class_, stream);

                // Construct DTO
                var validation = new CacheValidationDto
                {
                    IsValid = isValid,
                    StudentCount = studentCount,
                    AcademicYear = academicYear,
                    Term = term,
                    Class = class_,
                    Stream = stream
                };

                return ApiResponseDTO<CacheValidationDto>.Ok(validation, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<CacheValidationDto>.Error($"Error validating cache: {ex.Message}");
            }
        }
        public async Task<ApiResponseDTO<int>> GetCachedStudentCountAsync(
            string academicYear,
            string term,
            string class_,
            string stream = null)
        {
            try
            {
                var count = await _repository.GetCachedStudentCountAsync(
                    academicYear, term, class_, stream);

                return ApiResponseDTO<int>.Ok(count, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<int>.Error($"Error getting cached student count: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> ClearCacheAsync(
            string academicYear = null,
            string term = null,
            string class_ = null,
            string stream = null)
        {
            try
            {
                // All filters default to null and are passed on as given; what the repository
                // clears for null values is decided there.
                var success = await _repository.ClearCacheAsync(academicYear, term, class_, stream);
                // A false result is still Ok; only the message changes to No cache to clear.
                return ApiResponseDTO<bool>.Ok(success, success ? "Cache cleared successfully" : "No cache to clear");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error clearing cache: {ex.Message}");
            }
        }
    }
}
