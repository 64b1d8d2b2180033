namespace LanvoVik.DTOs.Attendance;

/// <summary>
/// Fields of a session to create or update; the session number is assigned by the database.
/// </summary>
public class AttendanceSessionCreateDTO
{
    public string SessionName { get; set; } = "";
    public TimeSpan? StartTime { get; set; }
    public TimeSpan? EndTime { get; set; }
    public bool IsActive { get; set; }
}
