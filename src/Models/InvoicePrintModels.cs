/*
 * Defines the data used in invoice printing: stored print settings with the HTML template and
 * their file locations, login and session state, and request and result shapes for export,
 * artifacts and server-side dispatch. The save request carries settings and template together, and
 * the settings document adds the session plus the folders and paths where both live. Access mode
 * defaults in the login, session and artifact types come from the ArtifactAccessMode.Authenticated
 * constant.
 */
namespace PmsAdvanceReport.Models;

public sealed class InvoicePrintSettings
{
    /// <summary>
    /// A fresh object starts with a sample bill number and database file name, the visual editor
    /// mode and no default action.
    /// </summary>
    public string BillNo { get; set; } = "L-1";

    public string Db { get; set; } = "pms12.accdb";

    public string EditorMode { get; set; } = "visual";

    public string DefaultAction { get; set; } = "none";

    /// <summary>
    /// This list of default actions sits beside the single DefaultAction string, and the two are
    /// stored independently.
    /// </summary>
    public List<string> DefaultActions { get; set; } = new();

    public bool RunDefaultActionOnOpen { get; set; }

    public bool UseCustomTemplate { get; set; }

    public string OutputFolder { get; set; } = string.Empty;
    /// <summary>
    /// These defaults embed double-brace placeholders, so the stored values are patterns, not
    /// finished file names or text.
    /// </summary>
    public string ExportFileNamePattern { get; set; } = "invoice-{{header.invno}}.html";
    public string EmailTo { get; set; } = string.Empty;
    public string EmailSubject { get; set; } = "Invoice {{header.invno}}";
    public string ShareText { get; set; } = "Invoice {{header.invno}} - {{summary.grand}}";
    public string WhatsAppNumber { get; set; } = string.Empty;
    public string PrinterName { get; set; } = string.Empty;
    /// <summary>
    /// This is a plain string literal, while the other print types take their default from the
    /// ArtifactAccessMode.Authenticated constant.
    /// </summary>
    public string ArtifactAccessMode { get; set; } = "authenticated";
}

public sealed class InvoicePrintSettingsDocument
{
    public InvoicePrintSettings Settings { get; set; } = new();

    public PrintSessionState Session { get; set; } = new();

    /// <summary>
    /// The template HTML travels with the settings, alongside the paths of the settings file, the
    /// template file and the backups folder.
    /// </summary>
    public string TemplateHtml { get; set; } = string.Empty;

    public string SettingsFolder { get; set; } = string.Empty;

    public string SettingsFilePath { get; set; } = string.Empty;

    public string TemplateFilePath { get; set; } = string.Empty;

    public string BackupsFolder { get; set; } = string.Empty;
}

public sealed class InvoicePrintSettingsSaveRequest
{
    public InvoicePrintSettings Settings { get; set; } = new();

    public string TemplateHtml { get; set; } = string.Empty;
}

public sealed class InvoicePrintBackupResult
{
    public string BackupFolder { get; set; } = string.Empty;

    /// <summary>
    /// Both file paths are nullable, so callers must check each one before use.
    /// </summary>
    public string? SettingsFilePath { get; set; }

    public string? TemplateFilePath { get; set; }
}

public sealed class PrintLoginRequest
{
    public string AccessCode { get; set; } = string.Empty;
}

public sealed class PrintLoginResult
{
    public string SessionToken { get; set; } = string.Empty;

    /// <summary>
    /// The login result and the session state default their cache scope to the same literal.
    /// </summary>
    public string CacheScope { get; set; } = "public-cache";

    public string AccessMode { get; set; } = ArtifactAccessMode.Authenticated;
}

public sealed class PrinterInfo
{
    public string Name { get; set; } = string.Empty;

    public bool IsDefault { get; set; }
}

public sealed class PrintDispatchResult
{
    public List<PrintDispatchTaskResult> Results { get; set; } = new();
}

public sealed class PrintAutomationCapabilities
{
    public List<string> ServerActions { get; set; } = new();

    public List<string> BrowserActions { get; set; } = new();

    public string SampleUrl { get; set; } = string.Empty;

    public string Notes { get; set; } = string.Empty;
}

public sealed class InvoicePrintExportRequest
{
    public string Html { get; set; } = string.Empty;

    public string? OutputFolder { get; set; }

    public string? FileName { get; set; }
}

public sealed class InvoicePrintExportResult
{
    public string FilePath { get; set; } = string.Empty;
}

/// <summary>
/// Mirrors the login result, but keeps an authenticated flag in place of the session token.
/// </summary>
public sealed class PrintSessionState
{
    public bool IsAuthenticated { get; set; }

    public string CacheScope { get; set; } = "public-cache";

    public string AccessMode { get; set; } = ArtifactAccessMode.Authenticated;
}

/// <summary>
/// Stored metadata for one artifact; the result type below adds public URLs, and its PDF URL is
/// nullable just like the PDF path.
/// </summary>
public sealed class PrintArtifactMetadata
{
    public string ArtifactId { get; set; } = string.Empty;

    public string HtmlFilePath { get; set; } = string.Empty;

    public string? PdfFilePath { get; set; }

    public string AccessMode { get; set; } = ArtifactAccessMode.Authenticated;
}

public sealed class PrintArtifactRequest
{
    public string Html { get; set; } = string.Empty;

    public string FileName { get; set; } = string.Empty;

    public string? PdfFilePath { get; set; }
}

public sealed class PrintArtifactResult
{
    public string ArtifactId { get; set; } = string.Empty;

    public string HtmlFilePath { get; set; } = string.Empty;

    public string PublicHtmlUrl { get; set; } = string.Empty;

    public string? PdfFilePath { get; set; }

    public string? PublicPdfUrl { get; set; }
}

public sealed class PrintAuthConfig
{
    public string AccessCode { get; set; } = "<access-code>";

    public string SessionSalt { get; set; } = string.Empty;
}

/// <summary>
/// Server actions to run on one rendered invoice; null folder or file name leaves the choice to
/// the handler.
/// </summary>
public sealed class PrintDispatchRequest
{
    public List<string> Actions { get; set; } = new();

    public string Html { get; set; } = string.Empty;

    public string? OutputFolder { get; set; }

    public string? FileName { get; set; }

    public string? PrinterName { get; set; }
}

/// <summary>
/// Outcome of one dispatched action: the action name, a success flag, a message, and a file path
/// that may stay null.
/// </summary>
public sealed class PrintDispatchTaskResult
{
    public string Action { get; set; } = string.Empty;

    public bool Success { get; set; }

    public string Message { get; set; } = string.Empty;

    public string? FilePath { get; set; }
}
