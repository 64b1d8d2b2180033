/*
 * The asynchronous contract for the student master record and each student's term placements, plus
 * counts and dashboard statistics. Master records are keyed by student number. The full list is
 * paged, with a page number, page size, search text and status. Term data is keyed by academic
 * year and term.
 */
using LanvoVik.DTOs.Assessment;
using LanvoVik.DTOs.Master;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace LanvoVik.Repositories.Assessment
{
    public interface IStudentRepository
    {
        // STUDENT_ASSESSMENT Methods
        Task<PagedResult<StudentMasterDTOs>> GetAllStudentsAsync(
            int pageNumber,
            int pageSize,
            string search,
            string status
        );

        Task<StudentDTO> GetStudentByNumberAsync(string studentNumber);
        /// <summary>
        /// Deletion is keyed by the student number string, not by a numeric id.
        /// </summary>
        Task<bool> DeleteStudentAsync(string studentNumber);

        // STUDENT_TERMS Methods
        Task<IEnumerable<StudentDTO>> GetStudentsByTermAsync(string academicYear, string term);
        Task<bool> AddStudentToTermAsync(StudentTermCreateDTO termInfo);
        /// <summary>
        /// Excluding a student from a term needs the student number, academic year, term and class
        /// name together.
        /// </summary>
        Task<bool> ExcludeStudentFromTermAsync(string studentNumber, string academicYear, string term, string className);
        /// <summary>
        /// The stream, residence and house values are set on one student term row, found by its int
        /// id.
        /// </summary>
        Task<bool> UpdateStudentTermInfoAsync(int studentTermId, string stream, string residence, string house);

        // Statistics Methods
        Task<int> GetTotalStudentsCountAsync(string academicYear, string term);
        Task<IEnumerable<ClassStatsDTO>> GetStudentsByClassStatsAsync(string academicYear, string term);
        Task<IEnumerable<DashboardStreamStatsDTO>> GetStudentsByStreamStatsAsync(string academicYear, string term);
        /// <summary>
        /// The class name and stream are optional and default to null.
        /// </summary>
        Task<DashboardStatsDTO> GetDashboardStatsAsync(string academicYear, string term, string className = null, string stream = null);
        /// <summary>
        /// The next student number is returned as a string.
        /// </summary>
        Task<string> GetNextStudentNumberAsync();
    }
}
