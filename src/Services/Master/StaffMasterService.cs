/*
 * Serves staff records and subject allocations by passing each request to the injected staff
 * repository and returning its result unchanged. The two upsert methods check required fields
 * first and throw ArgumentException before the repository is reached. The two delete methods write
 * an information log only when the repository reports a removal. No state is kept between calls
 * beyond the repository and logger received in the constructor.
 */
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Master;
using LanvoVik.Repositories.Master;

namespace LanvoVik.Services.Master
{
    public class StaffMasterService : IStaffMasterService
    {
        private readonly IStaffMasterRepository _repository;
        private readonly ILogger<StaffMasterService> _logger;

        public StaffMasterService(
            IStaffMasterRepository repository,
            ILogger<StaffMasterService> logger)
        {
            _repository = repository;
            _logger = logger;
        }

        /// <summary>
        /// All four filters go to the repository exactly as given, nulls included, so how an absent
        /// filter narrows the result is decided there and not here.
        /// </summary>
        public async Task<IEnumerable<StaffDTO>> GetStaffAsync(
    string? department,
    string? designation,
    string? status,
    string? search)
        {
            var result = await _repository.GetStaffAsync(department, designation, status, search);
            return result;
        }

        public async Task<StaffDTO?> GetStaffByIdAsync(int staffId)
        {
            var result = await _repository.GetStaffByIdAsync(staffId);
            return result;
        }

        public async Task<IEnumerable<StaffLookupDTO>> GetStaffLookupAsync()
        {
            var result = await _repository.GetStaffLookupAsync();
            return result;
        }

        public async Task<StaffDTO> UpsertStaffAsync(StaffCreateDTO dto)
        {
            // Names are checked in order, so a DTO missing both reports only FirstName; empty or
            // whitespace-only values such as "  " count as missing, and the repository is never
            // called when either check fails.
            if (string.IsNullOrWhiteSpace(dto.FirstName))
                throw new ArgumentException("FirstName is required");
            if (string.IsNullOrWhiteSpace(dto.LastName))
                throw new ArgumentException("LastName is required");

            var result = await _repository.UpsertStaffAsync(dto);
            return result;
        }

        public async Task<bool> DeleteStaffAsync(int staffId)
        {
            var deleted = await _repository.DeleteStaffAsync(staffId);
            // A false result is returned without any log entry, so only successful deletions
            // appear in the log; callers must inspect the returned flag themselves.
            if (deleted)
                _logger.LogInformation("Deleted staff with ID {StaffId}", staffId);
            return deleted;
        }

        public async Task<IEnumerable<SubjectAllocationDTO>> GetSubjectAllocationsAsync(SubjectAllocationFilterDTO filter)
        {
            var result = await _repository.GetSubjectAllocationsAsync(filter);
            return result;
        }

        public async Task<SubjectAllocationDTO?> GetSubjectAllocationByIdAsync(int allocationId)
        {
            var result = await _repository.GetSubjectAllocationByIdAsync(allocationId);
            return result;
        }

        public async Task<SubjectAllocationDTO> UpsertSubjectAllocationAsync(
            SubjectAllocationCreateDTO dto)
        {
            // Validation
            if (dto.StaffId <= 0)
                throw new ArgumentException("StaffId is required");
            // StaffId of 0 or below has already been rejected; each of the remaining four text
            // fields must hold a non-whitespace value, and the first one that fails stops the call
            // with ArgumentException before anything is written.
            if (string.IsNullOrWhiteSpace(dto.AcademicYear))
                throw new ArgumentException("AcademicYear is required");
            if (string.IsNullOrWhiteSpace(dto.Term))
                throw new ArgumentException("Term is required");
            if (string.IsNullOrWhiteSpace(dto.Class))
                throw new ArgumentException("Class is required");
            if (string.IsNullOrWhiteSpace(dto.SubjectCode))
                throw new ArgumentException("SubjectCode is required");

            var result = await _repository.UpsertSubjectAllocationAsync(dto);
            return result;
        }

        public async Task<bool> DeleteSubjectAllocationAsync(int allocationId)
        {
            var deleted = await _repository.DeleteSubjectAllocationAsync(allocationId);
            // As with staff deletion, only a true result is logged; the flag is returned either
            // way.
            if (deleted)
                _logger.LogInformation("Deleted subject allocation with ID {AllocationId}", allocationId);
            return deleted;
        }
    }
}
