/*
 * Handles server-side invoice print automation. It reports the available browser and server action
 * names, lists the machine's printers through a PowerShell query, and stores HTML (optionally with
 * a PDF) as shareable artifacts under the web root. RunAsync normalizes the requested action names
 * and calls one handler per action. The save, print and PDF handlers first write the HTML through
 * the settings store's export; print and PDF then hand that file to Microsoft Edge as a separate
 * process. Every handler turns its own exception into a failed result, so one failing action never
 * stops the others.
 */
using System.Diagnostics;
using System.Text.Json;
using PmsAdvanceReport.Data;
using PmsAdvanceReport.Models;
using PmsAdvanceReport.Services.PrintAutomation;

namespace PmsAdvanceReport.Services.PrintAutomation;

public sealed class PrintAutomationService : IPrintAutomationService
{
    private readonly IInvoicePrintSettingsStore _settingsStore;
    private readonly IWebHostEnvironment _environment;
    private readonly IPrintSecurityStore _securityStore;

    public PrintAutomationService(
        IInvoicePrintSettingsStore settingsStore,
        IWebHostEnvironment environment,
        IPrintSecurityStore securityStore)
    {
        _settingsStore = settingsStore;
        _environment = environment;
        _securityStore = securityStore;
    }

    /// <summary>
    /// The ServerActions names are the same strings RunAsync matches in its switch, so adding a
    /// server action means updating both places.
    /// </summary>
    public PrintAutomationCapabilities GetCapabilities()
    {
        return new PrintAutomationCapabilities
        {
            BrowserActions =
            [
                "browser-print",
                "browser-email",
                "browser-whatsapp-web",
                "browser-whatsapp-app",
                "browser-share-text",
                "browser-share-file",
                "browser-share-both"
            ],
            ServerActions =
            [
                "server-save",
                "server-save-pdf",
                "server-print",
                "server-send-text",
                "server-send-file",
                "server-send-both"
            ],
            Notes = "Server actions are isolated here because they depend on local machine capability. Browser actions stay in React.",
            SampleUrl = "/Bill/Print?billNo=L-1&db=pms12.accdb&runDefaults=1"
        };
    }

    /// <summary>
    /// Returns an empty list instead of throwing if PowerShell can't start, the query prints
    /// nothing, or the output isn't valid JSON.
    /// </summary>
    public IReadOnlyList<PrinterInfo> GetInstalledPrinters()
    {
        var printers = new List<PrinterInfo>();

        try
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = OperatingSystem.IsWindows() ? "powershell" : "pwsh",
                Arguments = "-NoProfile -Command \"Get-CimInstance Win32_Printer | Select-Object Name,Default | ConvertTo-Json -Compress\"",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using var process = Process.Start(startInfo);
            if (process is null)
            {
                return printers;
            }

            // Standard output is read to the end before waiting for exit, so a long printer list
            // cannot fill the pipe and stall the process.
            var stdOut = process.StandardOutput.ReadToEnd();
            process.WaitForExit(5000);

            if (string.IsNullOrWhiteSpace(stdOut))
            {
                return printers;
            }

            using var document = JsonDocument.Parse(stdOut);
            // ConvertTo-Json writes a single object rather than an array when exactly one printer
            // exists, which is why both shapes are handled. Any other JSON shape yields an empty
            // list.
            if (document.RootElement.ValueKind == JsonValueKind.Array)
            {
                foreach (var printer in document.RootElement.EnumerateArray())
                {
                    printers.Add(new PrinterInfo
                    {
                        Name = printer.TryGetProperty("Name", out var name) ? name.GetString() ?? string.Empty : string.Empty,
                        IsDefault = printer.TryGetProperty("Default", out var isDefault) && isDefault.ValueKind == JsonValueKind.True
                    });
                }
            }
            else if (document.RootElement.ValueKind == JsonValueKind.Object)
            {
                printers.Add(new PrinterInfo
                {
                    Name = document.RootElement.TryGetProperty("Name", out var name) ? name.GetString() ?? string.Empty : string.Empty,
                    IsDefault = document.RootElement.TryGetProperty("Default", out var isDefault) && isDefault.ValueKind == JsonValueKind.True
                });
            }
        }
        catch
        {
            // Browser printing can still work even when server printer discovery fails.
        }

        return printers;
    }

    public async Task<PrintArtifactResult> CreateArtifactAsync(PrintArtifactRequest request, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(request.Html))
        {
            throw new InvalidOperationException("HTML content is required.");
        }

        // The "N" format gives 32 hex digits with no hyphens, so the id works both as a folder
        // name and as a URL segment.
        var artifactId = Guid.NewGuid().ToString("N");
        // Falls back to a wwwroot folder under the content root when no web root path is set.
        var artifactRoot = _environment.WebRootPath ?? Path.Combine(_environment.ContentRootPath, "wwwroot");
        var artifactFolder = Path.Combine(artifactRoot, "print-artifacts", artifactId);
        Directory.CreateDirectory(artifactFolder);

        var htmlFilePath = Path.Combine(artifactFolder, "index.html");
        await File.WriteAllTextAsync(htmlFilePath, request.Html, cancellationToken);
        string? pdfFilePath = null;
        string? publicPdfUrl = null;

        // A PDF is attached only when the path ends in .pdf (in any letter case) and the file
        // exists. Otherwise the artifact is HTML only, and both PDF fields stay null.
        if (!string.IsNullOrWhiteSpace(request.PdfFilePath)
            && string.Equals(Path.GetExtension(request.PdfFilePath), ".pdf", StringComparison.OrdinalIgnoreCase)
            && File.Exists(request.PdfFilePath))
        {
            var pdfFileName = Path.GetFileName(request.PdfFilePath);
            pdfFilePath = Path.Combine(artifactFolder, pdfFileName);
            // The copy keeps the source file name and overwrites any same-named file in the
            // artifact folder.
            File.Copy(request.PdfFilePath, pdfFilePath, true);
            publicPdfUrl = $"/shared/{artifactId}/pdf";
        }

        // The access mode in force when the artifact is created is stored in its metadata,
        // alongside both file paths.
        var settings = (await _settingsStore.LoadAsync(cancellationToken)).Settings;
        await _securityStore.SaveArtifactMetadataAsync(new PrintArtifactMetadata
        {
            ArtifactId = artifactId,
            AccessMode = settings.ArtifactAccessMode,
            HtmlFilePath = htmlFilePath,
            PdfFilePath = pdfFilePath
        }, cancellationToken);

        // The public URLs are built from the artifact id alone. The PDF URL is null when no PDF
        // was copied.
        return new PrintArtifactResult
        {
            ArtifactId = artifactId,
            HtmlFilePath = htmlFilePath,
            PublicHtmlUrl = $"/shared/{artifactId}",
            PdfFilePath = pdfFilePath,
            PublicPdfUrl = publicPdfUrl
        };
    }

    public async Task<PrintDispatchResult> RunAsync(PrintDispatchRequest request, CancellationToken cancellationToken = default)
    {
        // Blank names are dropped, and the rest are trimmed, lowercased and deduplicated. For
        // example, " Server-Print " and "server-print" run only once, in the order of their first
        // appearance.
        var actions = request.Actions
            .Where(action => !string.IsNullOrWhiteSpace(action))
            .Select(action => action.Trim().ToLowerInvariant())
            .Distinct()
            .ToList();

        var result = new PrintDispatchResult();

        // An empty or all-blank action list produces a single successful "none" result rather than
        // an empty result list.
        if (actions.Count == 0)
        {
            result.Results.Add(new PrintDispatchTaskResult
            {
                Action = "none",
                Success = true,
                Message = "No server actions requested."
            });
            return result;
        }

        // Actions run one after another in request order, and each adds exactly one result, so the
        // results line up with the deduplicated actions.
        foreach (var action in actions)
        {
            switch (action)
            {
                case "server-save":
                    result.Results.Add(await SaveAsync(request, cancellationToken));
                    break;
                case "server-print":
                    result.Results.Add(await PrintAsync(request, cancellationToken));
                    break;
                case "server-save-pdf":
                    result.Results.Add(await SavePdfAsync(request, cancellationToken));
                    break;
                case "server-send-text":
                    // Reserved send actions do nothing except report Success false with a message.
                    result.Results.Add(CreateFutureResult(action, "Reserved for future API text delivery."));
                    break;
                case "server-send-file":
                    result.Results.Add(CreateFutureResult(action, "Reserved for future API file delivery."));
                    break;
                case "server-send-both":
                    result.Results.Add(CreateFutureResult(action, "Reserved for future API text+file delivery."));
                    break;
                // Unknown names fail here without affecting the other actions. This includes
                // browser action names such as "browser-print".
                default:
                    result.Results.Add(new PrintDispatchTaskResult
                    {
                        Action = action,
                        Success = false,
                        Message = "Unknown server action."
                    });
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// The output folder and file name come straight from the request. The returned path is
    /// whatever the settings store reports it wrote.
    /// </summary>
    private async Task<PrintDispatchTaskResult> SaveAsync(PrintDispatchRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var result = await _settingsStore.ExportHtmlAsync(new InvoicePrintExportRequest
            {
                Html = request.Html,
                OutputFolder = request.OutputFolder,
                FileName = request.FileName
            }, cancellationToken);

            return new PrintDispatchTaskResult
            {
                Action = "server-save",
                Success = true,
                Message = "HTML saved on server.",
                FilePath = result.FilePath
            };
        }
        catch (Exception ex)
        {
            // The failed result carries only the exception message, not the exception type or
            // stack.
            return new PrintDispatchTaskResult
            {
                Action = "server-save",
                Success = false,
                Message = ex.Message
            };
        }
    }

    private async Task<PrintDispatchTaskResult> PrintAsync(PrintDispatchRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The HTML is first written to a spool folder under the content root. When no name is
            // given, it gets a local-time default of the form print-yyyyMMdd-HHmmss.html.
            var tempSave = await _settingsStore.ExportHtmlAsync(new InvoicePrintExportRequest
            {
                Html = request.Html,
                OutputFolder = Path.Combine(_environment.ContentRootPath, "AppData", "settings", "print", "spool"),
                FileName = string.IsNullOrWhiteSpace(request.FileName)
                    ? $"print-{DateTime.Now:yyyyMMdd-HHmmss}.html"
                    : request.FileName
            }, cancellationToken);

            // Edge is looked up only after the export, so a missing Edge still leaves the spooled
            // file on disk.
            var edgePath = FindEdgePath();
            if (string.IsNullOrWhiteSpace(edgePath))
            {
                throw new InvalidOperationException("Microsoft Edge was not found on this machine.");
            }

            var fileUrl = new Uri(tempSave.FilePath).AbsoluteUri;

            var startInfo = new ProcessStartInfo
            {
                FileName = edgePath,
                Arguments = $"--disable-print-preview --kiosk-printing \"{fileUrl}\"",
                UseShellExecute = false,
                CreateNoWindow = true
            };

            // The process handle is released at once without waiting for Edge. Success therefore
            // means only that Edge was launched, not that a page printed.
            Process.Start(startInfo)?.Dispose();

            return new PrintDispatchTaskResult
            {
                Action = "server-print",
                Success = true,
                Message = string.IsNullOrWhiteSpace(request.PrinterName)
                    ? "Print job handed to Edge kiosk printing using the default printer."
                    : $"Edge kiosk printing started. Requested printer hint: '{request.PrinterName}'.",
                FilePath = tempSave.FilePath
            };
        }
        catch (Exception ex)
        {
            return new PrintDispatchTaskResult
            {
                Action = "server-print",
                Success = false,
                Message = $"System print failed: {ex.Message}"
            };
        }
    }

    /// <summary>
    /// Any exception from RenderPdfAsync, such as a missing Edge or a failed render, becomes a
    /// failed result holding the exception message.
    /// </summary>
    private async Task<PrintDispatchTaskResult> SavePdfAsync(PrintDispatchRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var pdfPath = await RenderPdfAsync(request, cancellationToken);
            return new PrintDispatchTaskResult
            {
                Action = "server-save-pdf",
                Success = true,
                Message = "PDF saved on server.",
                FilePath = pdfPath
            };
        }
        catch (Exception ex)
        {
            return new PrintDispatchTaskResult
            {
                Action = "server-save-pdf",
                Success = false,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Checks for Edge before writing anything, then exports the HTML to the spool folder and
    /// renders it headless to a PDF. Throws when Edge can't start, exits non-zero, or produces no
    /// PDF.
    /// </summary>
    private async Task<string> RenderPdfAsync(PrintDispatchRequest request, CancellationToken cancellationToken)
    {
        var edgePath = FindEdgePath();
        if (string.IsNullOrWhiteSpace(edgePath))
        {
            throw new InvalidOperationException("Microsoft Edge was not found on this machine.");
        }

        var tempHtml = await _settingsStore.ExportHtmlAsync(new InvoicePrintExportRequest
        {
            Html = request.Html,
            OutputFolder = Path.Combine(_environment.ContentRootPath, "AppData", "settings", "print", "spool"),
            FileName = string.IsNullOrWhiteSpace(request.FileName)
                ? $"pdf-{DateTime.Now:yyyyMMdd-HHmmss}.html"
                : request.FileName
        }, cancellationToken);

        // The PDF goes to the request's output folder if one is given, otherwise to an exports
        // folder under the content root. Either folder is created if it is missing.
        var outputFolder = string.IsNullOrWhiteSpace(request.OutputFolder)
            ? Path.Combine(_environment.ContentRootPath, "AppData", "settings", "print", "exports")
            : request.OutputFolder;

        Directory.CreateDirectory(outputFolder);
        // The PDF reuses the request file name without its extension, so "inv-7.html" becomes
        // "inv-7.pdf". With no name, the PDF is invoice-yyyyMMdd-HHmmss.pdf, while the spooled
        // HTML is pdf-yyyyMMdd-HHmmss.html.
        var baseName = Path.GetFileNameWithoutExtension(string.IsNullOrWhiteSpace(request.FileName)
            ? $"invoice-{DateTime.Now:yyyyMMdd-HHmmss}"
            : request.FileName);
        var pdfPath = Path.Combine(outputFolder, $"{baseName}.pdf");
        var fileUrl = new Uri(tempHtml.FilePath).AbsoluteUri;

        var startInfo = new ProcessStartInfo
        {
            FileName = edgePath,
            UseShellExecute = false,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            CreateNoWindow = true
        };
        // ArgumentList quotes each item separately, so a PDF path or file URL containing spaces
        // reaches Edge as a single argument.
        startInfo.ArgumentList.Add("--headless");
        startInfo.ArgumentList.Add("--disable-gpu");
        startInfo.ArgumentList.Add($"--print-to-pdf={pdfPath}");
        startInfo.ArgumentList.Add(fileUrl);

        using var process = Process.Start(startInfo);
        if (process is null)
        {
            throw new InvalidOperationException("Could not start Edge for PDF rendering.");
        }

        // Both pipes are drained while Edge runs, so a full pipe cannot block it.
        _ = process.StandardOutput.ReadToEndAsync(cancellationToken);
        var stdErrTask = process.StandardError.ReadToEndAsync(cancellationToken);
        await process.WaitForExitAsync(cancellationToken);

        // A zero exit code alone is not enough; the PDF file must also exist. Edge's standard
        // error text is awaited only on failure, and if it is not blank it becomes the exception
        // message.
        if (process.ExitCode != 0 || !File.Exists(pdfPath))
        {
            var stdErr = await stdErrTask;
            throw new InvalidOperationException(string.IsNullOrWhiteSpace(stdErr)
                ? "Edge PDF rendering failed."
                : stdErr.Trim());
        }

        return pdfPath;
    }

    /// <summary>
    /// Checks the 32-bit Program Files folder first, then the native one. Returns an empty string
    /// when Edge is in neither, which callers test with IsNullOrWhiteSpace.
    /// </summary>
    private static string FindEdgePath()
    {
        var candidates = new[]
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Microsoft", "Edge", "Application", "msedge.exe"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Microsoft", "Edge", "Application", "msedge.exe")
        };

        return candidates.FirstOrDefault(File.Exists) ?? string.Empty;
    }

    /// <summary>
    /// Used only for the reserved send actions, which therefore always report Success false.
    /// </summary>
    private static PrintDispatchTaskResult CreateFutureResult(string action, string message)
    {
        return new PrintDispatchTaskResult
        {
            Action = action,
            Success = false,
            Message = message
        };
    }
}
