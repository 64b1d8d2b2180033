/*
 * Fetches the manifest with a new HttpClient, compares its version with the running assembly's,
 * downloads the package as a zip and then starts the updater process. The three early exits (no
 * manifest URL, nothing newer, no updater) only log; network, JSON and file errors are not caught
 * and reach the caller.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Reflection;

namespace LanvoVik.Services.Updates
{
    /// <summary>
    /// Checks the API update manifest (ApiUpdate:ManifestUrl, the same shape as /api/update/latest),
    /// downloads a newer build into ApiUpdate:DownloadFolder and starts ApiUpdate:UpdaterPath with the
    /// downloaded file and the install folder. An empty manifest or updater setting turns the step off.
    /// </summary>
    public class ApiAutoUpdateService
    {
        private readonly IConfiguration _configuration;
        private readonly ILogger<ApiAutoUpdateService> _logger;

        public ApiAutoUpdateService(IConfiguration configuration, ILogger<ApiAutoUpdateService> logger)
        {
            _configuration = configuration;
            _logger = logger;
        }

        public async Task CheckDownloadAndTriggerAsync()
        {
            var manifestUrl = _configuration["ApiUpdate:ManifestUrl"];
            if (string.IsNullOrWhiteSpace(manifestUrl))
            {
                _logger.LogInformation("API update check skipped: no manifest configured.");
                return;
            }

            using var http = new HttpClient();
            var manifest = await http.GetFromJsonAsync<UpdateManifest>(manifestUrl);
            var current = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0);
            if (manifest == null || !Version.TryParse(manifest.LatestVersion, out var latest) || latest <= current)
            {
                _logger.LogInformation("API is up to date ({Version}).", current);
                return;
            }

            var folder = _configuration["ApiUpdate:DownloadFolder"];
            if (string.IsNullOrWhiteSpace(folder))
                folder = Path.Combine(AppContext.BaseDirectory, "updates");
            Directory.CreateDirectory(folder);
            // The file name comes from the parsed version, e.g. api-1.3.zip; a second run for the
            // same version overwrites it, since File.Create truncates.
            var package = Path.Combine(folder, $"api-{latest}.zip");

            // Both streams are disposed before the updater starts, so the zip is complete and
            // closed when it is handed over.
            await using (var download = await http.GetStreamAsync(manifest.DownloadUrl))
            await using (var file = File.Create(package))
                await download.CopyToAsync(file);
            _logger.LogInformation("Downloaded API {Version} to {Package}.", latest, package);

            var updater = _configuration["ApiUpdate:UpdaterPath"];
            if (string.IsNullOrWhiteSpace(updater))
            {
                _logger.LogWarning("API update downloaded but not started: no updater configured.");
                return;
            }

            // Each ArgumentList entry is passed as one argument, spaces included; the process is
            // not awaited, so this method returns once it has started.
            Process.Start(new ProcessStartInfo(updater) { ArgumentList = { package, AppContext.BaseDirectory }, UseShellExecute = false });
            _logger.LogInformation("API update {Version} triggered.", latest);
        }

        /// <summary>
        /// GetFromJsonAsync uses web defaults, so camelCase JSON names such as latestVersion bind
        /// to these properties.
        /// </summary>
        private sealed class UpdateManifest
        {
            public string LatestVersion { get; set; } = string.Empty;
            public string DownloadUrl { get; set; } = string.Empty;
        }
    }
}
