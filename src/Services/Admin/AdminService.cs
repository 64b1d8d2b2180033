/*
 * Exposes admin operations on departments, roles, subjects, holidays, term settings and dashboard
 * statistics. Each method passes its call to the injected repository and wraps the outcome in an
 * ApiResponseDTO, using Ok for success and Error for failure. Write methods check required fields
 * or date order first, so invalid input returns an Error before the repository is called.
 * Repository results are then mapped to a success or an error: null lookups, false flags and
 * non-positive ints become Error responses. Any exception is caught and becomes an Error whose
 * text includes the exception message, so callers always get a response object.
 */
using LanvoVik.Repositories.Admin;
using LanvoVik.DTOs.Users;
using LanvoVik.DTOs.Admin;
using LanvoVik.DTOs.Common;

namespace LanvoVik.Services.Admin
{
    public class AdminService : IAdminService
    {
        /// <summary>
        /// This is the only dependency and the only state the service holds. It is assigned once in
        /// the constructor, and every method goes through it, so nothing is cached or carried
        /// between calls.
        /// </summary>
        private readonly IAdminRepository _repository;

        public AdminService(IAdminRepository repository)
        {
            _repository = repository;
        }

        public async Task<ApiResponseDTO<List<DepartmentDTO>>> GetDepartmentsAsync(bool? isActive = null)
        {
            // Every method uses this same try/catch shape. Exceptions thrown by the repository,
            // and a NullReferenceException from reading a property of a null dto in the write
            // methods, are caught below and returned as Error responses instead of propagating.
            try
            {
                // The isActive filter is forwarded unchanged, including null, so the repository
                // decides which departments match.
                var departments = await _repository.GetDepartmentsAsync(isActive);
                // The list is not inspected, so an empty result is still reported as a successful
                // operation.
                return ApiResponseDTO<List<DepartmentDTO>>.Ok(departments, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<DepartmentDTO>>.Error($"Error retrieving departments: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<DepartmentDTO>> GetDepartmentByIdAsync(int id)
        {
            try
            {
                var department = await _repository.GetDepartmentByIdAsync(id);
                // A null from the repository becomes a "not found" Error rather than an Ok
                // response carrying null data.
                if (department == null)
                {
                    return ApiResponseDTO<DepartmentDTO>.Error("Department not found");
                }
                return ApiResponseDTO<DepartmentDTO>.Ok(department, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<DepartmentDTO>.Error($"Error retrieving department: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<int>> SaveDepartmentAsync(CreateDepartmentDTO dto)
        {
            try
            {
                // IsNullOrWhiteSpace rejects null, empty and whitespace-only names such as "   ".
                // Because this check runs before the repository call, such names never reach
                // storage.
                if (string.IsNullOrWhiteSpace(dto.DepartmentName))
                {
                    return ApiResponseDTO<int>.Error("Department name is required");
                }

                var result = await _repository.SaveDepartmentAsync(dto);
                // Only a positive int counts as success, and that value is returned as the
                // response data. A result of 0 or a negative number falls through to the generic
                // failure message.
                if (result > 0)
                {
                    return ApiResponseDTO<int>.Ok(result, "Department saved successfully");
                }
                return ApiResponseDTO<int>.Error("Failed to save department");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<int>.Error($"Error saving department: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> UpdateDepartmentAsync(UpdateDepartmentDTO dto)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(dto.DepartmentName))
                {
                    return ApiResponseDTO<bool>.Error("Department name is required");
                }

                // The repository reports only true or false, so this service cannot tell why an
                // update did not happen.
                var result = await _repository.UpdateDepartmentAsync(dto);
                if (result)
                {
                    return ApiResponseDTO<bool>.Ok(true, "Department updated successfully");
                }
                // Any false result is reported as "not found", whatever the repository's actual
                // reason was.
                return ApiResponseDTO<bool>.Error("Department not found");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error updating department: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> DeleteDepartmentAsync(int id)
        {
            try
            {
                // The delete outcome is a plain bool. The message below therefore covers both a
                // missing record and one the repository refused to delete.
                var result = await _repository.DeleteDepartmentAsync(id);
                if (result)
                {
                    return ApiResponseDTO<bool>.Ok(true, "Department deleted successfully");
                }
                return ApiResponseDTO<bool>.Error("Department not found or cannot be deleted");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error deleting department: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<List<RoleDTO>>> GetRolesAsync(int? departmentId = null, bool? isActive = null)
        {
            try
            {
                // Both filters are optional and forwarded as given. Null for either one is passed
                // through without being turned into a default value.
                var roles = await _repository.GetRolesAsync(departmentId, isActive);
                return ApiResponseDTO<List<RoleDTO>>.Ok(roles, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<RoleDTO>>.Error($"Error retrieving roles: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<RoleDTO>> GetRoleByIdAsync(int id)
        {
            try
            {
                var role = await _repository.GetRoleByIdAsync(id);
                if (role == null)
                {
                    return ApiResponseDTO<RoleDTO>.Error("Role not found");
                }
                return ApiResponseDTO<RoleDTO>.Ok(role, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<RoleDTO>.Error($"Error retrieving role: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<int>> SaveRoleAsync(CreateRoleDTO dto)
        {
            try
            {
                // This is the same whitespace rule as for department names. Only the name is
                // checked here; other role fields, including any department link, go to the
                // repository unchecked.
                if (string.IsNullOrWhiteSpace(dto.RoleName))
                {
                    return ApiResponseDTO<int>.Error("Role name is required");
                }

                var result = await _repository.SaveRoleAsync(dto);
                if (result > 0)
                {
                    return ApiResponseDTO<int>.Ok(result, "Role saved successfully");
                }
                return ApiResponseDTO<int>.Error("Failed to save role");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<int>.Error($"Error saving role: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> UpdateRoleAsync(UpdateRoleDTO dto)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(dto.RoleName))
                {
                    return ApiResponseDTO<bool>.Error("Role name is required");
                }

                // A false result is reported as "Role not found", following the same mapping as
                // UpdateDepartmentAsync.
                var result = await _repository.UpdateRoleAsync(dto);
                if (result)
                {
                    return ApiResponseDTO<bool>.Ok(true, "Role updated successfully");
                }
                return ApiResponseDTO<bool>.Error("Role not found");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error updating role: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> DeleteRoleAsync(int id)
        {
            try
            {
                var result = await _repository.DeleteRoleAsync(id);
                if (result)
                {
                    return ApiResponseDTO<bool>.Ok(true, "Role deleted successfully");
                }
                return ApiResponseDTO<bool>.Error("Role not found or cannot be deleted");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error deleting role: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<List<SubjectCategoryDTO>>> GetSubjectsAsync()
        {
            try
            {
                // Unlike departments and roles, subjects take no filter arguments, and the full
                // list returned is passed through.
                var subjects = await _repository.GetSubjectsAsync();
                return ApiResponseDTO<List<SubjectCategoryDTO>>.Ok(subjects, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<SubjectCategoryDTO>>.Error($"Error retrieving subjects: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<SubjectCategoryDTO>> GetSubjectByIdAsync(int subjectId)
        {
            try
            {
                var subject = await _repository.GetSubjectByIdAsync(subjectId);
                if (subject == null)
                {
                    return ApiResponseDTO<SubjectCategoryDTO>.Error("Subject not found");
                }
                return ApiResponseDTO<SubjectCategoryDTO>.Ok(subject, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<SubjectCategoryDTO>.Error($"Error retrieving subject: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> SaveSubjectAsync(SubjectCategoryDTO dto)
        {
            try
            {
                // Both fields are required, and the || means either one being null, empty or blank
                // rejects the whole request. For example, a subject with a valid code but a blank
                // name is rejected.
                if (string.IsNullOrWhiteSpace(dto.SubjectCode) || string.IsNullOrWhiteSpace(dto.SubjectName))
                {
                    return ApiResponseDTO<bool>.Error("Subject code and name are required");
                }

                var result = await _repository.SaveSubjectAsync(dto);
                // This save reports only a bool and returns no identifier, unlike
                // SaveDepartmentAsync and SaveRoleAsync, which return the repository's int.
                return result
                    ? ApiResponseDTO<bool>.Ok(true, "Subject saved successfully")
                    : ApiResponseDTO<bool>.Error("Failed to save subject");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error saving subject: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> DeleteSubjectAsync(int subjectId)
        {
            try
            {
                var result = await _repository.DeleteSubjectAsync(subjectId);
                // Any false result from the repository is reported as "Subject not found".
                return result
                    ? ApiResponseDTO<bool>.Ok(true, "Subject deleted successfully")
                    : ApiResponseDTO<bool>.Error("Subject not found");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error deleting subject: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<List<HolidayDTO>>> GetHolidaysAsync(HolidayFilterDTO? filter = null)
        {
            try
            {
                // The filter is optional and is forwarded as is, null included. Filtering rules
                // live in the repository, not here.
                var holidays = await _repository.GetHolidaysAsync(filter);
                return ApiResponseDTO<List<HolidayDTO>>.Ok(holidays, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<HolidayDTO>>.Error($"Error retrieving holidays: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<HolidayDTO>> GetHolidayByIdAsync(int holidayId)
        {
            try
            {
                var holiday = await _repository.GetHolidayByIdAsync(holidayId);
                if (holiday == null)
                {
                    return ApiResponseDTO<HolidayDTO>.Error("Holiday not found");
                }
                return ApiResponseDTO<HolidayDTO>.Ok(holiday, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<HolidayDTO>.Error($"Error retrieving holiday: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<int>> CreateHolidayAsync(CreateHolidayDTO dto)
        {
            try
            {
                // The title must not be null or blank. Other fields are checked only for date
                // order on the next step.
                if (string.IsNullOrWhiteSpace(dto.Title))
                {
                    return ApiResponseDTO<int>.Error("Holiday title is required");
                }

                // The comparison is strict, so a holiday whose start and end dates are equal
                // passes as a one-day holiday, even though the message says "before". Only an end
                // earlier than the start is rejected.
                if (dto.StartDate > dto.EndDate)
                {
                    return ApiResponseDTO<int>.Error("Start date must be before end date");
                }

                // Creation goes through SaveHolidayAsync. As with departments, only a positive int
                // counts as success and is returned as data.
                var result = await _repository.SaveHolidayAsync(dto);
                if (result > 0)
                {
                    return ApiResponseDTO<int>.Ok(result, "Holiday created successfully");
                }
                return ApiResponseDTO<int>.Error("Failed to create holiday");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<int>.Error($"Error creating holiday: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> UpdateHolidayAsync(UpdateHolidayDTO dto)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(dto.Title))
                {
                    return ApiResponseDTO<bool>.Error("Holiday title is required");
                }

                // This is the same title and date-order rule as CreateHolidayAsync, so a one-day
                // holiday is also allowed on update.
                if (dto.StartDate > dto.EndDate)
                {
                    return ApiResponseDTO<bool>.Error("Start date must be before end date");
                }

                var result = await _repository.UpdateHolidayAsync(dto);
                if (result)
                {
                    return ApiResponseDTO<bool>.Ok(true, "Holiday updated successfully");
                }
                // Any false result is reported as "Holiday not found".
                return ApiResponseDTO<bool>.Error("Holiday not found");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error updating holiday: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> DeleteHolidayAsync(int holidayId)
        {
            try
            {
                var result = await _repository.DeleteHolidayAsync(holidayId);
                if (result)
                {
                    return ApiResponseDTO<bool>.Ok(true, "Holiday deleted successfully");
                }
                return ApiResponseDTO<bool>.Error("Holiday not found");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error deleting holiday: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<List<string>>> GetHolidayTypesAsync()
        {
            try
            {
                // The holiday type names come straight from the repository, and an empty list is
                // still a success.
                var types = await _repository.GetHolidayTypesAsync();
                return ApiResponseDTO<List<string>>.Ok(types, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<string>>.Error($"Error retrieving holiday types: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<List<AdminTermSettingsDTO>>> GetTermsAsync()
        {
            try
            {
                // All term settings are returned, with no filter and no checks on the list.
                var terms = await _repository.GetTermsAsync();
                return ApiResponseDTO<List<AdminTermSettingsDTO>>.Ok(terms, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<List<AdminTermSettingsDTO>>.Error($"Error retrieving terms: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<AdminTermSettingsDTO>> GetTermByIdAsync(string academicYear, string term)
        {
            try
            {
                // A term setting is looked up by the pair of academicYear and term strings.
                // Neither string is validated here, so null or empty values go straight to the
                // repository.
                var termSetting = await _repository.GetTermByIdAsync(academicYear, term);
                if (termSetting == null)
                {
                    return ApiResponseDTO<AdminTermSettingsDTO>.Error("Term setting not found");
                }
                return ApiResponseDTO<AdminTermSettingsDTO>.Ok(termSetting, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<AdminTermSettingsDTO>.Error($"Error retrieving term: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<AdminTermSettingsDTO>> GetActiveTermAsync()
        {
            try
            {
                // A null result means the repository found no active term and becomes an Error
                // response. Choosing which term is active is left to the repository.
                var activeTerm = await _repository.GetActiveTermAsync();
                if (activeTerm == null)
                {
                    return ApiResponseDTO<AdminTermSettingsDTO>.Error("No active term found");
                }
                return ApiResponseDTO<AdminTermSettingsDTO>.Ok(activeTerm, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<AdminTermSettingsDTO>.Error($"Error retrieving active term: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> SaveTermAsync(AdminTermSettingsDTO dto)
        {
            try
            {
                // This check is stricter than the holiday rule. Because of >=, a term whose start
                // date equals its end date is rejected.
                if (dto.StartDate >= dto.EndDate)
                {
                    return ApiResponseDTO<bool>.Error("Start date must be before end date");
                }

                // Together with the check above, the three dates must strictly ascend: start
                // before end, and end before NextTermBegin. A term that ends on the same day the
                // next term begins is rejected.
                if (dto.EndDate >= dto.NextTermBegin)
                {
                    return ApiResponseDTO<bool>.Error("End date must be before next term date");
                }

                // Only a success flag comes back. This one method takes the full settings object,
                // and no identifier is returned.
                var result = await _repository.SaveTermAsync(dto);
                return result
                    ? ApiResponseDTO<bool>.Ok(true, "Term setting saved successfully")
                    : ApiResponseDTO<bool>.Error("Failed to save term setting");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error saving term: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<bool>> DeleteTermAsync(string academicYear, string term)
        {
            try
            {
                // The same two-string key as GetTermByIdAsync is used, and a false result is
                // reported as "Term setting not found".
                var result = await _repository.DeleteTermAsync(academicYear, term);
                return result
                    ? ApiResponseDTO<bool>.Ok(true, "Term setting deleted successfully")
                    : ApiResponseDTO<bool>.Error("Term setting not found");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<bool>.Error($"Error deleting term: {ex.Message}");
            }
        }

        public async Task<ApiResponseDTO<DashboardStatisticsDTO>> GetDashboardStatisticsAsync()
        {
            try
            {
                // The statistics object is returned as given, with no null check, so any result
                // the repository produces is wrapped in an Ok response.
                var stats = await _repository.GetDashboardStatisticsAsync();
                return ApiResponseDTO<DashboardStatisticsDTO>.Ok(stats, "Operation successful");
            }
            catch (Exception ex)
            {
                return ApiResponseDTO<DashboardStatisticsDTO>.Error($"Error retrieving statistics: {ex.Message}");
            }
        }
    }
}
