/*
 * Response for one attendance day, listing the day's sessions by number and name and a row for
 * each student.
 */
namespace LanvoVik.DTOs.Attendance;

public class DailySessionAttendanceResponseDTO
{
    public DateTime AttendanceDate { get; set; }
    public List<SessionInfoDTO> Sessions { get; set; } = new();
    public List<DailySessionStudentDTO> Students { get; set; } = new();
}

public class SessionInfoDTO
{
    public int SessionNo { get; set; }
    public string? SessionName { get; set; }
}

/// <summary>
/// Pairs a student number with an optional status; the bulk session save sends a list of these.
/// </summary>
public class StudentSessionAttendanceDTO
{
    public string StudentNumber { get; set; } = "";
    public string? Status { get; set; }
}
