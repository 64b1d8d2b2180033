/*
 * Sets out the admin portal operations for departments, roles, subject categories, holidays, terms
 * and dashboard statistics. Every method returns its payload inside ApiResponseDTO, so callers
 * read success and message from the wrapper rather than from exceptions.
 */
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Common;
using LanvoVik.DTOs.Users;

namespace LanvoVik.Services.Admin;

/// <summary>
/// Service interface for Admin Portal operations
/// </summary>
public interface IAdminService
{
    // ==================== DEPARTMENT MANAGEMENT ====================
    Task<ApiResponseDTO<List<DepartmentDTO>>> GetDepartmentsAsync(bool? isActive = null);
    Task<ApiResponseDTO<DepartmentDTO>> GetDepartmentByIdAsync(int id);
    /// <summary>
    /// Creation returns an int payload while update and delete return a bool.
    /// </summary>
    Task<ApiResponseDTO<int>> SaveDepartmentAsync(CreateDepartmentDTO dto);
    Task<ApiResponseDTO<bool>> UpdateDepartmentAsync(UpdateDepartmentDTO dto);
    Task<ApiResponseDTO<bool>> DeleteDepartmentAsync(int id);


    // ==================== ROLE MANAGEMENT ====================
    Task<ApiResponseDTO<List<RoleDTO>>> GetRolesAsync(int? departmentId = null, bool? isActive = null);
    /// <summary>
    /// Roles can be listed by department and active state, and both filters are optional.
    /// </summary>
    Task<ApiResponseDTO<RoleDTO>> GetRoleByIdAsync(int id);
    Task<ApiResponseDTO<int>> SaveRoleAsync(CreateRoleDTO dto);
    Task<ApiResponseDTO<bool>> UpdateRoleAsync(UpdateRoleDTO dto);
    Task<ApiResponseDTO<bool>> DeleteRoleAsync(int id);

    // ==================== SUBJECT MANAGEMENT ====================
    Task<ApiResponseDTO<List<SubjectCategoryDTO>>> GetSubjectsAsync();
    Task<ApiResponseDTO<SubjectCategoryDTO>> GetSubjectByIdAsync(int id);
    /// <summary>
    /// Subjects use a single save method that takes the same DTO used for reading, and it returns a
    /// bool rather than an id.
    /// </summary>
    Task<ApiResponseDTO<bool>> SaveSubjectAsync(SubjectCategoryDTO dto);
    Task<ApiResponseDTO<bool>> DeleteSubjectAsync(int id);

    // ==================== HOLIDAY MANAGEMENT ====================
    Task<ApiResponseDTO<List<HolidayDTO>>> GetHolidaysAsync(HolidayFilterDTO filter = null);
    /// <summary>
    /// Holidays use separate create and update DTOs, unlike subjects and terms.
    /// </summary>
    Task<ApiResponseDTO<HolidayDTO>> GetHolidayByIdAsync(int holidayId);
    Task<ApiResponseDTO<int>> CreateHolidayAsync(CreateHolidayDTO dto);
    Task<ApiResponseDTO<bool>> UpdateHolidayAsync(UpdateHolidayDTO dto);
    Task<ApiResponseDTO<bool>> DeleteHolidayAsync(int holidayId);
    /// <summary>
    /// Holiday types are returned as plain strings rather than DTOs.
    /// </summary>
    Task<ApiResponseDTO<List<string>>> GetHolidayTypesAsync();

    // ==================== TERM MANAGEMENT ====================
    Task<ApiResponseDTO<List<AdminTermSettingsDTO>>> GetTermsAsync();
    /// <summary>
    /// Terms have no numeric id; each one is addressed by the academic year and term pair, both
    /// here and on delete.
    /// </summary>
    Task<ApiResponseDTO<AdminTermSettingsDTO>> GetTermByIdAsync(string academicYear, string term);
    /// <summary>
    /// Takes no arguments, so which term counts as active is decided by the implementation.
    /// </summary>
    Task<ApiResponseDTO<AdminTermSettingsDTO>> GetActiveTermAsync();
    Task<ApiResponseDTO<bool>> SaveTermAsync(AdminTermSettingsDTO dto);
    Task<ApiResponseDTO<bool>> DeleteTermAsync(string academicYear, string term);

    // ==================== DASHBOARD & ANALYTICS ====================
    Task<ApiResponseDTO<DashboardStatisticsDTO>> GetDashboardStatisticsAsync();
}
