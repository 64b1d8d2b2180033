/*
 * Reports the running assembly's version and informational version under a fixed service name,
 * using Unknown for either when absent.
 */
using Microsoft.AspNetCore.Mvc;
using System.Reflection;

namespace LanvoVik.Controllers;

[ApiController]
[Route("api/system")]
public class SystemController : ControllerBase
{
    [HttpGet("version")]
    public IActionResult GetVersion()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var version = assembly.GetName().Version?.ToString() ?? "Unknown";
        // The informational version attribute can carry text beyond the numeric version, so both
        // are returned.
        var informationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "Unknown";
        
        return Ok(new { 
            service = "SchoolEasyApi",
            version,
            informationalVersion
        });
    }
}
