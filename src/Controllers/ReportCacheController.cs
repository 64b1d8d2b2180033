/*
 * Exposes endpoints to inspect and maintain a report cache keyed by academic year, term and class,
 * with an optional stream or category. Read actions (status, statistics, summary, validate,
 * student-count) return what the cache service reports. Write actions (the refresh variants,
 * refresh-all and clear) ask it to rebuild or remove entries. Service calls return a result with
 * Success, Data and Message: when Success is false the controller sends that whole result back
 * with 400, while a thrown exception is logged and becomes a 500 carrying only the message.
 * Timestamps here are local time from DateTime.Now.
 */
using Microsoft.AspNetCore.Mvc;
using LanvoVik.Services;
using LanvoVik.DTOs.Assessment.ReportCache;

namespace LanvoVik.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class ReportCacheController : ControllerBase
    {
        /// <summary>
        /// Single entry point for every cache read and write in this controller.
        /// </summary>
        private readonly IReportCacheService _cacheService;
        private readonly ILogger<ReportCacheController> _logger;

        public ReportCacheController(IReportCacheService cacheService, ILogger<ReportCacheController> logger)
        {
            _cacheService = cacheService;
            _logger = logger;
        }

        /// <summary>
        /// Merges two service calls into one response. Each call is awaited before the next starts,
        /// and neither Success flag is checked, so only their Data values are returned.
        /// </summary>
        [HttpGet("status")]
        public async Task<IActionResult> GetCacheStatus()
        {
            try
            {
                var isReadyTask = await _cacheService.IsCacheReadyAsync();
                var statsTask = await _cacheService.GetCacheStatisticsAsync();

                return Ok(new
                {
                    IsReady = isReadyTask.Data,
                    Statistics = statsTask.Data,
                    LastChecked = DateTime.Now
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting cache status");
                return StatusCode(500, new { message = ex.Message });
            }
        }

        /// <summary>
        /// Follows the status pattern: statistics, then summary, returning only Data. Because
        /// Success is not checked, a result with Success false still produces a 200 with its Data.
        /// </summary>
        [HttpGet("statistics")]
        public async Task<IActionResult> GetCacheStatistics()
        {
            try
            {
                var stats = await _cacheService.GetCacheStatisticsAsync();
                var summary = await _cacheService.GetCacheSummaryAsync();
                
                return Ok(new
                {
                    Statistics = stats.Data,
                    Summary = summary.Data,
                    LastUpdated = DateTime.Now
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting cache statistics");
                return StatusCode(500, new { message = ex.Message });
            }
        }

        /// <summary>
        /// Rebuilds one slice of the cache, chosen by year, term, class and an optional stream.
        /// </summary>
        [HttpPost("refresh")]
        public async Task<IActionResult> RefreshCache([FromBody] CacheRefreshRequestDto request)
        {
            try
            {
                // IsNullOrEmpty lets values of only whitespace through, so a Term of spaces is
                // still sent to the service. Stream is optional and may be null.
                if (string.IsNullOrEmpty(request.AcademicYear) || 
                    string.IsNullOrEmpty(request.Term) || 
                    string.IsNullOrEmpty(request.Class))
                {
                    return BadRequest(new { message = "AcademicYear, Term, and Class are required" });
                }

                var result = await _cacheService.RefreshCacheAsync(
                    request.AcademicYear, 
                    request.Term, 
                    request.Class,
                    request.Stream);
                
                // A service-level failure returns a 400 with the full result, including its
                // Message, so callers see the service's own reason.
                if (!result.Success)
                {
                    return BadRequest(result);
                }
                
                return Ok(new { Result = result.Data, Timestamp = DateTime.Now });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error refreshing cache");
                return StatusCode(500, new { message = ex.Message });
            }
        }

        //For Category
        [HttpPost("refresh-with-category")]
        public async Task<IActionResult> RefreshCacheWithCategory([FromBody] CacheRefreshWithCategoryRequestDto request)
        {
            try
            {
                // Writes the request fields to standard output on every call, separately from the
                // injected logger, which is used only for errors. Category is wrapped in quotes so
                // an empty or blank value is visible in that output.
                Console.WriteLine($"=== REFRESH CACHE WITH CATEGORY ===");
                Console.WriteLine($"AcademicYear: {request.AcademicYear}");
                Console.WriteLine($"Term: {request.Term}");
                Console.WriteLine($"Class: {request.Class}");
                Console.WriteLine($"Category: '{request.Category}'");
                
                if (string.IsNullOrEmpty(request.AcademicYear) || 
                    string.IsNullOrEmpty(request.Term) || 
                    string.IsNullOrEmpty(request.Class))
                {
                    return BadRequest(new { message = "AcademicYear, Term, Class are required" });
                }

                // Category is passed on without any check, so null or empty values reach the
                // service unchanged.
                var result = await _cacheService.RefreshCacheWithCategoryAsync(
                    request.AcademicYear, 
                    request.Term, 
                    request.Class,
                    request.Category);
                
                if (!result.Success)
                {
                    return BadRequest(result);
                }
                
                return Ok(new { Result = result.Data, Timestamp = DateTime.Now });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error refreshing cache with category");
                return StatusCode(500, new { message = ex.Message });
            }
        }
        
        /// <summary>
        /// Same flow as refresh, but it calls the stream-specific service method. Stream is again
        /// optional and is not checked.
        /// </summary>
        [HttpPost("refresh-with-stream")]
        public async Task<IActionResult> RefreshCacheWithStream([FromBody] CacheRefreshWithStreamRequestDto request)
        {
            try
            {
                if (string.IsNullOrEmpty(request.AcademicYear) || 
                    string.IsNullOrEmpty(request.Term) || 
                    string.IsNullOrEmpty(request.Class))
                {
                    return BadRequest(new { message = "AcademicYear, Term, Class, are required" });
                }

                var result = await _cacheService.RefreshCacheWithStreamAsync(
                    request.AcademicYear, 
                    request.Term, 
                    request.Class,
                    request.Stream);
                
                if (!result.Success)
                {
                    return BadRequest(result);
                }
                
                return Ok(new { Result = result.Data, Timestamp = DateTime.Now });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error refreshing cache with Stream");
                return StatusCode(500, new { message = ex.Message });
            }
        }

        /// <summary>
        /// Takes no body; which cache slices a full refresh covers is decided by
        /// RefreshAllCacheAsync.
        /// </summary>
        [HttpPost("refresh-all")]
        public async Task<IActionResult> RefreshAllCache()
        {
            try
            {
                var result = await _cacheService.RefreshAllCacheAsync();
                
                if (!result.Success)
                {
                    return BadRequest(result);
                }
                
                return Ok(new { Result = result.Data, Timestamp = DateTime.Now });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error refreshing all cache");
                return StatusCode(500, new { message = ex.Message });
            }
        }

        /// <summary>
        /// Query keys follow the C# parameter names, so the class filter is read from class_ rather
        /// than class. None of the four values is checked inside this action.
        /// </summary>
        [HttpGet("validate")]
        public async Task<IActionResult> ValidateCache(
            [FromQuery] string academicYear,
            [FromQuery] string term,
            [FromQuery] string class_,
            [FromQuery] string? stream = null)
        {
            try
            {
                var validationResult = await _cacheService.IsCacheValidForFiltersAsync(
                    academicYear, term, class_, stream);
                
                if (!validationResult.Success)
                {
                    return BadRequest(validationResult);
                }
                
                // On success only Data is returned, without the wrapper object the refresh actions
                // add.
                return Ok(validationResult.Data);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error validating cache");
                return StatusCode(500, new { message = ex.Message });
            }
        }

        /// <summary>
        /// Uses the same filter names as validate. The filters are echoed back beside the count so
        /// the caller can match the answer to its request.
        /// </summary>
        [HttpGet("student-count")]
        public async Task<IActionResult> GetStudentCount(
            [FromQuery] string academicYear,
            [FromQuery] string term,
            [FromQuery] string class_,
            [FromQuery] string? stream = null)
        {
            try
            {
                var result = await _cacheService.GetCachedStudentCountAsync(
                    academicYear, term, class_, stream);
                
                if (!result.Success)
                {
                    return BadRequest(result);
                }
                
                return Ok(new { 
                    Count = result.Data, 
                    Filters = new { academicYear, term, class_, stream } 
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting student count");
                return StatusCode(500, new { message = ex.Message });
            }
        }

        /// <summary>
        /// Nothing is required at this level. All four values, nulls included, go straight to
        /// ClearCacheAsync, which decides what is removed.
        /// </summary>
        [HttpPost("clear")]
        public async Task<IActionResult> ClearCache([FromBody] CacheClearRequestDto request)
        {
            try
            {
                var result = await _cacheService.ClearCacheAsync(
                    request.AcademicYear, request.Term, request.Class, request.Stream);
                
                if (!result.Success)
                {
                    return BadRequest(result);
                }
                
                // This is the only success response here that passes on the service's Message, so
                // its wording about what was cleared reaches the caller.
                return Ok(new { 
                    Cleared = result.Data, 
                    Message = result.Message,
                    Timestamp = DateTime.Now 
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error clearing cache");
                return StatusCode(500, new { message = ex.Message });
            }
        }
        
        [HttpGet("summary")]
        public async Task<IActionResult> GetCacheSummary()
        {
            try
            {
                var result = await _cacheService.GetCacheSummaryAsync();
                
                if (!result.Success)
                {
                    return BadRequest(result);
                }
                
                // Count is taken from the returned collection itself, so it always matches the
                // number of items in Summary.
                return Ok(new
                {
                    Summary = result.Data,
                    Count = result.Data.Count,
                    Timestamp = DateTime.Now
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting cache summary");
                return StatusCode(500, new { message = ex.Message });
            }
        }
    }
}
