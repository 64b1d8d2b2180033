/*
 * Returns a fixed latest version and download link, read from no configuration, file or assembly.
 */
using Microsoft.AspNetCore.Mvc;

namespace LanvoVik.Controllers;

[ApiController]
[Route("api/update")]
public class UpdateController : ControllerBase
{
    [HttpGet("latest")]
    public IActionResult GetLatest()
    {
        return Ok(new { 
            latestVersion = "1.1.0", 
            downloadUrl = "https://downloads.example/downloads/DradebexWpf063.zip" 
        });
    }
}
