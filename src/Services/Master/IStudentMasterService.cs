/*
 * Declares the student master contract: listing, lookup, create, update and delete keyed by
 * student number, plus next-number generation, an enrollment dashboard and bulk loads.
 */
using LanvoVik.DTOs.Master;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace LanvoVik.Services.Master
{
    public interface IStudentMasterService
    {
        /// <summary>
        /// Paging takes a nullable last student id and a page size instead of a page number.
        /// </summary>
        Task<IEnumerable<StudentMasterDTOs>> LoadStudentsFastAsync(int? lastStudentId, int pageSize, string search, string status);
        Task<StudentMasterDTOs> GetStudentByNumberAsync(string studentNumber);
        Task<string> GetNextStudentNumberAsync();
        Task<StudentMasterDTOs> CreateStudentAsync(StudentCreateDTO dto);
        Task<StudentMasterDTOs> UpdateStudentAsync(string studentNumber, StudentCreateDTO dto);
        Task<bool> DeleteStudentAsync(string studentNumber);

        Task<StudentMasterDTOs> InsertNewStudentAsync(StudentCreateDTO dto);

        Task<StudentMasterDTOs> UpsertStudentMasterAsync(StudentCreateDTO dto);

        Task<EnrollmentDashboardDto> GetEnrollmentDashboardAsync();

        /// <summary>
        /// The three bulk methods share the List&lt;StudentUpsertDto&gt; input and each returns an
        /// int.
        /// </summary>
        Task<int> BulkUpsertStudentsAsync(List<StudentUpsertDto> students);

        Task<int> BulkInsertNewStudentsAsync(List<StudentUpsertDto> students);

        Task<int> BulkUpdateStudentsAsync(List<StudentUpsertDto> students);
    }
}
