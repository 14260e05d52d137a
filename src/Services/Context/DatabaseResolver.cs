/*
 * Turns a database name into an existing file path. It reduces the name to its file-name part,
 * probes a fixed order of folders and returns the first file found.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace PmsAdvanceReport.Services.Context;

public class DatabaseResolver
{
    private readonly IWebHostEnvironment _environment;
    private readonly IConfiguration _configuration;

    public DatabaseResolver(IWebHostEnvironment environment, IConfiguration configuration)
    {
        _environment = environment;
        _configuration = configuration;
    }

    public string? GetDefaultDatabaseName()
    {
        return _configuration["Db:AccdbPath"];
    }

    public string ResolveDatabasePath(string databaseName)
    {
        // The name is trimmed and only its file name is kept, so a path such as data/x.accdb or a
        // full configured path becomes x.accdb. Null or blank input ends up blank and throws.
        var safeFileName = Path.GetFileName(databaseName?.Trim());
        if (string.IsNullOrWhiteSpace(safeFileName))
        {
            throw new InvalidOperationException("Database name is required.");
        }

        foreach (var candidate in GetCandidatePaths(safeFileName))
        {
            if (File.Exists(candidate))
            {
                return candidate;
            }
        }

        throw new FileNotFoundException($"Database file was not found for '{safeFileName}'.");
    }

    /// <summary>
    /// Candidates are yielded lazily in priority order: the app base directory, the content root,
    /// its AppData folder, the configured Db:RootPath if set, and then a fixed local folder in
    /// Development only.
    /// </summary>
    private IEnumerable<string> GetCandidatePaths(string databaseName)
    {
        yield return Path.Combine(AppContext.BaseDirectory, databaseName);
        yield return Path.Combine(_environment.ContentRootPath, databaseName);
        yield return Path.Combine(_environment.ContentRootPath, "AppData", databaseName);

        var configuredRoot = _configuration["Db:RootPath"];
        if (!string.IsNullOrWhiteSpace(configuredRoot))
        {
            yield return Path.Combine(configuredRoot, databaseName);
        }

        if (_environment.IsDevelopment())
        {
            yield return Path.Combine(@"C:\Work\PmsCollection\PMSWNET\bin\Release", databaseName);
        }
    }
}
