/*
 * Declares timetable operations: term weeks, settings per year, term and optional school level,
 * rooms, a teacher's week with its blocks, allocation progress and unavailable slots, and a
 * class's week. Every method returns Task<object>, so callers get no typed result and must know
 * each shape. The cancellation token is required on every method.
 */
using LanvoVik.DTOs.Staff.Timetable;

namespace LanvoVik.Services.Staff.Timetable
{
    public interface ITimetableService
    {
        Task<object> GetTermWeeksAsync(string academicYear, string term, CancellationToken cancellationToken);
        Task<object> GetSettingsAsync(string academicYear, string term, string? schoolLevel, CancellationToken cancellationToken);
        Task<object> SaveSettingsAsync(TimetableSettingsSaveDTO request, CancellationToken cancellationToken);

        Task<object> GetRoomsAsync(bool activeOnly, CancellationToken cancellationToken);
        Task<object> SaveRoomAsync(TimetableRoomSaveDTO request, CancellationToken cancellationToken);

        /// <summary>
        /// Teacher views are keyed by staffTermlyId and a DateOnly week start.
        /// </summary>
        Task<object> GetTeacherWeekAsync(int staffTermlyId, DateOnly weekStart, CancellationToken cancellationToken);
        Task<object> SaveTeacherWeekAsync(TeacherWeekSaveDTO request, string? username, bool validateOnly, CancellationToken cancellationToken);
        Task<object> GetAllocationProgressAsync(int staffTermlyId, DateOnly weekStart, CancellationToken cancellationToken);
        Task<object> GetWeekBlocksAsync(int staffTermlyId, DateOnly weekStart, CancellationToken cancellationToken);
        Task<object> AddUnavailableAsync(TeacherUnavailableSaveDTO request, string? username, CancellationToken cancellationToken);
        /// <summary>
        /// Removal needs both the unavailable id and the staffTermlyId.
        /// </summary>
        Task<object> RemoveUnavailableAsync(int unavailableId, int staffTermlyId, CancellationToken cancellationToken);

        /// <summary>
        /// The class week is keyed by class name, with optional stream, category and section.
        /// </summary>
        Task<object> GetClassWeekAsync(
            string academicYear,
            string term,
            DateOnly weekStart,
            string className,
            string? stream,
            string? category,
            string? section,
            CancellationToken cancellationToken);
    }
}
