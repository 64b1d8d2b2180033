/*
 * The asynchronous contract for attendance registers, session saving, summaries, calendars,
 * holidays, school activities, per-student history, statistics and daily, weekly and monthly
 * reports. Most queries share the academic year, term, class and stream arguments. Reports are
 * anchored on one date: the exact day, any day in the week, or any day in the month.
 */
using LanvoVik.DTOs.Attendance;
using LanvoVik.DTOs.Master;

namespace LanvoVik.Repositories.Attendance
{
    public interface IAttendanceRepository
    {
        /// <summary>
        /// Every argument except academic year, term and category is nullable, so those filters are
        /// optional here. The session number is a nullable string, while the session repository
        /// keys sessions by int.
        /// </summary>
        Task<PagedResult<AttendanceDTO>> LoadAttendanceRegister(
            string academicYear,
            string term,
            string? className,
            string? stream,
            string? section,
            string category,
            DateTime? attendanceDate,
            string? sessionNo,
            string? studentNumber
        );

        /// <summary>
        /// A whole session is saved in one bulk DTO, and the call returns no result.
        /// </summary>
        Task SaveBulkSessionAsync(BulkSessionSaveDTO dto);

        // Current Session
        Task<AttendanceSessionDTO> GetCurrentSessionAsync();

        // Daily Summary
        Task<DailySummaryDTO> GetDailySummaryAsync(
            string academicYear,
            string term,
            string className,
            string stream,
            DateTime attendanceDate
        );

        // Attendance Calendar
        Task<IEnumerable<AttendanceCalendarDTO>> GetAttendanceCalendarAsync(
            string academicYear,
            string term,
            string className,
            string stream,
            int month,
            int year
        );

        // Dashboard
        Task<DashboardSummaryDTO> GetDashboardSummaryAsync(
            string academicYear,
            string term
        );

        // Public Holidays
        Task<IEnumerable<PublicHolidayDTO>> GetPublicHolidaysAsync(string academicYear);
        /// <summary>
        /// Create and update share PublicHolidayCreateDTO, and both return the resulting
        /// PublicHolidayDTO.
        /// </summary>
        Task<PublicHolidayDTO> CreatePublicHolidayAsync(PublicHolidayCreateDTO dto);
        Task<PublicHolidayDTO> UpdatePublicHolidayAsync(int holidayId, PublicHolidayCreateDTO dto);
        Task<bool> DeletePublicHolidayAsync(int holidayId);

        // School Activities
        Task<IEnumerable<SchoolActivityDTO>> GetSchoolActivitiesAsync(string academicYear);
        /// <summary>
        /// School activities use the same shape as holidays: one create DTO for both create and
        /// update, keyed by an int activity id.
        /// </summary>
        Task<SchoolActivityDTO> CreateSchoolActivityAsync(SchoolActivityCreateDTO dto);
        Task<SchoolActivityDTO> UpdateSchoolActivityAsync(int activityId, SchoolActivityCreateDTO dto);
        Task<bool> DeleteSchoolActivityAsync(int activityId);

        // STUDENT_ATTENDANCE
        Task<IEnumerable<StudentAttendanceDTO>> GetStudentAttendanceByStudentAsync(
            string studentNumber,
            string academicYear,
            string term
        );

        /// <summary>
        /// These statistics are grouped by academic year, term, class and stream, and return a list
        /// of records.
        /// </summary>
        Task<IEnumerable<AttendanceStatsDTO>> GetAttendanceStatsAsync(
            string academicYear,
            string term,
            string className,
            string stream
        );

        /// <summary>
        /// The monthly trend takes only an academic year and a student number, with no term
        /// argument.
        /// </summary>
        Task<IEnumerable<MonthlyTrendDTO>> GetMonthlyTrendAsync(
            string academicYear,
            string studentNumber
        );

        /// <summary>
        /// The session id is a nullable int, so the report can be asked for without naming a
        /// session.
        /// </summary>
        Task<List<DailyAttendanceReportDTO>> GetDailyAttendanceReportAsync(
            string academicYear,
            string term,
            string className,
            string stream,
            DateTime attendanceDate,
            int? sessionId
        );

        /// <summary>
        /// A DateTime anywhere in the week selects that week's report.
        /// </summary>
        Task<List<WeeklyAttendanceReportDTO>> GetWeeklyAttendanceReportAsync(
            string academicYear,
            string term,
            string className,
            string stream,
            DateTime dateInWeek
        );

        /// <summary>
        /// One call returns a named tuple holding the weekly rows, per-student summaries, per-day
        /// summaries and one overall summary, so callers get all four parts from a single request.
        /// </summary>
        Task<(List<WeeklyAttendanceReportDTO> Data,
              List<WeeklyStudentSummaryDTO> StudentSummary,
              List<WeeklyDailySummaryDTO> DailySummary,
              WeeklyOverallSummaryDTO OverallSummary)>
        GetWeeklyAttendanceReportWithSummaryAsync(
            string academicYear,
            string term,
            string className,
            string stream,
            DateTime dateInWeek
        );

        /// <summary>
        /// Detailed monthly rows come from this call, and totals come from the summary call below,
        /// which takes the same arguments.
        /// </summary>
        Task<List<MonthlyAttendanceReportDTO>> GetMonthlyAttendanceReportAsync(
            string academicYear,
            string term,
            string className,
            string stream,
            DateTime dateInMonth
        );

        Task<List<MonthlyAttendanceSummaryDTO>> GetMonthlyAttendanceSummaryAsync(
            string academicYear,
            string term,
            string className,
            string stream,
            DateTime dateInMonth
        );
    }
}
