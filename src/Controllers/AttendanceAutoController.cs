/*
 * Exposes HTTP endpoints for biometric attendance: listing devices, linking a student to a device
 * user or RFID card, receiving raw scan logs one at a time or in bulk, reading logs for a range of
 * days, and starting attendance processing for a date range. Each action runs light request checks
 * and hands the work to the injected attendance service. It then wraps the outcome in an anonymous
 * envelope with success, message and usually a UTC timestamp. Any exception from the service is
 * logged and turned into a 500 whose body carries the exception message, so callers get the same
 * envelope shape on failure.
 */
using Microsoft.AspNetCore.Mvc;
using LanvoVik.DTOs.Attendance;
using LanvoVik.Services.Attendance;

namespace LanvoVik.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class AttendanceAutoController : ControllerBase
    {
        /// <summary>
        /// All data work goes through this service, and the controller keeps no state of its own
        /// between requests.
        /// </summary>
        private readonly IAttendanceAutoSessionService _service;
        private readonly ILogger<AttendanceAutoController> _logger;

        public AttendanceAutoController(
            IAttendanceAutoSessionService service,
            ILogger<AttendanceAutoController> logger)
        {
            _service = service;
            _logger = logger;
        }

        /// <summary>
        /// Returns the service's device list unchanged under data, with no filtering or reshaping
        /// here.
        /// </summary>
        [HttpGet("devices")]
        public async Task<IActionResult> GetDevices()
        {
            try
            {
                var devices = await _service.GetDevicesAsync();

                return Ok(new
                {
                    success = true,
                    message = "Biometric devices loaded successfully.",
                    data = devices,
                    timestamp = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to load biometric devices.");

                return StatusCode(500, new
                {
                    success = false,
                    message = ex.Message,
                    timestamp = DateTime.UtcNow
                });
            }
        }

        /// <summary>
        /// Saves or updates a student's biometric identity. The choice between insert and update is
        /// left to UpsertStudentBiometricMapAsync.
        /// </summary>
        [HttpPost("student-map")]
        public async Task<IActionResult> UpsertStudentMap(
            [FromBody] StudentBiometricMapRequestDTO dto)
        {
            try
            {
                // IsNullOrWhiteSpace treats a value of only spaces the same as a missing one, so a
                // blank student number gets a 400 before the service is called.
                if (string.IsNullOrWhiteSpace(dto.StudentNumber))
                {
                    return BadRequest(new
                    {
                        success = false,
                        message = "StudentNumber is required.",
                        timestamp = DateTime.UtcNow
                    });
                }

                // At least one identifier must be present. A request with only RFIDUID, only
                // DeviceUserId, or both passes, while one with neither gets a 400.
                if (string.IsNullOrWhiteSpace(dto.DeviceUserId) &&
                    string.IsNullOrWhiteSpace(dto.RFIDUID))
                {
                    return BadRequest(new
                    {
                        success = false,
                        message = "Either DeviceUserId or RFIDUID is required.",
                        timestamp = DateTime.UtcNow
                    });
                }

                await _service.UpsertStudentBiometricMapAsync(dto);

                return Ok(new
                {
                    success = true,
                    message = "Student biometric mapping saved successfully.",
                    timestamp = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to save student biometric mapping.");

                return StatusCode(500, new
                {
                    success = false,
                    message = ex.Message,
                    timestamp = DateTime.UtcNow
                });
            }
        }

        /// <summary>
        /// Takes a single scan record and forwards it only after three field checks pass.
        /// </summary>
        [HttpPost("logs")]
        public async Task<IActionResult> SaveLog(
            [FromBody] BiometricRawLogCreateDTO dto)
        {
            try
            {
                // The checks run in order and each returns at once, so a request with several bad
                // fields reports only the first one. For example, DeviceId 0 with MachineNo 0 gets
                // the DeviceId message. Zero and negative values both count as missing.
                if (dto.DeviceId <= 0)
                {
                    return BadRequest(new
                    {
                        success = false,
                        message = "DeviceId is required."
                    });
                }

                if (dto.MachineNo <= 0)
                {
                    return BadRequest(new
                    {
                        success = false,
                        message = "MachineNo is required."
                    });
                }

                // Compares with the default value of the property's type, which is what it holds
                // when the JSON omits it, so an absent scan time is stopped here rather than
                // reaching the service.
                if (dto.ScanDateTime == default)
                {
                    return BadRequest(new
                    {
                        success = false,
                        message = "ScanDateTime is required."
                    });
                }

                await _service.SaveRawLogAsync(dto);

                return Ok(new
                {
                    success = true,
                    message = "Biometric log saved successfully.",
                    timestamp = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to save biometric raw log.");

                return StatusCode(500, new
                {
                    success = false,
                    message = ex.Message,
                    timestamp = DateTime.UtcNow
                });
            }
        }

        /// <summary>
        /// Unlike SaveLog, the rows here are not checked for DeviceId, MachineNo or ScanDateTime.
        /// The whole list goes to SaveRawLogsAsync in one call.
        /// </summary>
        [HttpPost("logs/bulk")]
        public async Task<IActionResult> SaveBulkLogs(
            [FromBody] List<BiometricRawLogCreateDTO> rows)
        {
            try
            {
                // A null body and an empty array both get a 400, so the service is never called
                // with an empty batch.
                if (rows == null || rows.Count == 0)
                {
                    return BadRequest(new
                    {
                        success = false,
                        message = "No logs supplied.",
                        timestamp = DateTime.UtcNow
                    });
                }

                // The count in the message and in receivedRows is the value the service returns,
                // not rows.Count.
                var insertedCount =
                    await _service.SaveRawLogsAsync(rows);

                return Ok(new
                {
                    success = true,
                    message = $"{insertedCount} biometric logs received successfully.",
                    data = new
                    {
                        receivedRows = insertedCount
                    },
                    timestamp = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to save bulk biometric logs.");

                return StatusCode(500, new
                {
                    success = false,
                    message = ex.Message,
                    timestamp = DateTime.UtcNow
                });
            }
        }

        /// <summary>
        /// Both bounds are whole days, and either may be left out.
        /// </summary>
        [HttpGet("logs")]
        public async Task<IActionResult> GetLogs(
            [FromQuery] DateTime? fromDate,
            [FromQuery] DateTime? toDate)
        {
            try
            {
                // .Date drops the time of day, so a fromDate of 14:30 is sent as midnight of that
                // day. A missing bound falls back to today's local date: no query string reads
                // only today, and only a fromDate reads from that day through today. Nothing here
                // checks that from is not after to.
                var from = fromDate?.Date ?? DateTime.Today;
                var to = toDate?.Date ?? DateTime.Today;

                var logs = await _service.GetRawLogsAsync(from, to);

                return Ok(new
                {
                    success = true,
                    message = "Biometric logs loaded successfully.",
                    data = logs,
                    timestamp = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to load biometric logs.");

                return StatusCode(500, new
                {
                    success = false,
                    message = ex.Message,
                    timestamp = DateTime.UtcNow
                });
            }
        }

        /// <summary>
        /// The body's dates go to ProcessAttendanceAsync exactly as sent, with none of the
        /// defaulting or day truncation that GetLogs applies.
        /// </summary>
        [HttpPost("process")]
        public async Task<IActionResult> Process(
            [FromBody] BiometricProcessRequestDTO dto)
        {
            try
            {
                await _service.ProcessAttendanceAsync(
                    dto.FromDate,
                    dto.ToDate);

                return Ok(new
                {
                    success = true,
                    message = "Biometric attendance processed successfully.",
                    timestamp = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to process biometric attendance.");

                return StatusCode(500, new
                {
                    success = false,
                    message = ex.Message,
                    timestamp = DateTime.UtcNow
                });
            }
        }
    }
}
