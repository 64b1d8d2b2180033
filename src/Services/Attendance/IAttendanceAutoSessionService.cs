/*
 * Declares the biometric attendance path: list devices, upsert student biometric mappings, store
 * raw device logs one at a time or in bulk, read raw logs for a date range, and process a date
 * range into attendance.
 */
using LanvoVik.DTOs.Attendance;

namespace LanvoVik.Services.Attendance;

public interface IAttendanceAutoSessionService
{
    Task<IEnumerable<BiometricDeviceDTO>> GetDevicesAsync();
    Task<bool> UpsertStudentBiometricMapAsync(StudentBiometricMapRequestDTO dto);
    Task<bool> SaveRawLogAsync(BiometricRawLogCreateDTO dto);
    /// <summary>
    /// The bulk save returns an int, unlike the single-row save, which returns a bool.
    /// </summary>
    Task<int> SaveRawLogsAsync(IEnumerable<BiometricRawLogCreateDTO> rows);
    Task<IEnumerable<BiometricRawLogDTO>> GetRawLogsAsync(DateTime fromDate, DateTime toDate);
    Task<bool> ProcessAttendanceAsync(DateTime fromDate, DateTime toDate);
}
