/*
 * Declares staff administration: the staff master record, per-term staff records, copying term
 * records, subject allocations with status changes, and a portal identity check. List methods
 * return IReadOnlyList and single-record getters return a nullable DTO, so callers must handle a
 * missing record. Every method accepts an optional cancellation token.
 */
using LanvoVik.DTOs.Staff;

namespace LanvoVik.Services.Staff
{
    public interface IStaffService
    {
        /// <summary>
        /// Paged by the last staff id seen and a page size, like the student master listing.
        /// </summary>
        Task<IReadOnlyList<StaffMasterDto>> LoadStaffMasterAsync(
            int? lastStaffId,
            int pageSize,
            string? search,
            string? status,
            CancellationToken cancellationToken = default);

        Task<StaffMasterDto?> GetStaffMasterAsync(int staffId, CancellationToken cancellationToken = default);

        Task<StaffMasterDto> SaveStaffMasterAsync(StaffMasterSaveDto request, CancellationToken cancellationToken = default);

        Task<bool> SetStaffMasterStatusAsync(int staffId, StaffStatusUpdateDto request, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<StaffTermlyDto>> LoadStaffTermlyAsync(
            string academicYear,
            string term,
            int? staffId,
            string? status,
            string? search,
            CancellationToken cancellationToken = default);

        Task<StaffTermlyDto?> GetStaffTermlyAsync(int staffTermlyId, CancellationToken cancellationToken = default);

        Task<StaffTermlyDto> SaveStaffTermlyAsync(StaffTermlySaveDto request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Copy takes one request DTO and returns an int, unlike the save methods, which return the
        /// saved DTO.
        /// </summary>
        Task<int> CopyStaffTermlyAsync(CopyStaffTermlyDto request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Every filter after term is nullable, including timetabledOnly, so each can be left
        /// unset.
        /// </summary>
        Task<IReadOnlyList<StaffAllocationDto>> LoadStaffAllocationsAsync(
            string academicYear,
            string term,
            int? staffId,
            int? staffTermlyId,
            string? className,
            string? stream,
            string? category,
            string? section,
            string? subjectCode,
            bool? timetabledOnly,
            string? status,
            CancellationToken cancellationToken = default);

        Task<StaffAllocationDto> SaveStaffAllocationAsync(StaffAllocationSaveDto request, CancellationToken cancellationToken = default);

        Task<bool> SetStaffAllocationStatusAsync(int staffAllocationId, string status, string? username, CancellationToken cancellationToken = default);

        /// <summary>
        /// Same parameters and return type as VerifyStaffAsync on the staff portal service.
        /// </summary>
        Task<StaffPortalVerifiedDto> VerifyStaffPortalIdentityAsync(
            string staffNumber,
            string telephone,
            CancellationToken cancellationToken = default);
    }
}
