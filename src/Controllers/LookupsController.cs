/*
 * Serves department and role lists for lookup use by reading them straight from the lookup
 * repository and returning them with 200. Neither action catches exceptions, so repository
 * failures reach the ASP.NET Core pipeline unhandled here.
 */
using Microsoft.AspNetCore.Mvc;
using LanvoVik.Repositories;

namespace LanvoVik.Controllers;

[ApiController]
[Route("api/[controller]")]
public class LookupsController : ControllerBase
{
    private readonly ILookupRepository _lookupRepository;

    public LookupsController(ILookupRepository lookupRepository)
    {
        _lookupRepository = lookupRepository;
    }

    /// <summary>
    /// Get all departments for lookup
    /// </summary>
    [HttpGet("departments")]
    public async Task<ActionResult<List<Models.Lookups.DepartmentLookup>>> GetDepartments()
    {
        var departments = await _lookupRepository.GetDepartmentsAsync();
        return Ok(departments);
    }

    /// <summary>
    /// Get all roles for lookup
    /// </summary>
    [HttpGet("roles")]
    public async Task<ActionResult<List<Models.Lookups.RoleLookup>>> GetRoles()
    {
        var roles = await _lookupRepository.GetRolesAsync();
        return Ok(roles);
    }
}
