/*
 * Defines persistence for invoice print settings: load and save a settings document, back up a
 * save request, and export HTML from an export request. Each call is async with an optional
 * cancellation token.
 */
using PmsAdvanceReport.Models;

namespace PmsAdvanceReport.Data;

public interface IInvoicePrintSettingsStore
{
    Task<InvoicePrintSettingsDocument> LoadAsync(CancellationToken cancellationToken = default);
    Task<InvoicePrintSettingsDocument> SaveAsync(InvoicePrintSettingsSaveRequest request, CancellationToken cancellationToken = default);
    Task<InvoicePrintBackupResult> BackupAsync(InvoicePrintSettingsSaveRequest request, CancellationToken cancellationToken = default);
    Task<InvoicePrintExportResult> ExportHtmlAsync(InvoicePrintExportRequest request, CancellationToken cancellationToken = default);
}
