/*
 * One numbered session of the school day, with an optional name, start and end times, and an
 * active flag.
 */
namespace LanvoVik.DTOs.Attendance;

public class AttendanceSessionDTO
{
    public int SessionNo { get; set; }
    public string? SessionName { get; set; }
    public TimeSpan? StartTime { get; set; }
    public TimeSpan? EndTime { get; set; }
    public bool IsActive { get; set; }
}
