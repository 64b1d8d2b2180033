using Microsoft.AspNetCore.Mvc;
using LanvoVik.Services.Attendance;
using LanvoVik.DTOs.Attendance;
using LanvoVik.DTOs.Common;

namespace LanvoVik.Controllers.Attendance
{
    /// <summary>
    /// Controller for handling parent access to student attendance records
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class ParentAttendanceController : ControllerBase
    {
        private readonly IAttendanceService _attendanceService;
        private readonly ILogger<ParentAttendanceController> _logger;

        /// <summary>
        /// Constructor for ParentAttendanceController
        /// </summary>
        /// <param name="attendanceService">The attendance service</param>
        /// <param name="logger">The logger</param>
        public ParentAttendanceController(
            IAttendanceService attendanceService,
            ILogger<ParentAttendanceController> logger)
        {
            _attendanceService = attendanceService;
            _logger = logger;
        }

        /// <summary>
        /// Gets attendance information for a student based on their student number
        /// </summary>
        /// <param name="studentNumber">The student's unique identification number</param>
        /// <param name="parentId">Parent ID number (optional)</param>
        /// <param name="parentPhone">Parent phone number (optional)</param>
        /// <param name="accessCode">Parent portal access code (optional)</param>
        /// <param name="academicYear">Academic year for attendance records (required)</param>
        /// <param name="term">Academic term for attendance records (required)</param>
        /// <returns>The student's attendance records</returns>
        [HttpGet("verify-access")]
        public async Task<IActionResult> VerifyAccess(
            [FromQuery] string? studentNumber = null,
            [FromQuery] string? parentId = null,
            [FromQuery] string? parentPhone = null,
            [FromQuery] string? accessCode = null,
            [FromQuery] string? academicYear = null,
            [FromQuery] string? term = null)
        {
            // If student number is provided, get attendance records
            if (!string.IsNullOrWhiteSpace(studentNumber))
            {
                // Ensure we have the required parameters
                if (string.IsNullOrWhiteSpace(academicYear) || string.IsNullOrWhiteSpace(term))
                {
                    // This check runs before the try, so a missing year or term never calls the
                    // service. The body is an anonymous object rather than ApiResponseDTO,
                    // although the JSON fields line up.
                    return BadRequest(new { success = false, message = "Academic year and term are required when providing student number.", timestamp = DateTime.UtcNow });
                }

                // Only the lookup and response building are inside the try, so the validation 400s
                // are never routed through the catch.
                try
                {
                    _logger.LogInformation("Getting attendance for student {StudentNumber} ({AcademicYear}/{Term})", 
                        studentNumber, academicYear, term);

                    // Get attendance records
                    var attendanceRecords = await _attendanceService.GetStudentAttendanceByStudentAsync(
                        studentNumber, academicYear, term);

                    // The records are returned as the service gives them, with no check for an
                    // empty result.
                    return Ok(new ApiResponseDTO<IEnumerable<StudentAttendanceDTO>>
                    {
                        Success = true,
                        Data = attendanceRecords,
                        Message = "Student attendance retrieved successfully",
                        Timestamp = DateTime.UtcNow
                    });
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error getting attendance for student {StudentNumber}", studentNumber);
                    
                    // The exception detail goes only to the log. The caller gets a fixed message,
                    // a 500 and no Data, unlike the 400-with-message pattern used elsewhere.
                    return StatusCode(500, new ApiResponseDTO<IEnumerable<StudentAttendanceDTO>>
                    {
                        Success = false,
                        Message = "An error occurred while retrieving student attendance",
                        Timestamp = DateTime.UtcNow
                    });
                }
            }
            // If only parent verification fields are provided, ask for a student number
            else if (!string.IsNullOrWhiteSpace(parentId) || !string.IsNullOrWhiteSpace(parentPhone) || !string.IsNullOrWhiteSpace(accessCode))
            {
                // The parent fields never reach the service. They only choose which 400 message is
                // sent when no student number is given.
                return BadRequest(new { success = false, message = "Please use student number to access attendance information. Parent verification is temporarily skipped.", timestamp = DateTime.UtcNow });
            }
            
            // Reached when every parameter is missing, empty or whitespace.
            return BadRequest(new { success = false, message = "A student number is required to access attendance information.", timestamp = DateTime.UtcNow });
        }
    }
} 
