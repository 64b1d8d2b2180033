/*
 * Declares basic student record operations. These include listing by year, term, class, stream,
 * category and status with an optional search; single and bulk term upserts; deletion and the next
 * student number; dashboard stats; and moving students into or out of a term.
 */
using LanvoVik.DTOs.Assessment;
using LanvoVik.DTOs.Master;

namespace LanvoVik.Services.Basic
{
    public interface IStudentBasicService
    {
        Task<IEnumerable<StudentBasicDTOs>> GetStudentsByYearTermClassStreamAsync(string academicYear, string term, string className, string stream, string category, string status, string? search = null);
        Task UpsertStudentTermAsync(StudentTermEditDTO dto);
        Task<bool> DeleteStudentAsync(string studentNumber);
        Task<string> GetNextStudentNumberAsync();
        Task<DashboardStatsDTO> GetDashboardStatsAsync(string academicYear, string term, string? className = null, string? stream = null);
        Task<bool> BulkUpsertBasicStudentsAsync(List<StudentBasicBulkRowDTO> students);
        Task<IEnumerable<StudentNotInTermDTO>> GetStudentsNotInTermAsync(string academicYear, string term);
        /// <summary>
        /// Compares two terms of one academic year, unlike GetStudentsNotInTermAsync, which checks
        /// a single term.
        /// </summary>
        Task<IEnumerable<StudentNotInTermDTO>> GetStudentsMissingBetweenTermsAsync(string academicYear, string sourceTerm, string targetTerm);
        /// <summary>
        /// Add and exclude both return a success count and a failure count, so a caller can see
        /// partial outcomes for a batch.
        /// </summary>
        Task<(int SuccessCount, int FailureCount)> AddStudentsToTermAsync(AddStudentsToTermDTO request);
        Task<(int SuccessCount, int FailureCount)> ExcludeStudentFromTermAsync(ExcludeStudentFromTermDTO request);
        Task<bool> BulkUpdateStudentTermAsync(BulkStudentTermDTO dto);
    }
}
