/*
 * Forwards every biometric attendance call to the injected repository and returns its awaited
 * result unchanged. The calls cover listing devices, upserting student-to-biometric mappings,
 * saving raw logs singly or in batches, reading raw logs for a date range and processing
 * attendance for a date range. No validation, mapping or state is added beyond the repository
 * reference.
 */
using LanvoVik.DTOs.Attendance;
using LanvoVik.Repositories.Attendance;

namespace LanvoVik.Services.Attendance
{
    public class AttendanceAutoService : IAttendanceAutoSessionService
    {
        private readonly IAttendanceAutoRepository _repository;

        public AttendanceAutoService(IAttendanceAutoRepository repository)
        {
            _repository = repository;
        }

        public async Task<IEnumerable<BiometricDeviceDTO>> GetDevicesAsync()
        {
            return await _repository.GetDevicesAsync();
        }

        public async Task<bool> UpsertStudentBiometricMapAsync(StudentBiometricMapRequestDTO dto)
        {
            return await _repository.UpsertStudentBiometricMapAsync(dto);
        }

        public async Task<bool> SaveRawLogAsync(BiometricRawLogCreateDTO dto)
        {
            return await _repository.SaveRawLogAsync(dto);
        }

        /// <summary>
        /// The returned int is whatever the repository reports for the batch; the rows are handed
        /// over as given, without being enumerated, filtered or counted here.
        /// </summary>
        public async Task<int> SaveRawLogsAsync(IEnumerable<BiometricRawLogCreateDTO> rows)
        {
            return await _repository.SaveRawLogsAsync(rows);
        }

        public async Task<IEnumerable<BiometricRawLogDTO>> GetRawLogsAsync(DateTime fromDate, DateTime toDate)
        {
            return await _repository.GetRawLogsAsync(fromDate, toDate);
        }

        public async Task<bool> ProcessAttendanceAsync(DateTime fromDate, DateTime toDate)
        {
            return await _repository.ProcessAttendanceAsync(fromDate, toDate);
        }
    }
}
