namespace LanvoVik.DTOs.Attendance;

/// <summary>
/// One student row of the daily session response.
/// </summary>
public class DailySessionStudentDTO
{
    public string StudentNumber { get; set; } = "";
}
