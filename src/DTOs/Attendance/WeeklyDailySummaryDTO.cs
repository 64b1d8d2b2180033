/*
 * Attendance counts for one day of a weekly summary, with a rate derived each time it is read.
 */
namespace LanvoVik.DTOs.Attendance;

public class WeeklyDailySummaryDTO
{
    public DateTime AttendanceDate { get; set; }
    public string DayName { get; set; } = string.Empty;

    public int PresentCount { get; set; }
    public int AbsentCount { get; set; }
    public int HolidayCount { get; set; }
    public int WeekendCount { get; set; }

    public int TotalStudents { get; set; }

    /// <summary>
    /// Present count as a percentage of all students: 45 of 50 gives 90.0. If TotalStudents is zero
    /// or less, it returns 0 instead of dividing by zero. Absent, holiday and weekend counts do not
    /// enter it.
    /// </summary>
    public double AttendanceRate
    {
        get
        {
            if (TotalStudents <= 0)
                return 0;

            return ((double)PresentCount / TotalStudents) * 100.0;
        }
    }
}
