/*
 * Weekly grid: the week's dates and one row per student.
 */
namespace LanvoVik.DTOs.Attendance;

public class WeeklyAttendanceResponseDTO
{
    public List<DateTime> WeekDays { get; set; } = new();
    public List<WeeklyAttendanceRowDTO> Students { get; set; } = new();
}
