using LanvoVik.DTOs.Assessment;
using LanvoVik.DTOs.Reports;

namespace LanvoVik.Services.Assessment;

/// <summary>
/// Service interface for comprehensive report management including report comments,
/// term setup, and various report generation
/// </summary>
public interface IReportsService
{
    // ==================== REPORT COMMENTS ====================

    /// <summary>
    /// Save or update a report comment
    /// </summary>
    /// <param name="comment">Report comment data</param>
    Task SaveReportCommentAsync(SaveReportCommentDto comment);

    /// <summary>
    /// Get report comments with filtering
    /// </summary>
    /// <param name="filter">Filter criteria</param>
    /// <returns>List of report comments</returns>
    Task<IEnumerable<ReportCommentDTO>> GetReportCommentsAsync(GetReportCommentsDto filter);

    /// <summary>
    /// Delete a report comment
    /// </summary>
    /// <param name="commentId">Comment ID</param>
    Task DeleteReportCommentAsync(int commentId);

    /// <summary>
    /// Get report comment by ID
    /// </summary>
    /// <param name="commentId">Comment ID</param>
    /// <returns>Report comment or null</returns>
    Task<ReportCommentDTO?> GetReportCommentByIdAsync(int commentId);

    /// <summary>
    /// Update report comment
    /// </summary>
    /// <param name="commentId">Comment ID</param>
    /// <param name="comment">Updated comment data</param>
    Task UpdateReportCommentAsync(int commentId, SaveReportCommentDto comment);

    // ==================== TERM SETUP ====================

    /// <summary>
    /// Set term dates and metadata
    /// </summary>
    /// <param name="termDates">Term setup data</param>
    Task SetTermDatesAsync(SetTermDatesDto termDates);

    /// <summary>
    /// Get term setup information
    /// </summary>
    /// <param name="academicYear">Academic year</param>
    /// <param name="term">Term number</param>
    /// <returns>Term setup or null</returns>
    Task<TermSetupDto?> GetTermSetupAsync(string academicYear, string term);

    /// <summary>
    /// Get all term setups for an academic year
    /// </summary>
    /// <param name="academicYear">Academic year</param>
    /// <returns>List of term setups</returns>
    Task<IEnumerable<TermSetupDto>> GetAllTermSetupsAsync(string? academicYear = null);

    // ==================== REPORT GENERATION ====================

    /// <summary>
    /// Get student information by filters
    /// </summary>
    /// <param name="academicYear">Academic year</param>
    /// <param name="term">Term</param>
    /// <param name="class">Class name</param>
    /// <param name="stream">Stream/Combination</param>
    /// <param name="category">Student category (Day/Boarder)</param>
    /// <returns>Student information list</returns>
    Task<List<LanvoVik.DTOs.Reports.StudentInfoDTO>> GetStudentInfoAsync(
        string academicYear,
        string term,
        string @class,
        string? stream,
        string category);
}
