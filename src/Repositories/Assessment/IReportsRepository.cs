/*
 * The asynchronous contract for report comments, term dates and setup, and student information
 * lookups for reports.
 */
using LanvoVik.DTOs.Assessment;

namespace LanvoVik.Repositories.Assessment
{
    public interface IReportsRepository
    {
        // Comment Operations
        Task SaveReportCommentAsync(SaveReportCommentDto comment);
        Task<IEnumerable<ReportCommentDTO>> GetReportCommentsAsync(GetReportCommentsDto filter);
        Task DeleteReportCommentAsync(int commentId);
        Task<ReportCommentDTO> GetReportCommentByIdAsync(int commentId);
        /// <summary>
        /// The comment id is separate from the DTO, and the same SaveReportCommentDto type used for
        /// saving is reused here.
        /// </summary>
        Task UpdateReportCommentAsync(int commentId, SaveReportCommentDto comment);

        // Term Date Operations
        Task SetTermDatesAsync(SetTermDatesDto termDates);
        Task<TermSetupDto> GetTermSetupAsync(string academicYear, string term);
        /// <summary>
        /// The academic year defaults to null, so the call can be made with no argument.
        /// </summary>
        Task<IEnumerable<TermSetupDto>> GetAllTermSetupsAsync(string academicYear = null);

        // Student Information Methods
        Task<List<LanvoVik.DTOs.Reports.StudentInfoDTO>> GetStudentInfoAsync(
            string academicYear,
            string term,
            string @class,
            string stream,
            string category
        );
    }
}
