using LanvoVik.DTOs.Staff;

namespace LanvoVik.Repositories.Staff
{
    /// <summary>
    /// Contract for staff data access. Each member maps to one stored procedure call; list loads
    /// return an empty list rather than null when nothing matches.
    /// Staff master, termly records and allocations, each with status changes instead of deletes.
    /// </summary>
    public interface IStaffRepository
    {
        // ---- Staff Master ----
        /// <summary>
        /// Keyset paging: pass the last StaffId of the previous page, or null for the first page.
        /// Blank search or status strings are sent as SQL NULL.
        /// </summary>
        Task<IReadOnlyList<StaffMasterDto>> LoadStaffMasterAsync(int? lastStaffId, int pageSize, string? search, string? status, CancellationToken cancellationToken = default);
        Task<StaffMasterDto?> GetStaffMasterAsync(int staffId, CancellationToken cancellationToken = default);
        Task<StaffMasterDto> SaveStaffMasterAsync(StaffMasterSaveDto request, CancellationToken cancellationToken = default);
        Task<bool> SetStaffMasterStatusAsync(int staffId, StaffStatusUpdateDto request, CancellationToken cancellationToken = default);

        // ---- Staff Termly ----
        Task<IReadOnlyList<StaffTermlyDto>> LoadStaffTermlyAsync(string? academicYear, string? term, int? staffId, string? status, string? search, CancellationToken cancellationToken = default);
        Task<StaffTermlyDto?> GetStaffTermlyAsync(int staffTermlyId, CancellationToken cancellationToken = default);
        Task<StaffTermlyDto> SaveStaffTermlyAsync(StaffTermlySaveDto request, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns how many termly records were copied: the count the procedure reports as its
        /// scalar result, or 0 when it returns nothing.
        /// </summary>
        Task<int> CopyStaffTermlyAsync(CopyStaffTermlyDto request, CancellationToken cancellationToken = default);

        // ---- Staff Allocation ----
        Task<IReadOnlyList<StaffAllocationDto>> LoadStaffAllocationsAsync(string? academicYear, string? term, int? staffId, int? staffTermlyId, string? className, string? stream, string? category, string? section, string? subjectCode, bool? timetabledOnly, string? status, CancellationToken cancellationToken = default);
        Task<StaffAllocationDto> SaveStaffAllocationAsync(StaffAllocationSaveDto request, CancellationToken cancellationToken = default);
        /// <summary>
        /// username is recorded with the status change and may be null.
        /// </summary>
        Task<bool> SetStaffAllocationStatusAsync(int staffAllocationId, string status, string? username, CancellationToken cancellationToken = default);

        // ---- Staff Portal ----
        /// <summary>
        /// Returns null when the number and phone pair matches no row.
        /// </summary>
        Task<StaffPortalVerifiedDto?> VerifyStaffPortalIdentityAsync(string staffNumber, string telephone, CancellationToken cancellationToken = default);
    }
}
