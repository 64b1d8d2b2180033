/*
 * Declares student data access: paged loading, creating, updating, deleting and looking up single
 * students, term enrolment changes, an enrollment dashboard, and bulk writes from lists of upsert
 * DTOs.
 */
using LanvoVik.DTOs.Assessment;
using LanvoVik.DTOs.Master;
namespace LanvoVik.Repositories.Basic
{
    public interface IStudentMasterRepository
    {
        /// <summary>
        /// Paging takes the last student id already loaded plus a page size, not a page number.
        /// lastStudentId, search and status are nullable, so each can be left out.
        /// </summary>
        Task<IEnumerable<StudentMasterDTOs>> LoadStudentsFastAsync(
       int? lastStudentId,
       int pageSize,
       string? search,
       string? status);

        Task<StudentMasterDTOs> UpsertStudentMasterAsync(StudentCreateDTO dto);


        Task<bool> DeleteStudentAsync(string studentNumber);
        Task<StudentMasterDTOs> GetStudentByNumberAsync(string studentNumber);
        Task<string> GetNextStudentNumberAsync();

        Task<bool> AddStudentToTermAsync(StudentTermCreateDTO termInfo);
        /// <summary>
        /// Exclusion from a term is keyed by student number, academic year, term and class name.
        /// UpdateStudentTermInfoAsync below instead targets one term row by studentTermId.
        /// </summary>
        Task<bool> ExcludeStudentFromTermAsync(string studentNumber, string academicYear, string term, string className);
        Task<bool> UpdateStudentTermInfoAsync(int studentTermId, string stream, string residence, string house);
        Task<IEnumerable<StudentDTO>> GetStudentsNotInTermAsync(string academicYear, string term);

        Task<StudentMasterDTOs> InsertNewStudentAsync(StudentCreateDTO dto);
        Task<EnrollmentDashboardDto> GetEnrollmentDashboardAsync();


        /// <summary>
        /// The three bulk methods take the same StudentUpsertDto list and return an int rather than
        /// the written rows.
        /// </summary>
        Task<int> BulkUpsertStudentsAsync(List<StudentUpsertDto> students);
        Task<int> BulkInsertNewStudentsAsync(List<StudentUpsertDto> students);
        Task<int> BulkUpdateStudentsAsync(List<StudentUpsertDto> students);
    }
}
