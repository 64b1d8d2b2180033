/*
 * Exposes attendance registers, summaries, reports, public holidays and school activities over
 * HTTP under api/Attendance. Each action takes its inputs from the query string, the route or the
 * body, makes at most one awaited call on the injected IAttendanceService, and returns the result.
 * Most actions wrap the result in an ApiResponseDTO envelope with Success, Data and Message. They
 * catch any exception, log it with full detail, and answer 500 with a fixed message and no Data.
 * The register, server-session and bulk-session actions return bare results instead, so their
 * clients must expect a different response shape.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using LanvoVik.DTOs.Attendance;
using LanvoVik.DTOs.Common;
using LanvoVik.Services.Attendance;

namespace LanvoVik.Controllers.Attendance
{
    /// <summary>
    /// With [ApiController], simple parameters bind from the query and complex ones from the body,
    /// and an invalid model gets an automatic 400 before the action body runs. The route template
    /// turns [controller] into "Attendance", so "register" below is served at
    /// api/Attendance/register.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class AttendanceController : ControllerBase
    {
        /// <summary>
        /// The service is the controller's only data source, and all filtering, aggregation and
        /// persistence happen behind it. Actions here only bind inputs, choose the status code and
        /// build the envelope.
        /// </summary>
        private readonly IAttendanceService _attendanceService;
        /// <summary>
        /// The logger is used only in catch blocks. The exception object goes to the log, while the
        /// client sees only the generic message, so diagnosing a 500 means reading the logs.
        /// </summary>
        private readonly ILogger<AttendanceController> _logger;

        /// <summary>
        /// Both dependencies come from dependency injection. ASP.NET Core creates a controller per
        /// request, so these fields are never shared between requests.
        /// </summary>
        public AttendanceController(
            IAttendanceService attendanceService,
            ILogger<AttendanceController> logger)
        {
            _attendanceService = attendanceService;
            _logger = logger;
        }

        /// <summary>
        /// Load the attendance register.
        /// Returns students with attendance status for the given filters.
        /// </summary>
        [HttpGet("register")]
        public async Task<IActionResult> LoadAttendanceRegister(
     string academicYear,
     string term,
     string? className = null,
     string? stream = null,
     string? section = null,
     string? category = null,
     DateTime? attendanceDate = null,
     string? session = null,
     string? studentNumber = null)
        {
            // These parameters have no [FromQuery], but [ApiController] binds simple types from
            // the query string anyway. Filters left out of the request arrive as null and are
            // passed on unchanged for the service to read as "no filter". There is no try/catch
            // here, so a service exception reaches the exception middleware instead of becoming
            // the wrapped 500 used by the other actions.
            var result = await _attendanceService.LoadAttendanceRegisterAsync(
                academicYear, term, className, stream, section, category,
                attendanceDate, session, studentNumber);

            // The service result is serialized as-is rather than placed in an ApiResponseDTO, so
            // clients of this endpoint read the data at the top level of the body.
            return Ok(result);
        }

        /// <summary>
        /// Takes no input and returns whatever session information the service reports from the
        /// server side. It has the same bare, unwrapped response and the same lack of exception
        /// handling as the register action above.
        /// </summary>
        [HttpGet("server-session")]
        public async Task<IActionResult> GetServerSession()
        {
            var result = await _attendanceService.GetServerSessionInfoAsync();
            return Ok(result);
        }

        /// <summary>
        /// BulkSessionSaveDTO is a complex type, so [ApiController] binds it from the JSON body. If
        /// the body fails validation, the client gets an automatic 400 and SaveBulkSessionAsync is
        /// never called.
        /// </summary>
        [HttpPost("bulk-session")]
        public async Task<IActionResult> SaveBulkSession(BulkSessionSaveDTO dto)
        {
            try
            {
                await _attendanceService.SaveBulkSessionAsync(dto);
                // Success is a 200 with no body, so the client learns nothing about what was saved
                // beyond the status code.
                return Ok();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving bulk session");
                // Unlike the envelope-returning actions, the 500 body here is a plain string, so
                // clients must not parse it as an ApiResponseDTO.
                return StatusCode(500, "An error occurred while saving bulk session");
            }
        }

        /// <summary>
        /// Get daily attendance summary (counts by status)
        /// </summary>
        [HttpGet("summary/daily")]
        public async Task<ActionResult<ApiResponseDTO<DailySummaryDTO>>> GetDailySummary(
            [FromQuery] string academicYear,
            [FromQuery] string term,
            [FromQuery] string? className,
            [FromQuery] string? stream,
            [FromQuery] DateTime attendanceDate)
        {
            try
            {
                // attendanceDate is a non-nullable DateTime. If the query leaves it out, it binds
                // to DateTime's default value instead of null, and that value goes to the service
                // unchanged. className and stream are nullable and pass through as null when
                // absent.
                var summary = await _attendanceService.GetDailySummaryAsync(
                    academicYear, term, className, stream, attendanceDate);

                // Ok wraps the envelope in a 200. Success is set to true here and to false in the
                // catch block, so clients can branch on Success or on the HTTP status.
                return Ok(new ApiResponseDTO<DailySummaryDTO>
                {
                    Success = true,
                    Data = summary,
                    Message = "Daily summary retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting daily summary");
                // Data is left unset on failure, so clients should check Success before reading
                // Data.
                return StatusCode(500, new ApiResponseDTO<DailySummaryDTO>
                {
                    Success = false,
                    Message = "An error occurred while retrieving daily summary"
                });
            }
        }

        /// <summary>
        /// Get attendance calendar for a specific month
        /// </summary>
        [HttpGet("calendar")]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<AttendanceCalendarDTO>>>> GetAttendanceCalendar(
            [FromQuery] string academicYear,
            [FromQuery] string term,
            [FromQuery] string? className,
            [FromQuery] string? stream,
            [FromQuery] int month,
            [FromQuery] int year)
        {
            try
            {
                // month and year are forwarded without range checks. For example, month=13 or
                // month=0 reaches GetAttendanceCalendarAsync as given, and any resulting exception
                // turns into the 500 below.
                var calendar = await _attendanceService.GetAttendanceCalendarAsync(academicYear, term, className, stream, month, year);

                return Ok(new ApiResponseDTO<IEnumerable<AttendanceCalendarDTO>>
                {
                    Success = true,
                    Data = calendar,
                    Message = "Attendance calendar retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting attendance calendar");
                return StatusCode(500, new ApiResponseDTO<IEnumerable<AttendanceCalendarDTO>>
                {
                    Success = false,
                    Message = "An error occurred while retrieving attendance calendar"
                });
            }
        }

        /// <summary>
        /// Get dashboard summary with multiple metrics
        /// </summary>
        [HttpGet("dashboard")]
        public async Task<ActionResult<ApiResponseDTO<DashboardSummaryDTO>>> GetDashboardSummary(
            [FromQuery] string? academicYear,
            [FromQuery] string? term)
        {
            try
            {
                // Both filters are nullable here, unlike most other actions, so a bare GET
                // api/Attendance/dashboard passes null for each. What null means is left to the
                // service.
                var summary = await _attendanceService.GetDashboardSummaryAsync(academicYear, term);

                return Ok(new ApiResponseDTO<DashboardSummaryDTO>
                {
                    Success = true,
                    Data = summary,
                    Message = "Dashboard summary retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting dashboard summary");
                return StatusCode(500, new ApiResponseDTO<DashboardSummaryDTO>
                {
                    Success = false,
                    Message = "An error occurred while retrieving dashboard summary"
                });
            }
        }

        /// <summary>
        /// Get attendance statistics grouped by class and status
        /// </summary>
        [HttpGet("stats")]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<AttendanceStatsDTO>>>> GetAttendanceStats(
            [FromQuery] string academicYear,
            [FromQuery] string term,
            [FromQuery] string? className,
            [FromQuery] string? stream)
        {
            try
            {
                // className and stream narrow the stats only when supplied. academicYear and term
                // are non-nullable strings and are passed on as bound.
                var stats = await _attendanceService.GetAttendanceStatsAsync(academicYear, term, className, stream);

                return Ok(new ApiResponseDTO<IEnumerable<AttendanceStatsDTO>>
                {
                    Success = true,
                    Data = stats,
                    Message = "Attendance stats retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting attendance stats");
                return StatusCode(500, new ApiResponseDTO<IEnumerable<AttendanceStatsDTO>>
                {
                    Success = false,
                    Message = "An error occurred while retrieving attendance stats"
                });
            }
        }

        /// <summary>
        /// Get monthly attendance trend for a student
        /// </summary>
        [HttpGet("trend")]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<MonthlyTrendDTO>>>> GetMonthlyTrend(
            [FromQuery] string academicYear,
            [FromQuery] string studentNumber)
        {
            try
            {
                // studentNumber comes from the query here, while the student attendance action
                // further down takes it from the route. Clients calling both endpoints must place
                // the same value differently.
                var trend = await _attendanceService.GetMonthlyTrendAsync(academicYear, studentNumber);

                return Ok(new ApiResponseDTO<IEnumerable<MonthlyTrendDTO>>
                {
                    Success = true,
                    Data = trend,
                    Message = "Monthly trend retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting monthly trend");
                return StatusCode(500, new ApiResponseDTO<IEnumerable<MonthlyTrendDTO>>
                {
                    Success = false,
                    Message = "An error occurred while retrieving monthly trend"
                });
            }
        }

        /// <summary>
        /// Get public holidays for an academic year
        /// </summary>
        [HttpGet("holidays")]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<PublicHolidayDTO>>>> GetPublicHolidays(
            [FromQuery] string? academicYear)
        {
            try
            {
                // academicYear is optional. When the query omits it, null goes to the service,
                // which decides which holidays to return.
                var holidays = await _attendanceService.GetPublicHolidaysAsync(academicYear);

                return Ok(new ApiResponseDTO<IEnumerable<PublicHolidayDTO>>
                {
                    Success = true,
                    Data = holidays,
                    Message = "Public holidays retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting public holidays");
                return StatusCode(500, new ApiResponseDTO<IEnumerable<PublicHolidayDTO>>
                {
                    Success = false,
                    Message = "An error occurred while retrieving public holidays"
                });
            }
        }

        /// <summary>
        /// Create a new public holiday
        /// </summary>
        [HttpPost("holidays")]
        public async Task<ActionResult<ApiResponseDTO<PublicHolidayDTO>>> CreatePublicHoliday(
            [FromBody] PublicHolidayCreateDTO dto)
        {
            try
            {
                // This explicit check returns the envelope-shaped 400. The [ApiController]
                // automatic response normally rejects an invalid body first, so this branch
                // matters mainly when that automatic filter is turned off.
                if (!ModelState.IsValid)
                {
                    return BadRequest(new ApiResponseDTO<PublicHolidayDTO>
                    {
                        Success = false,
                        Message = "Invalid public holiday data"
                    });
                }

                // The service call runs only after validation has passed, so invalid data never
                // reaches it.
                var holiday = await _attendanceService.CreatePublicHolidayAsync(dto);

                // CreatedAtAction answers 201 and adds a Location header that points to the
                // GetPublicHolidays route with the new holiday's AcademicYear as the academicYear
                // query value. The header therefore links to the year's list, not to the single
                // created record.
                return CreatedAtAction(nameof(GetPublicHolidays), new { academicYear = dto.AcademicYear }, new ApiResponseDTO<PublicHolidayDTO>
                {
                    Success = true,
                    Data = holiday,
                    Message = "Public holiday created successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating public holiday");
                return StatusCode(500, new ApiResponseDTO<PublicHolidayDTO>
                {
                    Success = false,
                    Message = "An error occurred while creating public holiday"
                });
            }
        }

        /// <summary>
        /// Update an existing public holiday
        /// </summary>
        [HttpPut("holidays/{holidayId}")]
        public async Task<ActionResult<ApiResponseDTO<PublicHolidayDTO>>> UpdatePublicHoliday(
            int holidayId,
            [FromBody] PublicHolidayCreateDTO dto)
        {
            try
            {
                // There is no explicit ModelState check here, so validation rests on the
                // [ApiController] automatic 400. The route segment holidayId binds to the int
                // parameter, and a non-numeric segment fails binding.
                var holiday = await _attendanceService.UpdatePublicHolidayAsync(holidayId, dto);

                // A null return from the service is treated as "no holiday with this id" and
                // mapped to 404. Any other failure has to surface as an exception to reach the 500
                // path.
                if (holiday == null)
                {
                    return NotFound(new ApiResponseDTO<PublicHolidayDTO>
                    {
                        Success = false,
                        Message = $"Public holiday with ID {holidayId} not found"
                    });
                }

                return Ok(new ApiResponseDTO<PublicHolidayDTO>
                {
                    Success = true,
                    Data = holiday,
                    Message = "Public holiday updated successfully"
                });
            }
            catch (Exception ex)
            {
                // The {HolidayId} placeholder makes the id a structured log property instead of
                // plain text, so failed updates can be filtered by id in the logs.
                _logger.LogError(ex, "Error updating public holiday: {HolidayId}", holidayId);
                return StatusCode(500, new ApiResponseDTO<PublicHolidayDTO>
                {
                    Success = false,
                    Message = "An error occurred while updating public holiday"
                });
            }
        }

        /// <summary>
        /// Delete a public holiday
        /// </summary>
        [HttpDelete("holidays/{holidayId}")]
        public async Task<ActionResult<ApiResponseDTO<bool>>> DeletePublicHoliday(int holidayId)
        {
            try
            {
                // The service reports the outcome only as a bool, so this action cannot tell a
                // missing id from any other failed delete.
                var result = await _attendanceService.DeletePublicHolidayAsync(holidayId);

                // A false result still returns HTTP 200, with Success and Data both false and the
                // failure message. Clients must check Success rather than the status code to
                // detect a delete that did nothing.
                return Ok(new ApiResponseDTO<bool>
                {
                    Success = result,
                    Data = result,
                    Message = result ? "Public holiday deleted successfully" : "Failed to delete public holiday"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting public holiday: {HolidayId}", holidayId);
                return StatusCode(500, new ApiResponseDTO<bool>
                {
                    Success = false,
                    Message = "An error occurred while deleting public holiday"
                });
            }
        }

        /// <summary>
        /// Get school activities for an academic year
        /// </summary>
        [HttpGet("activities")]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<SchoolActivityDTO>>>> GetSchoolActivities(
            [FromQuery] string? academicYear)
        {
            try
            {
                // The same pattern as GetPublicHolidays: an omitted academicYear is passed as null
                // and the service chooses the scope.
                var activities = await _attendanceService.GetSchoolActivitiesAsync(academicYear);

                return Ok(new ApiResponseDTO<IEnumerable<SchoolActivityDTO>>
                {
                    Success = true,
                    Data = activities,
                    Message = "School activities retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting school activities");
                return StatusCode(500, new ApiResponseDTO<IEnumerable<SchoolActivityDTO>>
                {
                    Success = false,
                    Message = "An error occurred while retrieving school activities"
                });
            }
        }

        /// <summary>
        /// Create a new school activity
        /// </summary>
        [HttpPost("activities")]
        public async Task<ActionResult<ApiResponseDTO<SchoolActivityDTO>>> CreateSchoolActivity(
            [FromBody] SchoolActivityCreateDTO dto)
        {
            try
            {
                // This mirrors the holiday create check. The envelope-shaped 400 appears here only
                // if the automatic validation response has not already answered the request.
                if (!ModelState.IsValid)
                {
                    return BadRequest(new ApiResponseDTO<SchoolActivityDTO>
                    {
                        Success = false,
                        Message = "Invalid school activity data"
                    });
                }

                var activity = await _attendanceService.CreateSchoolActivityAsync(dto);

                // Location points to the GetSchoolActivities list filtered by the new activity's
                // AcademicYear, not to the created activity itself.
                return CreatedAtAction(nameof(GetSchoolActivities), new { academicYear = dto.AcademicYear }, new ApiResponseDTO<SchoolActivityDTO>
                {
                    Success = true,
                    Data = activity,
                    Message = "School activity created successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating school activity");
                return StatusCode(500, new ApiResponseDTO<SchoolActivityDTO>
                {
                    Success = false,
                    Message = "An error occurred while creating school activity"
                });
            }
        }

        /// <summary>
        /// Update an existing school activity
        /// </summary>
        [HttpPut("activities/{activityId}")]
        public async Task<ActionResult<ApiResponseDTO<SchoolActivityDTO>>> UpdateSchoolActivity(
            int activityId,
            [FromBody] SchoolActivityCreateDTO dto)
        {
            try
            {
                // Update reuses SchoolActivityCreateDTO for the body, so the update and create
                // payloads have the same shape. The id comes only from the route.
                var activity = await _attendanceService.UpdateSchoolActivityAsync(activityId, dto);

                // A null return from the service maps to 404, in the same way as the holiday
                // update.
                if (activity == null)
                {
                    return NotFound(new ApiResponseDTO<SchoolActivityDTO>
                    {
                        Success = false,
                        Message = $"School activity with ID {activityId} not found"
                    });
                }

                return Ok(new ApiResponseDTO<SchoolActivityDTO>
                {
                    Success = true,
                    Data = activity,
                    Message = "School activity updated successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating school activity: {ActivityId}", activityId);
                return StatusCode(500, new ApiResponseDTO<SchoolActivityDTO>
                {
                    Success = false,
                    Message = "An error occurred while updating school activity"
                });
            }
        }

        /// <summary>
        /// Delete a school activity
        /// </summary>
        [HttpDelete("activities/{activityId}")]
        public async Task<ActionResult<ApiResponseDTO<bool>>> DeleteSchoolActivity(int activityId)
        {
            try
            {
                // As with holidays, the service returns only a bool, so a missing activity and a
                // refused delete look the same to the caller.
                var result = await _attendanceService.DeleteSchoolActivityAsync(activityId);

                // A false result still gives HTTP 200 with Success=false, so clients must read
                // Success, not the status code.
                return Ok(new ApiResponseDTO<bool>
                {
                    Success = result,
                    Data = result,
                    Message = result ? "School activity deleted successfully" : "Failed to delete school activity"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting school activity: {ActivityId}", activityId);
                return StatusCode(500, new ApiResponseDTO<bool>
                {
                    Success = false,
                    Message = "An error occurred while deleting school activity"
                });
            }
        }

        /// <summary>
        /// Get attendance records for a specific student
        /// </summary>
        [HttpGet("student/{studentNumber}/attendance")]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<StudentAttendanceDTO>>>> GetStudentAttendance(
            string studentNumber,
            [FromQuery] string academicYear,
            [FromQuery] string term)
        {
            try
            {
                // studentNumber is a route segment, and academicYear and term are query values. A
                // request therefore looks like
                // api/Attendance/student/{number}/attendance?academicYear=...&term=....
                var attendance = await _attendanceService.GetStudentAttendanceByStudentAsync(studentNumber, academicYear, term);

                return Ok(new ApiResponseDTO<IEnumerable<StudentAttendanceDTO>>
                {
                    Success = true,
                    Data = attendance,
                    Message = "Student attendance retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting student attendance");
                return StatusCode(500, new ApiResponseDTO<IEnumerable<StudentAttendanceDTO>>
                {
                    Success = false,
                    Message = "An error occurred while retrieving student attendance"
                });
            }
        }

        /// <summary>
        /// Daily Attendance Report
        /// </summary>
        [HttpGet("report/daily")]
        public async Task<ActionResult<ApiResponseDTO<List<DailyAttendanceReportDTO>>>> GetDailyAttendanceReport(
            [FromQuery] string academicYear,
            [FromQuery] string term,
            [FromQuery] string className,
            [FromQuery] string? stream,
            [FromQuery] DateTime attendanceDate,
            [FromQuery] int? sessionId = null)
        {
            try
            {
                // className is non-nullable here, unlike in the summary and stats actions, so it
                // is expected on every request. sessionId defaults to null when omitted, and that
                // null is forwarded to the service as is.
                var report = await _attendanceService.GetDailyAttendanceReportAsync(
                    academicYear, term, className, stream, attendanceDate, sessionId);

                return Ok(new ApiResponseDTO<List<DailyAttendanceReportDTO>>
                {
                    Success = true,
                    Data = report,
                    Message = "Daily attendance report retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting daily attendance report");
                return StatusCode(500, new ApiResponseDTO<List<DailyAttendanceReportDTO>>
                {
                    Success = false,
                    Message = "An error occurred while retrieving daily attendance report"
                });
            }
        }

        /// <summary>
        /// Weekly Attendance Report
        /// </summary>
        [HttpGet("report/weekly")]
        public async Task<ActionResult<ApiResponseDTO<List<WeeklyAttendanceReportDTO>>>> GetWeeklyAttendanceReport(
            [FromQuery] string academicYear,
            [FromQuery] string term,
            [FromQuery] string className,
            [FromQuery] string? stream,
            [FromQuery] DateTime dateInWeek)
        {
            try
            {
                // dateInWeek can be any date and is passed unchanged. Which days make up the
                // reported week is decided inside GetWeeklyAttendanceReportAsync.
                var report = await _attendanceService.GetWeeklyAttendanceReportAsync(
                    academicYear, term, className, stream, dateInWeek);

                return Ok(new ApiResponseDTO<List<WeeklyAttendanceReportDTO>>
                {
                    Success = true,
                    Data = report,
                    Message = "Weekly attendance report retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting weekly attendance report");
                return StatusCode(500, new ApiResponseDTO<List<WeeklyAttendanceReportDTO>>
                {
                    Success = false,
                    Message = "An error occurred while retrieving weekly attendance report"
                });
            }
        }


        /// <summary>
        /// Returns the weekly report together with its summaries. The result is typed as object
        /// because the payload is an anonymous type built from four separate result parts.
        /// </summary>
        [HttpGet("report/weekly-full")]
        public async Task<ActionResult<ApiResponseDTO<object>>> GetWeeklyAttendanceReportFull(
    [FromQuery] string academicYear,
    [FromQuery] string term,
    [FromQuery] string className,
    [FromQuery] string? stream,
    [FromQuery] DateTime dateInWeek)
        {
            try
            {
                // The service returns a four-element tuple, and deconstruction names each part by
                // position. If the service changes the order of its tuple elements, the properties
                // below will silently swap contents.
                var (dailyRecords, studentSummaries, dailySummaries, overallSummary) =
                    await _attendanceService.GetWeeklyAttendanceReportWithSummaryAsync(
                        academicYear, term, className, stream, dateInWeek);

                // The anonymous object's property names become the JSON keys under Data. With
                // ASP.NET Core's default System.Text.Json settings they serialize in camelCase,
                // for example dailyRecords. Unlike most other actions, this one sets Timestamp
                // explicitly on both the success and error envelopes.
                return Ok(new ApiResponseDTO<object>
                {
                    Success = true,
                    Data = new
                    {
                        DailyRecords = dailyRecords,
                        StudentSummaries = studentSummaries,
                        DailySummaries = dailySummaries,
                        OverallSummary = overallSummary
                    },
                    Message = "Weekly attendance report retrieved successfully",
                    Timestamp = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting weekly attendance report with summary");
                // The error envelope keeps the same shape and Timestamp but leaves Data unset, so
                // clients must check Success before reading the four parts.
                return StatusCode(500, new ApiResponseDTO<object>
                {
                    Success = false,
                    Message = "An error occurred while retrieving weekly attendance report",
                    Timestamp = DateTime.UtcNow
                });
            }
        }



        /// <summary>
        /// Monthly Attendance Report
        /// </summary>
        [HttpGet("report/monthly")]
        public async Task<ActionResult<ApiResponseDTO<List<MonthlyAttendanceReportDTO>>>> GetMonthlyAttendanceReport(
            [FromQuery] string academicYear,
            [FromQuery] string term,
            [FromQuery] string className,
            [FromQuery] string? stream,
            [FromQuery] DateTime dateInMonth)
        {
            try
            {
                // dateInMonth can be any date and is forwarded as is. Which calendar month it
                // selects, and how that month relates to term, is left to the service.
                var report = await _attendanceService.GetMonthlyAttendanceReportAsync(
                    academicYear, term, className, stream, dateInMonth);

                return Ok(new ApiResponseDTO<List<MonthlyAttendanceReportDTO>>
                {
                    Success = true,
                    Data = report,
                    Message = "Monthly attendance report retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting monthly attendance report");
                return StatusCode(500, new ApiResponseDTO<List<MonthlyAttendanceReportDTO>>
                {
                    Success = false,
                    Message = "An error occurred while retrieving monthly attendance report"
                });
            }
        }

        /// <summary>
        /// Monthly Attendance Summary
        /// </summary>
        [HttpGet("report/monthly/summary")]
        public async Task<ActionResult<ApiResponseDTO<List<MonthlyAttendanceSummaryDTO>>>> GetMonthlyAttendanceSummary(
    [FromQuery] string academicYear,
    [FromQuery] string term,
    [FromQuery] string className,
    [FromQuery] string? stream,
    [FromQuery] DateTime dateInMonth)
        {
            try
            {
                // This takes the same inputs as the monthly report above but calls the summary
                // method, so both endpoints can be requested with identical query strings and
                // return different shapes.
                var report = await _attendanceService.GetMonthlyAttendanceSummaryAsync(
                    academicYear, term, className, stream, dateInMonth);

                return Ok(new ApiResponseDTO<List<MonthlyAttendanceSummaryDTO>>
                {
                    Success = true,
                    Data = report,
                    Message = "Monthly attendance summary retrieved successfully"
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting monthly attendance summary");
                return StatusCode(500, new ApiResponseDTO<List<MonthlyAttendanceSummaryDTO>>
                {
                    Success = false,
                    Message = "An error occurred while retrieving monthly attendance summary"
                });
            }
        }


    }
}
