/*
 * The asynchronous data-access contract for admin setup records: departments, roles, subject
 * categories, holidays, terms and dashboard statistics. Departments, roles and holidays are keyed
 * by an int id, while terms are keyed by an academic-year and term string pair. Creating and
 * updating use separate DTO types. Creates return an int and updates return a bool.
 */
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Users;

namespace LanvoVik.Repositories.Admin
{
    public interface IAdminRepository
    {
        // Department Operations
        Task<List<DepartmentDTO>> GetDepartmentsAsync(bool? isActive = null);
        Task<DepartmentDTO> GetDepartmentByIdAsync(int id);
        Task<int> SaveDepartmentAsync(CreateDepartmentDTO dto);
        Task<bool> UpdateDepartmentAsync(UpdateDepartmentDTO dto);
        Task<bool> DeleteDepartmentAsync(int id);

        // Role Operations
        Task<List<RoleDTO>> GetRolesAsync(int? departmentId = null, bool? isActive = null);
        Task<RoleDTO> GetRoleByIdAsync(int id);
        Task<int> SaveRoleAsync(CreateRoleDTO dto);
        Task<bool> UpdateRoleAsync(UpdateRoleDTO dto);
        Task<bool> DeleteRoleAsync(int id);

        // Subject Operations
        Task<List<SubjectCategoryDTO>> GetSubjectsAsync();
        Task<SubjectCategoryDTO> GetSubjectByIdAsync(int id);
        /// <summary>
        /// A single SubjectCategoryDTO type serves both reads and saves, and there is no separate
        /// update method, so this one call covers every write for subjects.
        /// </summary>
        Task<bool> SaveSubjectAsync(SubjectCategoryDTO dto);
        Task<bool> DeleteSubjectAsync(int id);

        // Holiday Operations
        Task<List<HolidayDTO>> GetHolidaysAsync(HolidayFilterDTO filter = null);
        Task<HolidayDTO> GetHolidayByIdAsync(int holidayId);
        Task<int> SaveHolidayAsync(CreateHolidayDTO dto);
        Task<bool> UpdateHolidayAsync(UpdateHolidayDTO dto);
        Task<bool> DeleteHolidayAsync(int holidayId);
        Task<List<string>> GetHolidayTypesAsync();

        // Term Management Operations
        Task<List<AdminTermSettingsDTO>> GetTermsAsync();
        /// <summary>
        /// A term has no numeric id here; the academic year and term strings together identify it.
        /// </summary>
        Task<AdminTermSettingsDTO> GetTermByIdAsync(string academicYear, string term);
        Task<AdminTermSettingsDTO> GetActiveTermAsync();
        Task<bool> SaveTermAsync(AdminTermSettingsDTO dto);
        Task<bool> DeleteTermAsync(string academicYear, string term);

        // Dashboard Operations
        Task<DashboardStatisticsDTO> GetDashboardStatisticsAsync();
    }
}
