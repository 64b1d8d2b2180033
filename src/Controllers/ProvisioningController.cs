/*
 * Maps short provisioning codes to base URLs. Anyone can resolve a code, but listing, adding and
 * removing codes needs a matching X-Admin-Token header. LoadCodes reads the codes on every call:
 * it prefers a JSON store file and falls back to the Provisioning:Codes configuration section. The
 * write actions hold a shared semaphore around load, change and SaveCodes, so the first successful
 * write copies the configured codes into the file, and from then on the file alone decides. Lookup
 * tries the exact code first and then a case-insensitive match.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;

namespace LanvoVik.Controllers;

[ApiController]
[Route("api/provisioning")]
public class ProvisioningController : ControllerBase
{
    /// <summary>
    /// Static, so every controller instance shares this one semaphore even though ASP.NET Core
    /// creates a controller per request. It serializes the read-modify-write of the code store
    /// within this process.
    /// </summary>
    private static readonly SemaphoreSlim CodesLock = new(1, 1);
    private readonly IConfiguration _configuration;
    private readonly IWebHostEnvironment _environment;

    public ProvisioningController(IConfiguration configuration, IWebHostEnvironment environment)
    {
        _configuration = configuration;
        _environment = environment;
    }

    [HttpPost("resolve")]
    public ActionResult<ProvisioningResponseDto> Resolve([FromBody] ProvisioningRequestDto request)
    {
        if (request == null || string.IsNullOrWhiteSpace(request.Code))
        {
            return BadRequest(new { message = "Code is required." });
        }

        var codes = LoadCodes();
        // An empty store, with no file entries and no configured section, gets its own 404
        // message, separate from the one for an unknown code.
        if (codes.Count == 0)
        {
            return NotFound(new { message = "Provisioning codes are not configured." });
        }

        // Only the trimmed input is used, and it is echoed back as Code. For example, resolving '
        // abc ' against a stored 'ABC' returns Code 'abc'.
        var normalized = request.Code.Trim();
        if (!TryResolveCode(codes, normalized, out var baseUrl))
        {
            return NotFound(new { message = "Invalid provisioning code." });
        }

        var response = new ProvisioningResponseDto
        {
            Code = normalized,
            BaseUrl = baseUrl
        };

        return Ok(response);
    }

    [HttpGet("codes")]
    public ActionResult<Dictionary<string, string>> GetCodes()
    {
        if (!IsAdminRequest())
        {
            return Unauthorized(new { message = "Admin token required." });
        }

        var codes = LoadCodes();
        return Ok(codes);
    }

    [HttpPost("codes")]
    public async Task<ActionResult<Dictionary<string, string>>> UpsertCode([FromBody] ProvisioningCodeUpsertDto request)
    {
        if (!IsAdminRequest())
        {
            return Unauthorized(new { message = "Admin token required." });
        }

        if (request == null || string.IsNullOrWhiteSpace(request.Code) || string.IsNullOrWhiteSpace(request.BaseUrl))
        {
            return BadRequest(new { message = "Code and baseUrl are required." });
        }

        await CodesLock.WaitAsync();
        try
        {
            var codes = LoadCodes();
            // The indexer replaces a value only on an exact key match. Upserting 'abc' while 'ABC'
            // exists adds a second entry; Resolve then finds 'abc' exactly, but 'Abc' gets
            // whichever case-insensitive entry enumerates first.
            codes[request.Code.Trim()] = request.BaseUrl.Trim();
            SaveCodes(codes);
            return Ok(codes);
        }
        finally
        {
            CodesLock.Release();
        }
    }

    [HttpDelete("codes/{code}")]
    public async Task<ActionResult<Dictionary<string, string>>> DeleteCode(string code)
    {
        if (!IsAdminRequest())
        {
            return Unauthorized(new { message = "Admin token required." });
        }

        if (string.IsNullOrWhiteSpace(code))
        {
            return BadRequest(new { message = "Code is required." });
        }

        await CodesLock.WaitAsync();
        try
        {
            var codes = LoadCodes();
            // Remove uses the dictionary's own key comparison and does nothing for an absent code.
            // The store is still saved and 200 is still returned.
            codes.Remove(code.Trim());
            SaveCodes(codes);
            return Ok(codes);
        }
        finally
        {
            CodesLock.Release();
        }
    }

    /// <summary>
    /// Tries the dictionary's own lookup first, then scans for an ordinal case-insensitive key and
    /// returns the first match in enumeration order. baseUrl is empty when nothing matches.
    /// </summary>
    private static bool TryResolveCode(Dictionary<string, string> codes, string code, out string baseUrl)
    {
        if (codes.TryGetValue(code, out baseUrl))
        {
            return true;
        }

        foreach (var entry in codes)
        {
            if (string.Equals(entry.Key, code, StringComparison.OrdinalIgnoreCase))
            {
                baseUrl = entry.Value;
                return true;
            }
        }

        baseUrl = string.Empty;
        return false;
    }

    private bool IsAdminRequest()
    {
        // A missing or blank configured token makes every admin action return 401.
        var adminToken = _configuration["Provisioning:AdminToken"] ?? string.Empty;
        if (string.IsNullOrWhiteSpace(adminToken))
        {
            return false;
        }

        if (!Request.Headers.TryGetValue("X-Admin-Token", out var tokenValues))
        {
            return false;
        }

        // ToString joins repeated X-Admin-Token headers with commas, so several headers compare as
        // one combined string.
        return string.Equals(tokenValues.ToString(), adminToken, StringComparison.Ordinal);
    }

    private Dictionary<string, string> LoadCodes()
    {
        var path = GetCodesFilePath();
        // The file wins whenever it exists. Malformed JSON throws out of the calling action, while
        // a file holding JSON null falls through to configuration.
        if (System.IO.File.Exists(path))
        {
            var json = System.IO.File.ReadAllText(path);
            var fromFile = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(json);
            if (fromFile != null)
            {
                return fromFile;
            }
        }

        // Used until the first save creates the file.
        var codes = _configuration.GetSection("Provisioning:Codes").Get<Dictionary<string, string>>();
        return codes ?? new Dictionary<string, string>();
    }

    private void SaveCodes(Dictionary<string, string> codes)
    {
        var path = GetCodesFilePath();
        var json = System.Text.Json.JsonSerializer.Serialize(codes, new System.Text.Json.JsonSerializerOptions
        {
            WriteIndented = true
        });
        // Writes the whole dictionary, replacing any earlier file content.
        System.IO.File.WriteAllText(path, json);
    }

    private string GetCodesFilePath()
    {
        var file = _configuration["Provisioning:StoreFile"];
        if (!string.IsNullOrWhiteSpace(file))
        {
            // A relative StoreFile is resolved under the content root, so data/codes.json becomes
            // ContentRootPath/data/codes.json. Without the setting, the file is
            // provisioning-codes.json in that same root.
            return Path.IsPathRooted(file)
                ? file
                : Path.Combine(_environment.ContentRootPath, file);
        }

        return Path.Combine(_environment.ContentRootPath, "provisioning-codes.json");
    }

    public class ProvisioningRequestDto
    {
        public string Code { get; set; } = string.Empty;
    }

    public class ProvisioningResponseDto
    {
        public string Code { get; set; } = string.Empty;
        public string BaseUrl { get; set; } = string.Empty;
    }

    public class ProvisioningCodeUpsertDto
    {
        public string Code { get; set; } = string.Empty;
        public string BaseUrl { get; set; } = string.Empty;
    }
}
