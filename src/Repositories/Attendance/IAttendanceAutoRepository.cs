/*
 * The asynchronous contract for biometric attendance: listing devices, mapping students to
 * biometric identities, storing raw device logs, and processing logs for a date range into
 * attendance.
 */
using LanvoVik.DTOs.Attendance;

namespace LanvoVik.Repositories.Attendance
{
    public interface IAttendanceAutoRepository
    {
        Task<IEnumerable<BiometricDeviceDTO>> GetDevicesAsync();
        Task<bool> UpsertStudentBiometricMapAsync(StudentBiometricMapRequestDTO dto);
        Task<bool> SaveRawLogAsync(BiometricRawLogCreateDTO dto);
        /// <summary>
        /// The bulk save returns an int, unlike the single save's bool.
        /// </summary>
        Task<int> SaveRawLogsAsync(IEnumerable<BiometricRawLogCreateDTO> rows);
        Task<IEnumerable<BiometricRawLogDTO>> GetRawLogsAsync(DateTime fromDate, DateTime toDate);
        /// <summary>
        /// Processing takes a from-to date range, the same shape used to read raw logs.
        /// </summary>
        Task<bool> ProcessAttendanceAsync(DateTime fromDate, DateTime toDate);
    }
}
