/*
 * The asynchronous contract for basic student records and their term placements. Students are
 * keyed by student number, and term rows by an int student term id or by year and term. The
 * contract also covers finding students absent from a term or missing between two terms, class and
 * stream statistics, and bulk term updates.
 */
using LanvoVik.DTOs.Assessment;
using LanvoVik.DTOs.Master;

namespace LanvoVik.Repositories.Basic
{
    public interface IStudentBasicRepository
    {
        // STUDENT Operations
        Task<IEnumerable<StudentBasicDTOs>> GetStudentsByYearTermClassStreamAsync(
            string academicYear, 
            string term, 
            string className, 
            string stream, 
            string category,
            string status,
            string search = null);
        /// <summary>
        /// One call covers both insert and update of a student term row, driven by the edit DTO,
        /// and it returns no result.
        /// </summary>
        Task UpsertStudentTermAsync(StudentTermEditDTO dto);

        Task<StudentBasicDTOs> GetStudentByNumberAsync(string studentNumber);
        /// <summary>
        /// The create call returns the same StudentBasicCreateDTO type it was given, not the
        /// StudentBasicDTOs read model.
        /// </summary>
        Task<StudentBasicCreateDTO> CreateStudentAsync(
     StudentBasicCreateDTO student
 );
        /// <summary>
        /// The update is keyed by a student number passed apart from the DTO, and it returns the
        /// read model StudentBasicDTOs.
        /// </summary>
        Task<StudentBasicDTOs> UpdateStudentAsync(
   string studentNumber,
    StudentBasicCreateDTO student
);

        Task<bool> DeleteStudentAsync(string studentNumber);
        Task<string> GetNextStudentNumberAsync();

        // STUDENT_TERMS Operations
        Task<bool> AddStudentToTermAsync(StudentTermCreateDTO termInfo);
        /// <summary>
        /// Exclusion takes the same StudentTermCreateDTO used for adding, unlike the
        /// separate-argument form in IStudentRepository.
        /// </summary>
        Task<bool> ExcludeStudentFromTermAsync(
    StudentTermCreateDTO termInfo
);
        Task<bool> UpdateStudentTermInfoAsync(int studentTermId, string stream, string residence, string house);
        Task<IEnumerable<StudentBasicDTOs>> GetStudentsNotInTermAsync(string academicYear, string term);
        /// <summary>
        /// The two terms are compared within one academic year, from the source term to the target
        /// term.
        /// </summary>
        Task<IEnumerable<StudentBasicDTOs>> GetStudentsMissingBetweenTermsAsync(string academicYear, string sourceTerm, string targetTerm);
        Task<int> GetTotalStudentsCountAsync(string academicYear, string term);
        Task<IEnumerable<ClassStatsDTO>> GetStudentsByClassStatsAsync(string academicYear, string term);
        Task<IEnumerable<DashboardStreamStatsDTO>> GetStudentsByStreamStatsAsync(string academicYear, string term);
        Task<DashboardStatsDTO> GetDashboardStatsAsync(string academicYear, string term, string className = null, string stream = null);
        /// <summary>
        /// Many term rows are updated through one BulkStudentTermDTO, and the call returns no
        /// result.
        /// </summary>
        Task BulkUpdateStudentTermAsync(BulkStudentTermDTO dto);
    }
}
