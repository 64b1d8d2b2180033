/*
 * Declares access to staff records (filtered list, lookup list, upsert, delete by id) and to staff
 * subject allocations, which are filtered through a filter DTO.
 */
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Master;

namespace LanvoVik.Repositories.Master
{
    public interface IStaffMasterRepository
    {
        Task<IEnumerable<StaffDTO>> GetStaffAsync(string? department, string? designation, string? status, string? search);
        /// <summary>
        /// The nullable StaffDTO and SubjectAllocationDTO results let a lookup by id return null
        /// instead of a record.
        /// </summary>
        Task<StaffDTO?> GetStaffByIdAsync(int staffId);
        Task<IEnumerable<StaffLookupDTO>> GetStaffLookupAsync();
        /// <summary>
        /// One upsert method covers both create and update from StaffCreateDTO.
        /// </summary>
        Task<StaffDTO> UpsertStaffAsync(StaffCreateDTO dto);
        Task<bool> DeleteStaffAsync(int staffId);

        Task<IEnumerable<SubjectAllocationDTO>> GetSubjectAllocationsAsync(SubjectAllocationFilterDTO filter);
        Task<SubjectAllocationDTO?> GetSubjectAllocationByIdAsync(int allocationId);
        Task<SubjectAllocationDTO> UpsertSubjectAllocationAsync(SubjectAllocationCreateDTO dto);
        Task<bool> DeleteSubjectAllocationAsync(int allocationId);
    }
}
