/*
 * Passes report comment, term date and student information calls through to one repository
 * unchanged, with the repository's DTOs used as both input and output. No state is held beyond the
 * repository reference, and nothing is logged, mapped or checked here.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LanvoVik.DTOs.Assessment;
using LanvoVik.Repositories.Assessment;
using LanvoVik.DTOs.Reports;

namespace LanvoVik.Services.Assessment
{
    public class ReportsService : IReportsService
    {
        private readonly IReportsRepository _repo;

        public ReportsService(IReportsRepository repo)
        {
            _repo = repo;
        }

        public async Task SaveReportCommentAsync(SaveReportCommentDto comment)
        {
            await _repo.SaveReportCommentAsync(comment);
        }

        public async Task<IEnumerable<ReportCommentDTO>> GetReportCommentsAsync(GetReportCommentsDto filter)
        {
            return await _repo.GetReportCommentsAsync(filter);
        }

        public async Task DeleteReportCommentAsync(int commentId)
        {
            await _repo.DeleteReportCommentAsync(commentId);
        }

        public async Task<ReportCommentDTO?> GetReportCommentByIdAsync(int commentId)
        {
            return await _repo.GetReportCommentByIdAsync(commentId);
        }
        /// <summary>
        /// Update takes the target id separately from the payload and reuses the same
        /// SaveReportCommentDto shape that SaveReportCommentAsync accepts.
        /// </summary>
        public async Task UpdateReportCommentAsync(int commentId, SaveReportCommentDto comment)
        {
            await _repo.UpdateReportCommentAsync(commentId, comment);
        }
        public async Task SetTermDatesAsync(SetTermDatesDto termDates)
        {
            await _repo.SetTermDatesAsync(termDates);
        }
        public async Task<TermSetupDto?> GetTermSetupAsync(string academicYear, string term)
        {
            return await _repo.GetTermSetupAsync(academicYear, term);
        }

        /// <summary>
        /// A null academicYear is forwarded unchanged; whether it means all years is left to the
        /// repository.
        /// </summary>
        public async Task<IEnumerable<TermSetupDto>> GetAllTermSetupsAsync(string? academicYear = null)
        {
            return await _repo.GetAllTermSetupsAsync(academicYear);
        }
        public async Task<List<StudentInfoDTO>> GetStudentInfoAsync(string academicYear, string term, string @class, string stream, string category)
        {
            return await _repo.GetStudentInfoAsync(academicYear, term, @class, stream, category);
        }
    }
}
