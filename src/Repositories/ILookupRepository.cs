/*
 * Read-only lookup lists of departments and roles, each without parameters.
 */
using LanvoVik.Models.Lookups;

namespace LanvoVik.Repositories
{
    public interface ILookupRepository
    {
        Task<List<DepartmentLookup>> GetDepartmentsAsync();

        Task<List<RoleLookup>> GetRolesAsync();
    }
}
