namespace LanvoVik.DTOs.Attendance;

/// <summary>
/// Counts by status for one class on one date. The counts are nullable because the SUMs come back
/// NULL when no record matches.
/// </summary>
public class DailySummaryDTO
{
    public string AcademicYear { get; set; } = string.Empty;
    public string Term { get; set; } = string.Empty;
    public string Class { get; set; } = string.Empty;
    public DateTime AttendanceDate { get; set; }
    public int TotalRecords { get; set; }
    public int? PresentCount { get; set; }
    public int? AbsentCount { get; set; }
    public int? LateCount { get; set; }
    public int? ExcusedCount { get; set; }
    public int? HalfDayCount { get; set; }
    public decimal AttendancePercentage { get; set; }
}

/// <summary>
/// Counts by status for one date of a month.
/// </summary>
public class AttendanceCalendarDTO
{
    public DateTime AttendanceDate { get; set; }
    public string DayName { get; set; } = string.Empty;
    public int TotalStudents { get; set; }
    public int PresentCount { get; set; }
    public int AbsentCount { get; set; }
    public int LateCount { get; set; }
    public int ExcusedCount { get; set; }
}

/// <summary>
/// Today's figures for a term. The day counts are nullable because the SUMs come back NULL when
/// the term has no records.
/// </summary>
public class DashboardSummaryDTO
{
    public int TotalStudents { get; set; }
    public int? PresentToday { get; set; }
    public int? AbsentToday { get; set; }
    public int? LateArrivals { get; set; }
    public decimal PresentPercentage { get; set; }
}

/// <summary>
/// One student's attendance record.
/// </summary>
public class StudentAttendanceDTO
{
    public int AttendanceId { get; set; }
    public string AcademicYear { get; set; } = string.Empty;
    public string Term { get; set; } = string.Empty;
    public string Class { get; set; } = string.Empty;
    public string? Stream { get; set; }
    public DateTime AttendanceDate { get; set; }
    /// <summary>
    /// The session number of the record.
    /// </summary>
    public int? Session { get; set; }
    public string Status { get; set; } = string.Empty;
    public TimeSpan? TimeIn { get; set; }
    public TimeSpan? TimeOut { get; set; }
    public string? Remarks { get; set; }
}

/// <summary>
/// Number and share of records with one status.
/// </summary>
public class AttendanceStatsDTO
{
    public string Status { get; set; } = string.Empty;
    public int Count { get; set; }
    public decimal Percentage { get; set; }
}

/// <summary>
/// One student's totals for one month of the academic year.
/// </summary>
public class MonthlyTrendDTO
{
    public int MonthNumber { get; set; }
    public string MonthName { get; set; } = string.Empty;
    public int TotalRecords { get; set; }
    public int PresentCount { get; set; }
    public int AbsentCount { get; set; }
    public decimal AttendancePercentage { get; set; }
}
