/*
 * Exercises the running API through the shared "api" collection fixture. One test probes the
 * health, version and Swagger endpoints; the other restarts the program against its existing
 * database and reads the startup log, so it passes only if an earlier start already applied the
 * schema scripts.
 */
using System.Net;
using System.Text.Json;

namespace SchoolApi.Tests;

[Collection("api")]
public class StartTests(ApiFixture api)
{
    [Fact]
    public async Task Program_answers_health_version_and_swagger()
    {
        Assert.Equal("Healthy", await api.Client.GetStringAsync("/health"));

        var version = await api.GetJson<JsonElement>("/api/system/version");
        Assert.False(string.IsNullOrEmpty(version.GetProperty("service").GetString()));
        Assert.False(string.IsNullOrEmpty(version.GetProperty("version").GetString()));

        var swagger = await api.Client.GetAsync("/swagger/v1/swagger.json");
        Assert.Equal(HttpStatusCode.OK, swagger.StatusCode);
        Assert.Contains("/api/FeatureFlags", await swagger.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Start_creates_the_database_once_and_skips_unchanged_scripts()
    {
        api.StopApi();
        api.StartApi();
        // After the restart, the first script must be logged as skipped and no script may run at
        // all.
        Assert.Contains("Skipping script 001_FeatureFlags.sql", api.Log);
        Assert.DoesNotContain("Executing script", api.Log);

        foreach (var url in new[] { "/api/GradeScale", "/api/Subjects" })
        {
            var body = await api.GetJson<JsonElement>(url);
            Assert.True(body.GetProperty("success").GetBoolean(), url);
            Assert.Equal(JsonValueKind.Array, body.GetProperty("data").ValueKind);
        }
    }
}
