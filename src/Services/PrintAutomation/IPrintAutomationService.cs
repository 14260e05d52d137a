/*
 * Defines print automation: running a dispatch request, reporting capabilities and installed
 * printers, and creating a printable artifact from a request.
 */
using PmsAdvanceReport.Models;

namespace PmsAdvanceReport.Services.PrintAutomation;

public interface IPrintAutomationService
{
    Task<PrintDispatchResult> RunAsync(PrintDispatchRequest request, CancellationToken cancellationToken = default);
    PrintAutomationCapabilities GetCapabilities();
    IReadOnlyList<PrinterInfo> GetInstalledPrinters();
    Task<PrintArtifactResult> CreateArtifactAsync(PrintArtifactRequest request, CancellationToken cancellationToken = default);
}
