/*
 * Exposes attendance sessions under api/attendance/sessions as a thin layer over the session
 * service: list, create, update by session number, deactivate, and fetch the current session. A
 * null or false result from the service becomes a 404, and exceptions are not caught here.
 */
using Microsoft.AspNetCore.Mvc;
using LanvoVik.Services.Attendance;
using LanvoVik.DTOs.Attendance;

namespace LanvoVik.Controllers.Attendance
{
    [ApiController]
    [Route("api/attendance/sessions")]
    public class AttendanceSessionController : ControllerBase
    {
        private readonly IAttendanceSessionService _sessionService;
        private readonly ILogger<AttendanceSessionController> _logger;

        public AttendanceSessionController(IAttendanceSessionService sessionService, ILogger<AttendanceSessionController> logger)
        {
            _sessionService = sessionService;
            _logger = logger;
        }

        [HttpGet]
        public async Task<IActionResult> GetSessions()
        {
            var sessions = await _sessionService.GetAllAsync();
            return Ok(sessions);
        }

        /// <summary>
        /// Under ApiController, this complex dto parameter is bound from the request body without
        /// an explicit FromBody.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> CreateSession(AttendanceSessionCreateDTO dto)
        {
            var session = await _sessionService.CreateAsync(dto);
            return Ok(session);
        }

        [HttpPut("{sessionNo}")]
        public async Task<IActionResult> UpdateSession(int sessionNo, AttendanceSessionCreateDTO dto)
        {
            var session = await _sessionService.UpdateAsync(sessionNo, dto);
            if (session == null)
            {
                return NotFound();
            }
            return Ok(session);
        }

        /// <summary>
        /// HTTP DELETE is mapped to deactivation here. A false result from the service becomes a
        /// 404, and true gives an empty 200.
        /// </summary>
        [HttpDelete("{sessionNo}")]
        public async Task<IActionResult> DeactivateSession(int sessionNo)
        {
            var result = await _sessionService.DeactivateAsync(sessionNo);
            if (!result)
            {
                return NotFound();
            }
            return Ok();
        }

        /// <summary>
        /// A 404 here means the service found no current session, so callers should read it as an
        /// empty answer rather than a bad route.
        /// </summary>
        [HttpGet("current")]
        public async Task<IActionResult> GetCurrentSession()
        {
            var session = await _sessionService.GetCurrentSessionAsync();
            if (session == null)
            {
                return NotFound();
            }
            return Ok(session);
        }
    }
} 
