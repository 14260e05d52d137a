/*
 * Stores invoice print settings and their HTML template as files under AppData/settings/print in
 * the content root, and writes backups and exported invoice HTML beside them. Every public method
 * first makes sure the folder tree exists. Every settings object goes through Normalize before it
 * is returned or written, so callers always see trimmed, defaulted values. Load reads whatever
 * files are present, Save overwrites both live files, Backup writes the given settings and
 * template to a new timestamped folder without touching the live files, and ExportHtml writes
 * caller-supplied HTML to a resolved folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using PmsAdvanceReport.Models;

namespace PmsAdvanceReport.Data;

public sealed class InvoicePrintSettingsStore : IInvoicePrintSettingsStore
{
    private const string SettingsFileName = "invoice-print.settings.json";
    private const string TemplateFileName = "invoice-print.template.html";

    private readonly string _settingsRoot;
    /// <summary>
    /// The same indented options are used for both writing and reading, so the saved JSON stays
    /// readable by hand.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new() { WriteIndented = true };

    public InvoicePrintSettingsStore(IWebHostEnvironment environment)
    {
        _settingsRoot = Path.Combine(environment.ContentRootPath, "AppData", "settings", "print");
    }

    public async Task<InvoicePrintSettingsDocument> LoadAsync(CancellationToken cancellationToken = default)
    {
        EnsureFolders();

        var settingsPath = GetSettingsPath();
        var templatePath = GetTemplatePath();

        var settings = new InvoicePrintSettings();
        // A missing settings file, or one whose JSON is the null literal, gives default settings,
        // while malformed JSON throws.
        if (File.Exists(settingsPath))
        {
            await using var settingsStream = File.OpenRead(settingsPath);
            settings = await JsonSerializer.DeserializeAsync<InvoicePrintSettings>(settingsStream, _jsonOptions, cancellationToken)
                ?? new InvoicePrintSettings();
        }

        // A missing template comes back as an empty string rather than an error.
        var templateHtml = File.Exists(templatePath)
            ? await File.ReadAllTextAsync(templatePath, cancellationToken)
            : string.Empty;

        return BuildDocument(Normalize(settings), templateHtml);
    }

    public async Task<InvoicePrintSettingsDocument> SaveAsync(InvoicePrintSettingsSaveRequest request, CancellationToken cancellationToken = default)
    {
        EnsureFolders();
        var normalized = Normalize(request.Settings);
        // Settings are written before the template, so if writing the template fails, the new
        // settings sit beside the old template.
        await WriteSettingsAsync(normalized, cancellationToken);
        await File.WriteAllTextAsync(GetTemplatePath(), request.TemplateHtml ?? string.Empty, cancellationToken);
        return BuildDocument(normalized, request.TemplateHtml ?? string.Empty);
    }

    public async Task<InvoicePrintBackupResult> BackupAsync(InvoicePrintSettingsSaveRequest request, CancellationToken cancellationToken = default)
    {
        EnsureFolders();

        var normalized = Normalize(request.Settings);
        // The timestamp has one-second resolution, so two backups in the same second share a
        // folder and the later one overwrites the earlier files.
        var timestamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        var backupFolder = Path.Combine(_settingsRoot, "backups", timestamp);
        Directory.CreateDirectory(backupFolder);

        var settingsPath = Path.Combine(backupFolder, SettingsFileName);
        var templatePath = Path.Combine(backupFolder, TemplateFileName);

        // File.Create truncates any existing file, and the using block closes the stream before
        // the template is written.
        await using (var stream = File.Create(settingsPath))
            await JsonSerializer.SerializeAsync(stream, normalized, _jsonOptions, cancellationToken);

        await File.WriteAllTextAsync(templatePath, request.TemplateHtml ?? string.Empty, cancellationToken);

        return new InvoicePrintBackupResult
        {
            BackupFolder = backupFolder,
            SettingsFilePath = settingsPath,
            TemplateFilePath = templatePath
        };
    }

    public async Task<InvoicePrintExportResult> ExportHtmlAsync(InvoicePrintExportRequest request, CancellationToken cancellationToken = default)
    {
        // Blank HTML is rejected before any folder or file is created.
        if (string.IsNullOrWhiteSpace(request.Html))
            throw new InvalidOperationException("HTML content is required.");

        EnsureFolders();

        var folder = ResolveOutputFolder(request.OutputFolder);
        Directory.CreateDirectory(folder);

        var fileName = SanitizeFileName(request.FileName);
        var filePath = Path.Combine(folder, fileName);
        await File.WriteAllTextAsync(filePath, request.Html, cancellationToken);

        return new InvoicePrintExportResult
        {
            FilePath = filePath
        };
    }

    /// <summary>
    /// The paths reported to the caller are recomputed from the settings root rather than taken
    /// from where anything was read.
    /// </summary>
    private InvoicePrintSettingsDocument BuildDocument(InvoicePrintSettings settings, string templateHtml)
    {
        return new InvoicePrintSettingsDocument
        {
            Settings = settings,
            TemplateHtml = templateHtml,
            SettingsFolder = _settingsRoot,
            SettingsFilePath = GetSettingsPath(),
            TemplateFilePath = GetTemplatePath(),
            BackupsFolder = Path.Combine(_settingsRoot, "backups")
        };
    }

    /// <summary>
    /// Overwrites the live settings file in place through File.Create.
    /// </summary>
    private async Task WriteSettingsAsync(InvoicePrintSettings settings, CancellationToken cancellationToken)
    {
        await using var settingsStream = File.Create(GetSettingsPath());
        await JsonSerializer.SerializeAsync(settingsStream, settings, _jsonOptions, cancellationToken);
    }

    /// <summary>
    /// Creating a folder that already exists does nothing, so each public method can call this
    /// first without checks.
    /// </summary>
    private void EnsureFolders()
    {
        Directory.CreateDirectory(_settingsRoot);
        Directory.CreateDirectory(Path.Combine(_settingsRoot, "backups"));
        Directory.CreateDirectory(Path.Combine(_settingsRoot, "exports"));
    }

    private string GetSettingsPath()
    {
        return Path.Combine(_settingsRoot, SettingsFileName);
    }

    private string GetTemplatePath()
    {
        return Path.Combine(_settingsRoot, TemplateFileName);
    }

    private string ResolveOutputFolder(string configuredPath)
    {
        // A blank path means the exports folder under the settings root. A relative path such as
        // out resolves to out under the settings root, and a rooted path is used exactly as given.
        if (string.IsNullOrWhiteSpace(configuredPath))
            return Path.Combine(_settingsRoot, "exports");

        if (!Path.IsPathRooted(configuredPath))
            return Path.Combine(_settingsRoot, configuredPath);

        return configuredPath;
    }

    /// <summary>
    /// Falls back to a timestamped name, replaces every character that is invalid in file names
    /// with a dash, and adds .html when no such extension is present. For example, Inv/01 becomes
    /// Inv-01.html, and report.HTML is kept as it is.
    /// </summary>
    private static string SanitizeFileName(string fileName)
    {
        var safe = string.IsNullOrWhiteSpace(fileName)
            ? $"invoice-{DateTime.Now:yyyyMMdd-HHmmss}.html"
            : fileName.Trim();

        foreach (var invalidChar in Path.GetInvalidFileNameChars())
            safe = safe.Replace(invalidChar, '-');

        if (!safe.EndsWith(".html", StringComparison.OrdinalIgnoreCase))
            safe += ".html";

        return safe;
    }

    /// <summary>
    /// Changes and returns the same instance, or a new default one for null, so the caller's object
    /// is altered too. EditorMode is kept only as source, otherwise visual. ArtifactAccessMode
    /// matches Public or Private ignoring case, and anything else becomes Authenticated.
    /// </summary>
    private static InvoicePrintSettings Normalize(InvoicePrintSettings settings)
    {
        settings ??= new InvoicePrintSettings();
        settings.BillNo = string.IsNullOrWhiteSpace(settings.BillNo) ? "L-1" : settings.BillNo.Trim();
        settings.Db = string.IsNullOrWhiteSpace(settings.Db) ? "pms12.accdb" : settings.Db.Trim();
        settings.EditorMode = string.Equals(settings.EditorMode, "source", StringComparison.OrdinalIgnoreCase) ? "source" : "visual";
        settings.DefaultAction = string.IsNullOrWhiteSpace(settings.DefaultAction) ? "none" : settings.DefaultAction.Trim().ToLowerInvariant();
        // Trims, lower-cases, drops blanks and deduplicates, so [" Print", "print", ""] becomes
        // ["print"]. An empty result falls back to DefaultAction when that is not none, then to
        // none, so the list is never empty.
        settings.DefaultActions = (settings.DefaultActions ?? new List<string>())
            .Where(action => !string.IsNullOrWhiteSpace(action))
            .Select(action => action.Trim().ToLowerInvariant())
            .Distinct()
            .ToList();
        if (settings.DefaultActions.Count == 0 && settings.DefaultAction != "none")
            settings.DefaultActions.Add(settings.DefaultAction);
        if (settings.DefaultActions.Count == 0)
            settings.DefaultActions.Add("none");
        settings.OutputFolder = settings.OutputFolder?.Trim() ?? string.Empty;
        // The default patterns keep their {{...}} placeholders as literal text, and nothing in
        // this class fills them in.
        settings.ExportFileNamePattern = string.IsNullOrWhiteSpace(settings.ExportFileNamePattern)
            ? "invoice-{{header.invno}}.html"
            : settings.ExportFileNamePattern.Trim();
        settings.EmailTo = settings.EmailTo?.Trim() ?? string.Empty;
        settings.EmailSubject = string.IsNullOrWhiteSpace(settings.EmailSubject)
            ? "Invoice {{header.invno}}"
            : settings.EmailSubject.Trim();
        settings.ShareText = string.IsNullOrWhiteSpace(settings.ShareText)
            ? "Invoice {{header.invno}} - {{summary.grand}}"
            : settings.ShareText.Trim();
        settings.WhatsAppNumber = settings.WhatsAppNumber?.Trim() ?? string.Empty;
        settings.PrinterName = settings.PrinterName?.Trim() ?? string.Empty;
        settings.ArtifactAccessMode = string.Equals(settings.ArtifactAccessMode, ArtifactAccessMode.Public, StringComparison.OrdinalIgnoreCase)
            ? ArtifactAccessMode.Public
            : string.Equals(settings.ArtifactAccessMode, ArtifactAccessMode.Private, StringComparison.OrdinalIgnoreCase)
                ? ArtifactAccessMode.Private
                : ArtifactAccessMode.Authenticated;

        return settings;
    }
}
