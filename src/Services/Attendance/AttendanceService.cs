/*
 * Serves attendance registers, bulk session saves, summaries, calendars, public holidays, school
 * activities, per-student histories and daily, weekly and monthly reports. Most calls write an
 * information log with their key arguments and then forward to IAttendanceRepository.
 * GetServerSessionInfoAsync is the one method that combines sources: it reads the server clock and
 * asks IAttendanceSessionService for the current session. No argument is validated or changed
 * here, so repository exceptions reach callers unchanged.
 */
using LanvoVik.DTOs.Attendance;
using LanvoVik.DTOs.Master;
using LanvoVik.Repositories.Attendance;

namespace LanvoVik.Services.Attendance
{
    public class AttendanceService : IAttendanceService
    {
        private readonly IAttendanceRepository _repository;
        private readonly ILogger<AttendanceService> _logger;

        /// <summary>
        /// Used only to find the current session in GetServerSessionInfoAsync.
        /// </summary>
        private readonly IAttendanceSessionService _sessionService;
        public AttendanceService(IAttendanceRepository repository, IAttendanceSessionService sessionService, ILogger<AttendanceService> logger)
        {
            _repository = repository;
            _sessionService = sessionService;
            _logger = logger;


        }
        /// <summary>
        /// Unlike most methods here, this one writes no log. The nullable filters are forwarded as
        /// null when absent, with no defaults filled in.
        /// </summary>
        public async Task<PagedResult<AttendanceDTO>> LoadAttendanceRegisterAsync(
     string academicYear, string term, string className, string stream,
     string section, string? category, DateTime? attendanceDate,
     string? sessionNo, string? studentNumber)
        
        {
            var result = await _repository.LoadAttendanceRegister(
                academicYear, term, className, stream, section,
                category, attendanceDate, sessionNo, studentNumber);

            return result;
        }

        public async Task<ServerSessionInfoDTO> GetServerSessionInfoAsync()
        {
            // One DateTime.Now reading, in the server's local time, supplies both date and time,
            // so they cannot straddle midnight as two separate reads could.
            var now = DateTime.Now;
            // If no current session is returned, both session fields become null while the date
            // and time are still filled.
            var currentSession = await _sessionService.GetCurrentSessionAsync();

            return new ServerSessionInfoDTO
            {
                ServerDate = now.Date,
                ServerTime = now.TimeOfDay,
                CurrentSessionNo = currentSession?.SessionNo,
                CurrentSessionName = currentSession?.SessionName
            };
        }

        /// <summary>
        /// No log and no result; the method completes when the repository save completes.
        /// </summary>
        public async Task SaveBulkSessionAsync(BulkSessionSaveDTO dto)
        {
            await _repository.SaveBulkSessionAsync(dto);
        }

        public async Task<DailySummaryDTO> GetDailySummaryAsync(string academicYear, string term, string className, string stream, DateTime attendanceDate)
        {
            _logger.LogInformation("Getting daily summary for: {AcademicYear}/{Term}/{Class}/{Stream}/{Date}",
                academicYear, term, className, stream, attendanceDate);
            return await _repository.GetDailySummaryAsync(academicYear, term, className, stream, attendanceDate);
        }
        /// <summary>
        /// Month and year are forwarded unchecked, e.g. month 13 is not rejected here.
        /// </summary>
        public async Task<IEnumerable<AttendanceCalendarDTO>> GetAttendanceCalendarAsync(
            string academicYear, string term, string className, string stream, int month, int year)
        {
            _logger.LogInformation("Getting attendance calendar for: {AcademicYear}/{Term}/{Class}/{Stream}/{Month}/{Year}",
                academicYear, term, className, stream, month, year);
            return await _repository.GetAttendanceCalendarAsync(academicYear, term, className, stream, month, year);
        }

        public async Task<DashboardSummaryDTO> GetDashboardSummaryAsync(string academicYear, string term)
        {
            _logger.LogInformation("Getting dashboard summary for: {AcademicYear}/{Term}", academicYear, term);
            return await _repository.GetDashboardSummaryAsync(academicYear, term);
        }

        public async Task<IEnumerable<PublicHolidayDTO>> GetPublicHolidaysAsync(string academicYear)
        {
            _logger.LogInformation("Getting public holidays for: {AcademicYear}", academicYear);
            return await _repository.GetPublicHolidaysAsync(academicYear);
        }

        /// <summary>
        /// The log is written before the call, so an entry appears even if creation fails.
        /// </summary>
        public async Task<PublicHolidayDTO> CreatePublicHolidayAsync(PublicHolidayCreateDTO dto)
        {
            _logger.LogInformation("Creating public holiday: {HolidayName}", dto.HolidayName);
            return await _repository.CreatePublicHolidayAsync(dto);
        }

        /// <summary>
        /// The id travels separately from dto, which is the same type used for creation.
        /// </summary>
        public async Task<PublicHolidayDTO> UpdatePublicHolidayAsync(int holidayId, PublicHolidayCreateDTO dto)
        {
            _logger.LogInformation("Updating public holiday: {HolidayId}", holidayId);
            return await _repository.UpdatePublicHolidayAsync(holidayId, dto);
        }

        /// <summary>
        /// Returns the repository's bool unchanged.
        /// </summary>
        public async Task<bool> DeletePublicHolidayAsync(int holidayId)
        {
            _logger.LogInformation("Deleting public holiday: {HolidayId}", holidayId);
            return await _repository.DeletePublicHolidayAsync(holidayId);
        }

        public async Task<IEnumerable<SchoolActivityDTO>> GetSchoolActivitiesAsync(string academicYear)
        {
            _logger.LogInformation("Getting school activities for: {AcademicYear}", academicYear);
            return await _repository.GetSchoolActivitiesAsync(academicYear);
        }

        public async Task<SchoolActivityDTO> CreateSchoolActivityAsync(SchoolActivityCreateDTO dto)
        {
            _logger.LogInformation("Creating school activity: {ActivityName}", dto.ActivityName);
            return await _repository.CreateSchoolActivityAsync(dto);
        }

        public async Task<SchoolActivityDTO> UpdateSchoolActivityAsync(int activityId, SchoolActivityCreateDTO dto)
        {
            _logger.LogInformation("Updating school activity: {ActivityId}", activityId);
            return await _repository.UpdateSchoolActivityAsync(activityId, dto);
        }

        public async Task<bool> DeleteSchoolActivityAsync(int activityId)
        {
            _logger.LogInformation("Deleting school activity: {ActivityId}", activityId);
            return await _repository.DeleteSchoolActivityAsync(activityId);
        }

        /// <summary>
        /// The argument order here matches the repository call one to one.
        /// </summary>
        public async Task<IEnumerable<StudentAttendanceDTO>> GetStudentAttendanceByStudentAsync(string studentNumber, string academicYear, string term)
        {
            _logger.LogInformation("Getting student attendance for: {StudentNumber}/{AcademicYear}/{Term}",
                studentNumber, academicYear, term);
            return await _repository.GetStudentAttendanceByStudentAsync(studentNumber, academicYear, term);
        }

        public async Task<IEnumerable<AttendanceStatsDTO>> GetAttendanceStatsAsync(
            string academicYear, string term, string className, string stream)
        {
            _logger.LogInformation("Getting attendance stats for: {AcademicYear}/{Term}/{Class}/{Stream}",
                academicYear, term, className, stream);
            return await _repository.GetAttendanceStatsAsync(academicYear, term, className, stream);
        }

        /// <summary>
        /// This method takes year then student; the log lists student first, but the repository
        /// receives academicYear first, matching the parameter order.
        /// </summary>
        public async Task<IEnumerable<MonthlyTrendDTO>> GetMonthlyTrendAsync(string academicYear, string studentNumber)
        {
            _logger.LogInformation("Getting monthly trend for: {StudentNumber}/{AcademicYear}", studentNumber, academicYear);
            return await _repository.GetMonthlyTrendAsync(academicYear, studentNumber);
        }

        /// <summary>
        /// A null sessionId is forwarded as null; the service does not pick a session.
        /// </summary>
        public async Task<List<DailyAttendanceReportDTO>> GetDailyAttendanceReportAsync(
            string academicYear, string term, string className, string stream, DateTime attendanceDate, int? sessionId)
        {
            _logger.LogInformation("Getting daily attendance report for: {AcademicYear}/{Term}/{Class}/{Stream}/{Date}/{Session}",
                academicYear, term, className, stream, attendanceDate, sessionId);

            return await _repository.GetDailyAttendanceReportAsync(academicYear, term, className, stream, attendanceDate, sessionId);
        }

        /// <summary>
        /// Any date inside the week is accepted; the service does not compute week boundaries.
        /// </summary>
        public async Task<List<WeeklyAttendanceReportDTO>> GetWeeklyAttendanceReportAsync(
            string academicYear, string term, string className, string stream, DateTime dateInWeek)
        {
            _logger.LogInformation("Service - Getting weekly report for {AcademicYear}/{Term}/{Class}/{Stream}/Week of {Date}",
                academicYear, term, className, stream, dateInWeek);

            return await _repository.GetWeeklyAttendanceReportAsync(academicYear, term, className, stream, dateInWeek);
        }

       
        /// <summary>
        /// Any date inside the month is accepted; the month is not derived here.
        /// </summary>
        public async Task<List<MonthlyAttendanceReportDTO>> GetMonthlyAttendanceReportAsync(
            string academicYear, string term, string className, string stream, DateTime dateInMonth)
        {
            _logger.LogInformation("Getting monthly attendance report for: {AcademicYear}/{Term}/{Class}/{Stream}/{Date}",
                academicYear, term, className, stream, dateInMonth);

            return await _repository.GetMonthlyAttendanceReportAsync(
                academicYear, term, className, stream, dateInMonth);
        }

        public async Task<List<MonthlyAttendanceSummaryDTO>> GetMonthlyAttendanceSummaryAsync(
            string academicYear, string term, string className, string stream, DateTime dateInMonth)
        {
            _logger.LogInformation("Getting monthly attendance summary for: {AcademicYear}/{Term}/{Class}/{Stream}/{Date}",
                academicYear, term, className, stream, dateInMonth);

            return await _repository.GetMonthlyAttendanceSummaryAsync(
                academicYear, term, className, stream, dateInMonth);
        }

        /// <summary>
        /// Returns the repository's four-part tuple from one call, with element names taken from
        /// this signature.
        /// </summary>
        public async Task<(List<WeeklyAttendanceReportDTO> WeeklyPerformance, List<WeeklyStudentSummaryDTO> StudentSummaries, List<WeeklyDailySummaryDTO> DailySummaries, WeeklyOverallSummaryDTO OverallSummary)>
    GetWeeklyAttendanceReportWithSummaryAsync(string academicYear, string term, string className, string stream, DateTime dateInWeek)
        {
            _logger.LogInformation("Getting weekly attendance report with summary for: {AcademicYear}/{Term}/{Class}/{Stream}/Week of {Date}",
                academicYear, term, className, stream, dateInWeek);

            return await _repository.GetWeeklyAttendanceReportWithSummaryAsync(
                academicYear, term, className, stream, dateInWeek);
        }
    }
}
