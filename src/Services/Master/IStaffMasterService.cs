/*
 * Declares staff record and subject allocation maintenance, with one upsert method each for
 * creating or updating, keyed by a numeric staffId or allocationId.
 */
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Master;
namespace LanvoVik.Services.Master
{
    public interface IStaffMasterService
    {
        Task<IEnumerable<StaffDTO>> GetStaffAsync(string department, string designation, string status, string search);
        Task<StaffDTO> GetStaffByIdAsync(int staffId);

        Task<IEnumerable<StaffLookupDTO>> GetStaffLookupAsync();
        Task<StaffDTO> UpsertStaffAsync(StaffCreateDTO dto);
        Task<bool> DeleteStaffAsync(int staffId);


        /// <summary>
        /// Allocation filters arrive as one DTO, unlike the four separate strings of the staff
        /// query.
        /// </summary>
        Task<IEnumerable<SubjectAllocationDTO>> GetSubjectAllocationsAsync(SubjectAllocationFilterDTO filter);
        Task<SubjectAllocationDTO> GetSubjectAllocationByIdAsync(int allocationId);
        Task<SubjectAllocationDTO> UpsertSubjectAllocationAsync(SubjectAllocationCreateDTO dto);
        Task<bool> DeleteSubjectAllocationAsync(int allocationId);
    }
}
