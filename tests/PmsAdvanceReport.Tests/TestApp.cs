/*
 * Wraps the real program in a test host whose content root is a new temporary folder with a copy
 * of the program's appsettings.json. Settings passed to the constructor are stored and applied in
 * ConfigureWebHost as host settings. WithDatabase builds a SQLite file named pms12.accdb from the
 * stub SQL script in a fresh temp folder and sets Db:RootPath to that folder. OpenedClient then
 * uses /app/start to select that database on a client, as a user would.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;

namespace PmsAdvanceReport.Tests;

/// <summary>
/// The real Program in its own temporary content root, with the program's appsettings.json and
/// optional extra settings.
/// </summary>
public sealed class TestApp : WebApplicationFactory<Program>
{
    /// <summary>
    /// Resolved once, when the type is initialized; if no stubs folder is found, that
    /// initialization throws and every test using TestApp fails.
    /// </summary>
    public static readonly string Stubs = FindStubs();

    private readonly Dictionary<string, string?> _settings;

    public TestApp(Dictionary<string, string?>? settings = null)
    {
        _settings = settings ?? new();
        ContentRoot = Directory.CreateTempSubdirectory("pms-test-").FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), Path.Combine(ContentRoot, "appsettings.json"));
    }

    public string ContentRoot { get; }

    /// <summary>
    /// An app whose Db:RootPath holds pms12.accdb made from stubs/pms12.sql.
    /// </summary>
    public static TestApp WithDatabase()
    {
        var folder = Directory.CreateTempSubdirectory("pms-db-").FullName;
        CreateDatabase(Path.Combine(folder, "pms12.accdb"));
        return new TestApp(new() { ["Db:RootPath"] = folder });
    }

    public static void CreateDatabase(string path)
    {
        // With pooling off, disposing the connection releases the file instead of a pooled
        // connection keeping it open.
        using var connection = new SqliteConnection($"Data Source={path};Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        // The whole script runs as one command text, so it may hold several statements.
        command.CommandText = File.ReadAllText(Path.Combine(Stubs, "pms12.sql"));
        command.ExecuteNonQuery();
    }

    public HttpClient Client(bool followRedirects = true)
    {
        return CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = followRedirects });
    }

    /// <summary>
    /// A client whose session has opened pms12.accdb through /app/start, as a user does.
    /// </summary>
    public async Task<HttpClient> OpenedClient()
    {
        var client = Client(followRedirects: false);
        var response = await client.GetAsync("/app/start?db=pms12.accdb");
        // The client does not follow redirects, so this Location check confirms the start request
        // led to the dashboard.
        Assert.Equal("/Dashboard", response.Headers.Location?.OriginalString);
        return client;
    }

    public static async Task<JsonElement> Json(HttpResponseMessage response)
    {
        // The response body is the assertion message, so a failed request shows the server's error
        // text.
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseContentRoot(ContentRoot);
        foreach (var setting in _settings)
        {
            builder.UseSetting(setting.Key, setting.Value);
        }
    }

    private static string FindStubs()
    {
        // Walks from the test assembly folder up to the filesystem root; the nearest ancestor
        // holding stubs/pms12.sql wins.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir is not null; dir = dir.Parent)
        {
            var stubs = Path.Combine(dir.FullName, "stubs");
            if (File.Exists(Path.Combine(stubs, "pms12.sql")))
            {
                return stubs;
            }
        }

        throw new DirectoryNotFoundException("stubs/ was not found above the test assembly.");
    }
}
