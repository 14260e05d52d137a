/*
 * Issues and checks signed session tokens, and stores print artifact metadata as JSON files under
 * the content root's AppData/settings/print folders. GetConfig loads print-auth.json once and
 * caches it. The salt it holds is the HMAC key for both CreateSessionToken and
 * ValidateSessionToken, so a token verifies only while that salt stays the same. Artifact metadata
 * is kept as one file per artifact id.
 */
using Microsoft.AspNetCore.Hosting;
using PmsAdvanceReport.Models;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace PmsAdvanceReport.Data;

public sealed class PrintSecurityStore : IPrintSecurityStore
{
    /// <summary>Years a session token stays valid; the login cookie is given the same lifetime.</summary>
    public const int SessionLifetimeYears = 5;

    private readonly string _authFolder;
    private readonly string _artifactsFolder;
    /// <summary>
    /// Filled by the first GetConfig call and returned from then on, so later edits to
    /// print-auth.json are not seen by this instance.
    /// </summary>
    private PrintAuthConfig? _cachedConfig;
    private readonly JsonSerializerOptions _jsonOptions = new() { WriteIndented = true };

    public PrintSecurityStore(IWebHostEnvironment environment)
    {
        _authFolder = Path.Combine(environment.ContentRootPath, "AppData", "settings", "print", "auth");
        _artifactsFolder = Path.Combine(environment.ContentRootPath, "AppData", "settings", "print", "artifact-meta");
    }

    public PrintAuthConfig GetConfig()
    {
        if (_cachedConfig is not null)
        {
            return _cachedConfig;
        }

        Directory.CreateDirectory(_authFolder);
        var path = Path.Combine(_authFolder, "print-auth.json");

        if (File.Exists(path))
        {
            var raw = File.ReadAllText(path);
            // If the file holds the JSON literal null, a fresh default is used and cached, but it
            // is not written to disk.
            _cachedConfig = JsonSerializer.Deserialize<PrintAuthConfig>(raw) ?? CreateDefaultConfig();
            return _cachedConfig;
        }

        // With no file yet, a random salt is generated and saved, so tokens issued now still
        // validate after a restart.
        _cachedConfig = CreateDefaultConfig();
        File.WriteAllText(path, JsonSerializer.Serialize(_cachedConfig, _jsonOptions));
        return _cachedConfig;
    }

    public string CreateSessionToken()
    {
        var config = GetConfig();
        // The UTC issue time in round-trip "O" format and a dashless GUID are joined by '|'. The
        // GUID keeps two tokens issued at the same instant distinct.
        var payload = $"{DateTime.UtcNow:O}|{Guid.NewGuid():N}";
        using var hmac = new HMACSHA256(Convert.FromBase64String(config.SessionSalt));
        var signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(payload)));
        var token = $"{payload}|{signature}";
        // The result is Base64 of "time|guid|signature". Base64 never contains '|', so the
        // validator can take the last '|' piece as the signature.
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(token));
    }

    public bool ValidateSessionToken(string token)
    {
        if (string.IsNullOrWhiteSpace(token))
        {
            return false;
        }

        try
        {
            var decoded = Encoding.UTF8.GetString(Convert.FromBase64String(token));
            var parts = decoded.Split('|');
            // A token built by CreateSessionToken splits into exactly three parts: time, GUID and
            // signature.
            if (parts.Length < 3)
            {
                return false;
            }

            var payload = string.Join('|', parts.Take(parts.Length - 1));
            var signature = parts[^1];

            using var hmac = new HMACSHA256(Convert.FromBase64String(GetConfig().SessionSalt));
            var expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(payload)));
            // The signature is compared in constant time, and the token lives as long as the login
            // cookie: SessionLifetimeYears from the timestamp in the payload.
            var issued = DateTime.Parse(parts[0], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(signature), Encoding.UTF8.GetBytes(expected))
                && issued.AddYears(SessionLifetimeYears) > DateTime.UtcNow;
        }
        catch
        {
            // Bad Base64 in the token or the salt, or a timestamp that cannot be parsed, throws
            // inside the try and is reported as an invalid token.
            return false;
        }
    }

    public async Task SaveArtifactMetadataAsync(PrintArtifactMetadata metadata, CancellationToken cancellationToken = default)
    {
        Directory.CreateDirectory(_artifactsFolder);
        var path = Path.Combine(_artifactsFolder, $"{metadata.ArtifactId}.json");
        await File.WriteAllTextAsync(path, JsonSerializer.Serialize(metadata, _jsonOptions), cancellationToken);
    }

    public async Task<PrintArtifactMetadata?> GetArtifactMetadataAsync(string artifactId, CancellationToken cancellationToken = default)
    {
        // Creating the folder lets a first lookup succeed; a missing file yields null instead of
        // throwing.
        Directory.CreateDirectory(_artifactsFolder);
        var path = Path.Combine(_artifactsFolder, $"{artifactId}.json");
        if (!File.Exists(path))
        {
            return null;
        }

        var raw = await File.ReadAllTextAsync(path, cancellationToken);
        return JsonSerializer.Deserialize<PrintArtifactMetadata>(raw);
    }

    private static PrintAuthConfig CreateDefaultConfig()
    {
        return new PrintAuthConfig
        {
            SessionSalt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
        };
    }
}
