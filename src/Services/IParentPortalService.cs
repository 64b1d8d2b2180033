/*
 * Declares the parent portal contract. Every call takes the parent id plus academic year and term,
 * and calls about one child also take a student number. AuthorizeStudentAsync has that same shape
 * and returns an authorization DTO. All results are wrapped in ApiResponseDTO.
 */
using LanvoVik.DTOs.Common;

namespace LanvoVik.Services;

public interface IParentPortalService
{
    Task<ApiResponseDTO<DTOs.ParentPortalDashboardDTO>> GetDashboardAsync(int parentId, string academicYear, string term);
    Task<ApiResponseDTO<List<DTOs.ParentPortalStudentDTO>>> GetStudentsAsync(int parentId, string academicYear, string term);
    Task<ApiResponseDTO<DTOs.ParentPortalAuthorizationDTO>> AuthorizeStudentAsync(int parentId, string studentNumber, string academicYear, string term);
    /// <summary>
    /// Start and end dates are nullable, so either end of the range can be left open.
    /// </summary>
    Task<ApiResponseDTO<List<DTOs.ParentPortalAttendanceDTO>>> GetAttendanceAsync(int parentId, string studentNumber, string academicYear, string term, DateTime? startDate, DateTime? endDate);
    Task<ApiResponseDTO<List<DTOs.ParentPortalAssessmentDTO>>> GetAssessmentAsync(int parentId, string studentNumber, string academicYear, string term);
    Task<ApiResponseDTO<DTOs.ParentPortalFinanceDTO>> GetFinanceAsync(int parentId, string studentNumber, string academicYear, string term);
    Task<ApiResponseDTO<List<DTOs.ParentPortalTimetableDTO>>> GetTimetableAsync(int parentId, string studentNumber, string academicYear, string term);
}
