namespace LanvoVik.DTOs.Attendance;

/// <summary>
/// Whole-week attendance totals, with an overall rate derived each time it is read.
/// </summary>
public class WeeklyOverallSummaryDTO
{
    public int TotalStudents { get; set; }
    public int TotalPresent { get; set; }
    public int TotalAbsent { get; set; }
    public int TotalHoliday { get; set; }
    public int TotalWeekend { get; set; }
    public int TotalRecords { get; set; }
    public int TotalDays { get; set; }

    /// <summary>
    /// Divides present by present plus absent only, so holiday and weekend records don't lower the
    /// rate: 180 present and 20 absent give 90.0. With no present or absent records it returns 0.
    /// </summary>
    public double OverallAttendanceRate
    {
        get
        {
            var denominator = TotalPresent + TotalAbsent;

            if (denominator <= 0)
                return 0;

            return ((double)TotalPresent / denominator) * 100.0;
        }
    }
}
