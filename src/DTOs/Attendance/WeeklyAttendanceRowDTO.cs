namespace LanvoVik.DTOs.Attendance;

/// <summary>
/// One student row of the weekly attendance response.
/// </summary>
public class WeeklyAttendanceRowDTO
{
    public string StudentNumber { get; set; } = "";
}
