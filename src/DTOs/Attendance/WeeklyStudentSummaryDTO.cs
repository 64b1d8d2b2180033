/*
 * One student's counts for a week: present, absent, holiday and weekend days, with TotalDays
 * carried as its own count, alongside the student number, names and Stream.
 */
namespace LanvoVik.DTOs.Attendance;

public class WeeklyStudentSummaryDTO
{
    public string StudentNumber { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string OtherName { get; set; } = string.Empty;
    public string Stream { get; set; } = string.Empty;

    public int PresentCount { get; set; }
    public int AbsentCount { get; set; }
    public int HolidayCount { get; set; }
    public int WeekendCount { get; set; }
    public int TotalDays { get; set; }
}
