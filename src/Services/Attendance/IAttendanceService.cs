/*
 * Declares the attendance module contract. It covers register loading and bulk session saving;
 * daily, calendar and dashboard summaries; public holiday and school activity maintenance;
 * per-student analytics; and daily, weekly and monthly reports. Most reads are scoped by academic
 * year, term and class, with stream passed as a nullable string.
 */
using LanvoVik.DTOs.Attendance;

namespace LanvoVik.Services.Attendance;

public interface IAttendanceService
{
    /// <summary>
    /// Returns a paged result type from the Master DTO namespace. Every filter after className is
    /// nullable, including date, session and student number.
    /// </summary>
    Task<LanvoVik.DTOs.Master.PagedResult<AttendanceDTO>> LoadAttendanceRegisterAsync(
        string academicYear, string term, string className, string? stream, string? section,
        string? category, DateTime? attendanceDate, string? sessionNo, string? studentNumber);
    /// <summary>
    /// Takes no arguments, so the session info depends on nothing the caller passes.
    /// </summary>
    Task<ServerSessionInfoDTO> GetServerSessionInfoAsync();
    Task SaveBulkSessionAsync(BulkSessionSaveDTO dto);
    Task<DailySummaryDTO> GetDailySummaryAsync(string academicYear, string term, string className, string? stream, DateTime attendanceDate);
    /// <summary>
    /// The month and year are passed as separate integers rather than as a date.
    /// </summary>
    Task<IEnumerable<AttendanceCalendarDTO>> GetAttendanceCalendarAsync(string academicYear, string term, string className, string? stream, int month, int year);
    Task<DashboardSummaryDTO> GetDashboardSummaryAsync(string academicYear, string term);

    // Public Holiday Management
    Task<IEnumerable<PublicHolidayDTO>> GetPublicHolidaysAsync(string academicYear);
    /// <summary>
    /// Create returns the created DTO and delete returns a bool; school activities follow the same
    /// pattern.
    /// </summary>
    Task<PublicHolidayDTO> CreatePublicHolidayAsync(PublicHolidayCreateDTO dto);
    Task<PublicHolidayDTO> UpdatePublicHolidayAsync(int holidayId, PublicHolidayCreateDTO dto);
    Task<bool> DeletePublicHolidayAsync(int holidayId);
    
    // School Activity Management
    Task<IEnumerable<SchoolActivityDTO>> GetSchoolActivitiesAsync(string academicYear);
    Task<SchoolActivityDTO> CreateSchoolActivityAsync(SchoolActivityCreateDTO dto);
    Task<SchoolActivityDTO> UpdateSchoolActivityAsync(int activityId, SchoolActivityCreateDTO dto);
    Task<bool> DeleteSchoolActivityAsync(int activityId);
    
    // Student attendance summary and analytics
    Task<IEnumerable<StudentAttendanceDTO>> GetStudentAttendanceByStudentAsync(string studentNumber, string academicYear, string term);
    /// <summary>
    /// Stats are per class and optional stream within a year and term, while GetMonthlyTrendAsync
    /// is per student across a whole academic year with no term.
    /// </summary>
    Task<IEnumerable<AttendanceStatsDTO>> GetAttendanceStatsAsync(string academicYear, string term, string className, string? stream);
    Task<IEnumerable<MonthlyTrendDTO>> GetMonthlyTrendAsync(string academicYear, string studentNumber);

    // Attendance Reports
    Task<List<DailyAttendanceReportDTO>> GetDailyAttendanceReportAsync(
        string academicYear, string term, string className, string? stream, DateTime attendanceDate, int? sessionId);
    /// <summary>
    /// Takes any date inside the wanted week rather than explicit start and end dates; the monthly
    /// calls likewise take a date within the month.
    /// </summary>
    Task<List<WeeklyAttendanceReportDTO>> GetWeeklyAttendanceReportAsync(
        string academicYear, string term, string className, string? stream, DateTime dateInWeek);
    Task<List<MonthlyAttendanceReportDTO>> GetMonthlyAttendanceReportAsync(
        string academicYear, string term, string className, string? stream, DateTime dateInMonth);
    /// <summary>
    /// Has the same parameters as GetMonthlyAttendanceReportAsync but returns summary rows instead
    /// of report rows.
    /// </summary>
    Task<List<MonthlyAttendanceSummaryDTO>> GetMonthlyAttendanceSummaryAsync(
        string academicYear, string term, string className, string? stream, DateTime dateInMonth);

    // Weekly Attendance Report with Summaries
    Task<(List<WeeklyAttendanceReportDTO> WeeklyPerformance, List<WeeklyStudentSummaryDTO> StudentSummaries, List<WeeklyDailySummaryDTO> DailySummaries, WeeklyOverallSummaryDTO OverallSummary)> GetWeeklyAttendanceReportWithSummaryAsync(
        string academicYear, string term, string className, string? stream, DateTime dateInWeek);
}
