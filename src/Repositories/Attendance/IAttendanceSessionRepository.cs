/*
 * The asynchronous contract for attendance session definitions, keyed by an int session number,
 * with create, update, deactivate and a current-session lookup.
 */
using LanvoVik.DTOs.Attendance;

namespace LanvoVik.Repositories.Attendance
{
    public interface IAttendanceSessionRepository
    {
        Task<IEnumerable<AttendanceSessionDTO>> GetAllAsync();
        Task<AttendanceSessionDTO> CreateAsync(AttendanceSessionCreateDTO dto);
        Task<AttendanceSessionDTO> UpdateAsync(int sessionNo, AttendanceSessionCreateDTO dto);
        /// <summary>
        /// Sessions are deactivated, not deleted, and the call reports success as a bool.
        /// </summary>
        Task<bool> DeactivateAsync(int sessionNo);
        Task<AttendanceSessionDTO> GetCurrentSessionAsync();
    }
}
