using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Master;
using LanvoVik.Services.Master;
using System.IO;

namespace LanvoVik.Controllers.Master;

/// <summary>
/// STUDENT PHOTO CONTROLLER - Retrieves student photos
/// </summary>
[ApiController]
[Route("api/[controller]")]
public class StudentPhotoController : ControllerBase
{
    private readonly IStudentPhotoService _studentPhotoService;
    private readonly ILogger<StudentPhotoController> _logger;

    public StudentPhotoController(
        IStudentPhotoService studentPhotoService,
        ILogger<StudentPhotoController> logger)
    {
        _studentPhotoService = studentPhotoService;
        _logger = logger;
    }

    /// <summary>
    /// Get students with photo path computation (plain students list) - WITH PAGINATION
    /// Use for: Alphabetical view, Photo directory, Filter options
    /// Supports: Search by name/admission, Status filter (NOT_UPLOADED, UPDATED, NOT_UPDATED)
    /// </summary>
    /// <param name="lastStudentId">Keyset pagination cursor (last student ID from previous page), null for first page</param>
    /// <param name="pageSize">Records per page (default 50)</param>
    /// <param name="search">Search term (applies to names + admission number)</param>
    /// <param name="status">Filter by status: NOT_UPLOADED, UPDATED, NOT_UPDATED (or null for all)</param>
    /// <param name="academicYear">Filter by academic year (or null for all years)</param>
    /// <param name="term">Filter by term (or null for all terms)</param>
    /// <param name="className">Filter by class name (or null for all classes)</param>
    /// <param name="stream">Filter by stream (or null for all streams)</param>
    /// <param name="category">Filter by category (or null for all categories)</param>
    /// <returns>200 with students array, or 500 on error</returns>
    [HttpGet]
    public async Task<ActionResult<ApiResponseDTO<IEnumerable<StudentPhotoGridItemDTO>>>> GetStudentsWithPhotoInfo(
        [FromQuery] int? lastStudentId = null,
        [FromQuery] int pageSize = 50,
        [FromQuery] string? search = null,
        [FromQuery] string? status = null,
        [FromQuery] string? academicYear = null,
        [FromQuery] string? term = null,
        [FromQuery] string? className = null,
        [FromQuery] string? stream = null,
        [FromQuery] string? category = null)
    {
        // Any exception from the service becomes a 500. The Fail payload carries the exception
        // message, and the full exception goes only to the log. The other JSON endpoints in this
        // controller follow the same pattern.
        try
        {
            // The cursor, page size and filters are passed on unchanged. A null lastStudentId asks
            // for the first page, and each null filter leaves that filter off.
            var students = await _studentPhotoService.GetStudentsWithPhotoInfoAsync(
                lastStudentId, pageSize, search, status, academicYear, term, className, stream, category);

            return Ok(ApiResponseDTO<IEnumerable<StudentPhotoGridItemDTO>>.Ok(students));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting student photos: {Message}", ex.Message);
            return StatusCode(500,
                ApiResponseDTO<IEnumerable<StudentPhotoGridItemDTO>>.Fail(
                    $"Error retrieving student photos: {ex.Message}"));
        }
    }

    /// <summary>
    /// Get students with photo path computation (GROUPED VIEW)
    /// Use for: Grouped view (class-based grouping)
    /// </summary>
    [HttpGet("grouped")]
    public async Task<ActionResult<ApiResponseDTO<IEnumerable<StudentPhotoGroupedDTO>>>> GetGroupedStudentPhotos(
        [FromQuery] string? academicYear = null,
        [FromQuery] string? term = null,
        [FromQuery] string? className = null,
        [FromQuery] string? stream = null,
        [FromQuery] string? category = null)
    {
        try
        {
            // The grouped view takes only the five filters. It has no search, status or paging
            // parameters, so every matching student is requested in one call.
            var grouped = await _studentPhotoService.GetGroupedStudentPhotosAsync(
                academicYear, term, className, stream, category);

            return Ok(ApiResponseDTO<IEnumerable<StudentPhotoGroupedDTO>>.Ok(grouped));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting grouped student photos: {Message}", ex.Message);
            return StatusCode(500,
                ApiResponseDTO<IEnumerable<StudentPhotoGroupedDTO>>.Fail(
                    $"Error retrieving grouped student photos: {ex.Message}"));
        }
    }

    /// <summary>
    /// Get available filter options (unique values for all filters)
    /// Use for: Populating filter dropdowns
    /// </summary>
    [HttpGet("filter-options")]
    public async Task<ActionResult<ApiResponseDTO<PhotoGridFilterOptionsDTO>>> GetFilterOptions()
    {
        try
        {
            var options = await _studentPhotoService.GetFilterOptionsAsync();
            return Ok(ApiResponseDTO<PhotoGridFilterOptionsDTO>.Ok(options));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting filter options: {Message}", ex.Message);
            return StatusCode(500,
                ApiResponseDTO<PhotoGridFilterOptionsDTO>.Fail(
                    $"Error retrieving filter options: {ex.Message}"));
        }
    }

    /// <summary>
    /// Get photo directory path for a student
    /// </summary>
    /// <param name="className">Student's class (e.g., "Grade 11")</param>
    /// <param name="stream">Student's stream (e.g., "Science") or null</param>
    /// <returns>Photo directory path</returns>
    [HttpGet("photo-directory")]
    public ActionResult<ApiResponseDTO<string>> GetPhotoDirectory(
        [FromQuery] string className,
        [FromQuery] string? stream = null)
    {
        try
        {
            // className is declared non-nullable. With nullable annotations and [ApiController], a
            // request that omits it fails model validation with a 400 before this line runs.
            var directory = _studentPhotoService.ComputePhotoDirectory(className, stream);
            return Ok(ApiResponseDTO<string>.Ok(directory));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error computing photo directory: {Message}", ex.Message);
            return StatusCode(500,
                ApiResponseDTO<string>.Fail(
                    $"Error computing photo directory: {ex.Message}"));
        }
    }

    /// <summary>
    /// Get photo filename for a student
    /// </summary>
    /// <param name="lastName">Student's last name</param>
    /// <param name="firstName">Student's first name</param>
    /// <param name="otherNames">Student's other names or null</param>
    /// <returns>Photo filename based on student name</returns>
    [HttpGet("photo-filename")]
    public ActionResult<ApiResponseDTO<string>> GetPhotoFileName(
        [FromQuery] string lastName,
        [FromQuery] string firstName,
        [FromQuery] string? otherNames = null)
    {
        try
        {
            // lastName and firstName are non-nullable, so a request missing either gets a 400 from
            // model validation. otherNames may be left out.
            var fileName = _studentPhotoService.ComputePhotoFileName(lastName, firstName, otherNames);
            return Ok(ApiResponseDTO<string>.Ok(fileName));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error computing photo filename: {Message}", ex.Message);
            return StatusCode(500,
                ApiResponseDTO<string>.Fail(
                    $"Error computing photo filename: {ex.Message}"));
        }
    }

    /// <summary>
    /// Serve student photo file from the photo folder
    /// Path: academicYear/className/filename
    /// </summary>
    /// <param name="academicYear">Academic year (e.g., 2025-2026)</param>
    /// <param name="className">Class name (e.g., Grade 11)</param>
    /// <param name="fileName">File name</param>
    /// <returns>Physical file (image)</returns>
    [HttpGet("file/{academicYear}/{className}/{fileName}")]
    public IActionResult GetPhotoFile(string academicYear, string className, string fileName)
    {
        try
        {
            // Hardcoded photo location
            var basePhotoLocation = @"D:\SCHOOLEASY_PHOTOS";

            // Path.Combine discards the base when a later segment is rooted, and it does not
            // resolve "..". The combined path can therefore point outside the photo folder until
            // it is checked below.
            var photoPath = Path.Combine(basePhotoLocation, academicYear, className, fileName);

            // GetFullPath resolves ".." before the comparison. The added trailing separator keeps
            // a sibling folder such as D:\SCHOOLEASY_PHOTOS2 from passing the prefix test.
            var fullBase = Path.GetFullPath(basePhotoLocation).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(photoPath).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                // A path outside the base gets the same 404 as a missing file.
                return NotFound();
            }

            // This is logged only after the path is known to lie inside the base folder.
            _logger.LogInformation("Loading student photo: {Path}", photoPath);

            if (!System.IO.File.Exists(photoPath))
            {
                _logger.LogWarning("Photo not found: {Path}", photoPath);
                return NotFound();
            }

            // Determine content type
            var contentType = Path.GetExtension(photoPath).ToLower() switch
            {
                ".png" => "image/png",
                ".jpg" => "image/jpeg",
                ".jpeg" => "image/jpeg",
                _ => "application/octet-stream"
            };

            // PhysicalFile needs an absolute path. photoPath is rooted because the base folder is.
            return PhysicalFile(photoPath, contentType);
        }
        catch (Exception ex)
        {
            // This returns a bare 500 with no body, unlike the JSON endpoints above.
            _logger.LogError(ex, "Error serving student photo {FileName}", fileName);
            return StatusCode(500);
        }
    }

}
