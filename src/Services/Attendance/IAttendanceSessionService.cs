/*
 * Declares attendance session maintenance: list, create, update by id, deactivate by session
 * number, and fetch the current session.
 */
using LanvoVik.DTOs.Attendance;

namespace LanvoVik.Services.Attendance;

public interface IAttendanceSessionService
{
    Task<IEnumerable<AttendanceSessionDTO>> GetAllAsync();
    Task<AttendanceSessionDTO> CreateAsync(AttendanceSessionCreateDTO dto);
    Task<AttendanceSessionDTO> UpdateAsync(int id, AttendanceSessionCreateDTO dto);
    /// <summary>
    /// Deactivation is keyed by sessionNo, while UpdateAsync takes id.
    /// </summary>
    Task<bool> DeactivateAsync(int sessionNo);
    Task<AttendanceSessionDTO> GetCurrentSessionAsync();
}
