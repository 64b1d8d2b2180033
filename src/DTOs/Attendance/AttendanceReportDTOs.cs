/*
 * Row shapes for attendance reports: daily, weekly and monthly rows give one student's status on
 * one date, and the monthly summary gives one student's day counts and percentage for a month. All
 * of them share the student number, the three name parts and Stream. The daily row requires a
 * date, while the weekly and monthly rows allow a null date.
 */
namespace LanvoVik.DTOs.Attendance;

public class DailyAttendanceReportDTO
{
    public string StudentNumber { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string OtherName { get; set; } = string.Empty;
    public string Stream { get; set; } = string.Empty;
    public DateTime AttendanceDate { get; set; }
    /// <summary>
    /// Status as text, one value per student and date.
    /// </summary>
    public string AttendanceStatus { get; set; } = string.Empty;
}

public class WeeklyAttendanceReportDTO
{
    public string StudentNumber { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string OtherName { get; set; } = string.Empty;
    public string Stream { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, unlike the date on the daily row.
    /// </summary>
    public DateTime? AttendanceDate { get; set; }
    public string AttendanceStatus { get; set; } = string.Empty;
}

public class MonthlyAttendanceReportDTO
{
    public string StudentNumber { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string OtherName { get; set; } = string.Empty;
    public string Stream { get; set; } = string.Empty;
    /// <summary>
    /// Null when the report row carries no date.
    /// </summary>
    public DateTime? AttendanceDate { get; set; }
    public string AttendanceStatus { get; set; } = string.Empty;
}

/// <summary>
/// One student's day counts for a month.
/// </summary>
public class MonthlyAttendanceSummaryDTO
{
    public string StudentNumber { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string OtherName { get; set; } = string.Empty;
    public string Stream { get; set; } = string.Empty;

    public int PresentDays { get; set; }
    public int AbsentDays { get; set; }
    public int HolidayDays { get; set; }
    public int WeekendDays { get; set; }
    /// <summary>
    /// TotalDays is a separate count as sent; nothing in this class derives it from the other day
    /// counts.
    /// </summary>
    public int TotalDays { get; set; }

    public decimal AttendancePercentage { get; set; }
}
