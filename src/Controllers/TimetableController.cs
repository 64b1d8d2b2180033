/*
 * Exposes timetable operations as thin actions that hand each service call to Execute. Execute
 * returns 200 on success and turns exceptions into status codes with one error body built by
 * Failure. Rooms are created and updated through the same service method, told apart by whether
 * RoomId is set. Teacher-week saving and validating also share one service method.
 */
using Microsoft.AspNetCore.Mvc;
using LanvoVik.DTOs.Staff.Timetable;
using LanvoVik.Services.Staff.Timetable;

namespace LanvoVik.Controllers;

[ApiController]
[Route("api/timetable")]
public sealed class TimetableController(ITimetableService service, ILogger<TimetableController> logger) : ControllerBase
{
    /// <summary>
    /// With [ApiController], the Required attributes make a request missing academicYear or term
    /// fail model validation and return 400 before the action body runs.
    /// </summary>
    [HttpGet("term-weeks")]
    public Task<IActionResult> GetTermWeeks([FromQuery] [ System.ComponentModel.DataAnnotations.Required] string academicYear, [FromQuery] [ System.ComponentModel.DataAnnotations.Required] string term, CancellationToken cancellationToken)
    {
        return Execute(() => service.GetTermWeeksAsync(academicYear, term, cancellationToken));
    }

    [HttpGet("settings")]
    public Task<IActionResult> GetSettings([FromQuery] [ System.ComponentModel.DataAnnotations.Required] string academicYear, [FromQuery] [ System.ComponentModel.DataAnnotations.Required] string term, [FromQuery] string schoolLevel = "SECONDARY", CancellationToken cancellationToken = default)
    {
        return Execute(() => service.GetSettingsAsync(academicYear, term, schoolLevel, cancellationToken));
    }

    [HttpPut("settings")]
    public Task<IActionResult> SaveSettings([FromBody] TimetableSettingsSaveDTO request, CancellationToken cancellationToken)
    {
        return Execute(() => service.SaveSettingsAsync(request, cancellationToken));
    }

    [HttpGet("rooms")]
    public Task<IActionResult> GetRooms([FromQuery] bool activeOnly = true, CancellationToken cancellationToken = default)
    {
        return Execute(() => service.GetRoomsAsync(activeOnly, cancellationToken));
    }

    [HttpPost("rooms")]
    public Task<IActionResult> CreateRoom([FromBody] TimetableRoomSaveDTO request, CancellationToken cancellationToken)
    {
        // Creation requires RoomId to be null because SaveRoomAsync is shared with UpdateRoom,
        // which always sets it. A body with RoomId 5 here gets 400 in the Failure shape.
        if (request.RoomId.HasValue)
        {
            return Task.FromResult<IActionResult>(BadRequest(Failure("RoomId must be null when creating a room.")));
        }

        return Execute(() => service.SaveRoomAsync(request, cancellationToken));
    }

    /// <summary>
    /// The min(1) constraint means a path such as rooms/0 matches no route and never reaches this
    /// action.
    /// </summary>
    [HttpPut("rooms/{roomId:int:min(1)}")]
    public Task<IActionResult> UpdateRoom(int roomId, [FromBody] TimetableRoomSaveDTO request, CancellationToken cancellationToken)
    {
        // The route id replaces any RoomId in the body, so PUT rooms/7 with RoomId 3 saves room 7.
        request.RoomId = roomId;
        return Execute(() => service.SaveRoomAsync(request, cancellationToken));
    }

    /// <summary>
    /// Range(1, int.MaxValue) makes a staffTermlyId of 0 or below fail validation with an automatic
    /// 400.
    /// </summary>
    [HttpGet("teacher-week")]
    public Task<IActionResult> GetTeacherWeek([FromQuery] [ System.ComponentModel.DataAnnotations.Range(1, int.MaxValue)] int staffTermlyId, [FromQuery] DateOnly weekStart, CancellationToken cancellationToken)
    {
        return Execute(() => service.GetTeacherWeekAsync(staffTermlyId, weekStart, cancellationToken));
    }

    [HttpPut("teacher-week")]
    public Task<IActionResult> SaveTeacherWeek([FromBody] TeacherWeekSaveDTO request, CancellationToken cancellationToken)
    {
        return Execute(() => service.SaveTeacherWeekAsync(request, GetUsername(), false, cancellationToken));
    }

    [HttpPost("validate")]
    public Task<IActionResult> ValidateTeacherWeek([FromBody] TeacherWeekSaveDTO request, CancellationToken cancellationToken)
    {
        // Makes the same service call as SaveTeacherWeek, except that the boolean argument is
        // true.
        return Execute(() => service.SaveTeacherWeekAsync(request, GetUsername(), true, cancellationToken));
    }

    [HttpGet("allocation-progress")]
    public Task<IActionResult> GetAllocationProgress([FromQuery] [ System.ComponentModel.DataAnnotations.Range(1, int.MaxValue)] int staffTermlyId, [FromQuery] DateOnly weekStart, CancellationToken cancellationToken)
    {
        return Execute(() => service.GetAllocationProgressAsync(staffTermlyId, weekStart, cancellationToken));
    }

    [HttpGet("week-blocks")]
    public Task<IActionResult> GetWeekBlocks([FromQuery] [ System.ComponentModel.DataAnnotations.Range(1, int.MaxValue)] int staffTermlyId, [FromQuery] DateOnly weekStart, CancellationToken cancellationToken)
    {
        return Execute(() => service.GetWeekBlocksAsync(staffTermlyId, weekStart, cancellationToken));
    }

    [HttpPost("unavailability")]
    public Task<IActionResult> AddUnavailable([FromBody] TeacherUnavailableSaveDTO request, CancellationToken cancellationToken)
    {
        return Execute(() => service.AddUnavailableAsync(request, GetUsername(), cancellationToken));
    }

    [HttpDelete("unavailability/{unavailableId:int:min(1)}")]
    public Task<IActionResult> RemoveUnavailable(int unavailableId, [FromQuery] [ System.ComponentModel.DataAnnotations.Range(1, int.MaxValue)] int staffTermlyId, CancellationToken cancellationToken)
    {
        return Execute(() => service.RemoveUnavailableAsync(unavailableId, staffTermlyId, cancellationToken));
    }

    [HttpGet("class-week")]
    public Task<IActionResult> GetClassWeek([FromQuery] [ System.ComponentModel.DataAnnotations.Required] string academicYear, [FromQuery] [ System.ComponentModel.DataAnnotations.Required] string term, [FromQuery] DateOnly weekStart, [FromQuery] [ System.ComponentModel.DataAnnotations.Required] string className, [FromQuery] string stream = null, [FromQuery] string category = null, [FromQuery] string section = null, CancellationToken cancellationToken = default)
    {
        return Execute(() => service.GetClassWeekAsync(academicYear, term, weekStart, className, stream, category, section, cancellationToken));
    }

    /// <summary>
    /// SaveTeacherWeek, ValidateTeacherWeek and AddUnavailable pass this constant as the username.
    /// </summary>
    private string GetUsername()
    {
        return "SYSTEM";
    }

    /// <summary>
    /// The service call arrives as a delegate, so it starts inside the try block. An exception
    /// thrown before the task exists is mapped the same way as one raised while awaiting it.
    /// </summary>
    private async Task<IActionResult> Execute(Func<Task<object>> action)
    {
        try
        {
            var result = await action();
            return Ok(result);
        }
        catch (ArgumentException ex)
        {
            // ArgumentNullException and ArgumentOutOfRangeException derive from ArgumentException,
            // so they also map to 400.
            return BadRequest(Failure(ex.Message));
        }
        catch (InvalidOperationException ex)
        {
            // Maps to 409 Conflict. Subclasses such as ObjectDisposedException take this branch
            // too.
            return Conflict(Failure(ex.Message));
        }
        catch (Exception ex)
        {
            // Anything else, including an OperationCanceledException from a cancelled request, is
            // logged and returned as 500 with the exception message.
            logger.LogError(ex, "Timetable request failed");
            return StatusCode(500, Failure(ex.Message));
        }
    }

    /// <summary>
    /// Builds the error body for every failure path here. success and authenticated are false, data
    /// is null, errors repeats the message as a one-element array, and code stays null because no
    /// caller here supplies one.
    /// </summary>
    private static object Failure(string message, int? code = null)
    {
        return new
        {
            success = false,
            authenticated = false,
            message,
            data = (object)null,
            errors = new[] { message },
            code
        };
    }
}
