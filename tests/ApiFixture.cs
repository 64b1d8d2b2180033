/*
 * Boots one test environment per collection: the constructor creates a temporary work folder,
 * starts a StandInServer database under it, then launches the built SchoolApi.dll with dotnet,
 * pointing its configuration at that database, the photo folder and a provisioning store file
 * through environment variables. StartApi blocks until the program's output reports that database
 * initialization finished or failed, so tests send requests only once start-up is over. Tests then
 * reach the program over Client through GetJson and Send, or the database directly with
 * ExecuteSql. Dispose stops the process before the database and then deletes the work folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using SqlServerStandIn;

namespace SchoolApi.Tests;

/// <summary>
/// Starts the SQL Server stand-in on a free loopback port, then the program itself (its built
/// SchoolApi.dll, as the README starts it) against that database, and waits until start-up
/// initialization has built the schema.
/// </summary>
public sealed class ApiFixture : IDisposable
{
    /// <summary>
    /// Holds the program's standard output and error lines; the output handlers run on other
    /// threads, so every read and write of the builder goes through lock (_log).
    /// </summary>
    private readonly StringBuilder _log = new();
    private Process? _api;

    public string WorkFolder { get; } = Directory.CreateTempSubdirectory("schoolapi-tests-").FullName;
    public StandInServer Database { get; }
    /// <summary>
    /// Requests go to port 5000 on loopback, unlike the database, whose port is only known once it
    /// has started.
    /// </summary>
    public HttpClient Client { get; } = new() { BaseAddress = new Uri("http://127.0.0.1:5000") };
    public string PhotoFolder => Path.Combine(WorkFolder, "photos");
    public const string AdminToken = "test-admin-token";

    public ApiFixture()
    {
        Directory.CreateDirectory(PhotoFolder);
        // The port actually used is read back from Database.Port inside ConnectionString, so the
        // database must be started before StartApi reads that string.
        Database = new StandInServer(Path.Combine(WorkFolder, "data"), 0);
        Database.Start();
        StartApi();
    }

    public string Log { get { lock (_log) return _log.ToString(); } }

    /// <summary>
    /// Rebuilt on each read from the current Database.Port; MultipleActiveResultSets lets one
    /// connection keep several open readers at once.
    /// </summary>
    public string ConnectionString => $"Server=127.0.0.1,{Database.Port};Database=SchoolDb;User ID=sa;Password=x;Encrypt=False;TrustServerCertificate=True;MultipleActiveResultSets=True";

    /// <summary>Runs SQL straight against the program's database, for rows no endpoint writes.</summary>
    public async Task ExecuteSql(string sql, params (string Name, object Value)[] parameters)
    {
        // Opens a fresh connection per call and disposes it afterwards; each parameter is added by
        // name with its SQL type inferred from the value, and the affected row count is discarded.
        await using var connection = new Microsoft.Data.SqlClient.SqlConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = new Microsoft.Data.SqlClient.SqlCommand(sql, connection);
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
        await command.ExecuteNonQueryAsync();
    }

    public void StartApi()
    {
        // Cleared so that after a StopApi/StartApi restart the wait below does not stop on the
        // previous run's completion line.
        lock (_log) _log.Clear();
        var connection = ConnectionString;
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = WorkFolder, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(ApiAssembly());
        // Double underscores map to nested configuration keys in ASP.NET Core, so these set
        // ConnectionStrings:LocalConnection and the like; both connection strings name the same
        // database.
        start.Environment["ConnectionStrings__LocalConnection"] = connection;
        start.Environment["ConnectionStrings__RemoteConnection"] = connection;
        start.Environment["ASPNETCORE_ENVIRONMENT"] = "Development";
        start.Environment["PhotoSettings__BasePath"] = PhotoFolder;
        start.Environment["Provisioning__AdminToken"] = AdminToken;
        start.Environment["Provisioning__StoreFile"] = Path.Combine(WorkFolder, "provisioning-codes.json");
        _api = Process.Start(start)!;
        // Handlers are attached before BeginOutputReadLine and BeginErrorReadLine start the
        // asynchronous reads, so every line reaches the log.
        _api.OutputDataReceived += (_, e) => { if (e.Data != null) lock (_log) _log.AppendLine(e.Data); };
        _api.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (_log) _log.AppendLine(e.Data); };
        _api.BeginOutputReadLine();
        _api.BeginErrorReadLine();

        // Polls the log every 200 ms for up to 90 seconds; a logged initialization failure also
        // ends the wait without an exception, so only the process exiting or the deadline passing
        // throws, with the log in the message.
        var deadline = DateTime.UtcNow.AddSeconds(90);
        while (!Log.Contains("Database initialization completed.") && !Log.Contains("Initialization failed."))
        {
            if (_api.HasExited || DateTime.UtcNow > deadline)
                throw new InvalidOperationException("The API did not start:\n" + Log);
            Thread.Sleep(200);
        }
    }

    public void StopApi()
    {
        // Kill(true) ends the whole process tree and WaitForExit waits until it has gone before
        // the handle is disposed; when no process was started the field is just left null.
        if (_api is { HasExited: false }) { _api.Kill(true); _api.WaitForExit(); }
        _api?.Dispose();
        _api = null;
    }

    private static string ApiAssembly()
    {
        // tests/bin/<Configuration>/net10.0 -> src/bin/<Configuration>/net10.0/SchoolApi.dll
        var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        // Example: a base directory of .../tests/bin/Debug/net10.0/ loses its trailing separator
        // first, so output.Name is net10.0 rather than empty; Parent.Name gives Debug, four
        // parents up is the repository root, and the result is
        // root/src/bin/Debug/net10.0/SchoolApi.dll.
        var configuration = output.Parent!.Name;
        var root = output.Parent.Parent!.Parent!.Parent!.FullName;
        return Path.Combine(root, "src", "bin", configuration, output.Name, "SchoolApi.dll");
    }

    public async Task<T> GetJson<T>(string url)
    {
        var response = await Client.GetAsync(url);
        // The body is read as text for the failure message; ReadFromJsonAsync can read it again
        // because GetAsync buffers the content by default.
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{url}: {(int)response.StatusCode} {body}");
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }

    /// <summary>Sends a request, checks the status code and returns the JSON body (default when not JSON).</summary>
    public async Task<JsonElement> Send(HttpMethod method, string url, object? body = null, HttpStatusCode expected = HttpStatusCode.OK)
    {
        using var request = new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) };
        using var response = await Client.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == expected, $"{method} {url}: {(int)response.StatusCode} {text}");
        // Only a media type containing json is parsed; otherwise the default JsonElement comes
        // back, on which GetProperty throws, and Clone detaches the returned root from the parsed
        // document.
        var json = response.Content.Headers.ContentType?.MediaType?.Contains("json") == true;
        return json ? JsonDocument.Parse(text).RootElement.Clone() : default;
    }

    public void Dispose()
    {
        // The program stops before the client and database are disposed; an IOException while
        // deleting the folder is ignored and leaves the folder behind.
        StopApi();
        Client.Dispose();
        Database.Dispose();
        try { Directory.Delete(WorkFolder, true); } catch (IOException) { }
    }
}

/// <summary>
/// xUnit creates one ApiFixture for every class marked [Collection("api")] and runs those classes
/// one after another, so they share one program process and one database.
/// </summary>
[CollectionDefinition("api")]
public sealed class ApiCollection : ICollectionFixture<ApiFixture> { }
