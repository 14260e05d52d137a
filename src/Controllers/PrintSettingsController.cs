/*
 * Loads, saves, backs up and exports invoice print settings under api/PrintSettings through
 * IInvoicePrintSettingsStore. Reads attach the caller's print session state to the returned
 * document. Export turns an InvalidOperationException from the store into a 400 carrying its
 * message.
 */
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceReport.Data;
using PmsAdvanceReport.Models;

namespace PmsAdvanceReport.Controllers;

[ApiController]
[Route("api/[controller]")]
public sealed class PrintSettingsController : ControllerBase
{
    private readonly IInvoicePrintSettingsStore _store;
    private readonly IPrintSecurityStore _securityStore;

    public PrintSettingsController(IInvoicePrintSettingsStore store, IPrintSecurityStore securityStore)
    {
        _store = store;
        _securityStore = securityStore;
    }

    [HttpGet("Invoice")]
    public async Task<IActionResult> GetInvoiceSettings(CancellationToken cancellationToken)
    {
        var document = await _store.LoadAsync(cancellationToken);
        // Only the cookie is read here, so a token sent only in the X-Print-Session header reports
        // as unauthenticated.
        var cookieToken = Request.Cookies["pms_print_session"];
        var isAuthenticated = _securityStore.ValidateSessionToken(cookieToken);
        // The Session block is filled in on the loaded document before it is returned. An
        // authenticated caller's token becomes the cache scope; anyone else gets public-cache.
        document.Session = new PrintSessionState
        {
            IsAuthenticated = isAuthenticated,
            AccessMode = document.Settings.ArtifactAccessMode,
            CacheScope = isAuthenticated ? cookieToken! : "public-cache"
        };
        return Ok(document);
    }

    [HttpPost("Invoice")]
    public async Task<IActionResult> SaveInvoiceSettings([FromBody] InvoicePrintSettingsSaveRequest request, CancellationToken cancellationToken)
    {
        // The store's document is returned as is; this action does not fill in Session the way
        // GetInvoiceSettings does.
        var document = await _store.SaveAsync(request, cancellationToken);
        return Ok(document);
    }

    [HttpPost("Invoice/Backup")]
    public async Task<IActionResult> BackupInvoiceSettings([FromBody] InvoicePrintSettingsSaveRequest request, CancellationToken cancellationToken)
    {
        // Backup takes the same request type as Save and returns the store's backup result.
        var backup = await _store.BackupAsync(request, cancellationToken);
        return Ok(backup);
    }

    [HttpPost("Invoice/Export")]
    public async Task<IActionResult> ExportInvoiceHtml([FromBody] InvoicePrintExportRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var export = await _store.ExportHtmlAsync(request, cancellationToken);
            return Ok(export);
        }
        catch (InvalidOperationException ex)
        {
            return BadRequest(new { message = ex.Message });
        }
    }
}
