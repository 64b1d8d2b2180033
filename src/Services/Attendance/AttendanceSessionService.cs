/*
 * Forwards attendance-session listing, creation, update, deactivation and current-session lookup
 * to IAttendanceSessionRepository. A null from the update or current-session lookup is passed back
 * unchanged. AttendanceService reads the current session through this service.
 */
using LanvoVik.DTOs.Attendance;
using LanvoVik.Repositories.Attendance;

namespace LanvoVik.Services.Attendance
{
    public class AttendanceSessionService : IAttendanceSessionService
    {
        private readonly IAttendanceSessionRepository _repository;

        public AttendanceSessionService(IAttendanceSessionRepository repository)
        {
            _repository = repository;
        }

        public async Task<IEnumerable<AttendanceSessionDTO>> GetAllAsync()
            => await _repository.GetAllAsync();

        public async Task<AttendanceSessionDTO> CreateAsync(AttendanceSessionCreateDTO dto)
            => await _repository.CreateAsync(dto);

        /// <summary>
        /// Returns null when the repository returns null; nothing is thrown here.
        /// </summary>
        public async Task<AttendanceSessionDTO?> UpdateAsync(int id, AttendanceSessionCreateDTO dto)
            => await _repository.UpdateAsync(id, dto);

        /// <summary>
        /// Deactivates instead of deleting; the bool is the repository's.
        /// </summary>
        public async Task<bool> DeactivateAsync(int id)
            => await _repository.DeactivateAsync(id);

        public async Task<AttendanceSessionDTO?> GetCurrentSessionAsync()
            => await _repository.GetCurrentSessionAsync();
    }
}
