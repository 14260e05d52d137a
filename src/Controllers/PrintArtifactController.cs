/*
 * Streams stored print artifacts as HTML or PDF from disk at shared/{artifactId}, using metadata
 * from IPrintSecurityStore. Existence is checked before access, so an unknown id and a missing
 * file both give 404 before any 401. Non-public artifacts need a valid session token from the
 * cookie or header.
 */
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceReport.Data;
using PmsAdvanceReport.Models;

namespace PmsAdvanceReport.Controllers;

[ApiController]
[Route("shared")]
public sealed class PrintArtifactController : ControllerBase
{
    private readonly IPrintSecurityStore _securityStore;

    public PrintArtifactController(IPrintSecurityStore securityStore)
    {
        _securityStore = securityStore;
    }

    [HttpGet("{artifactId}")]
    public async Task<IActionResult> GetHtml(string artifactId, CancellationToken cancellationToken)
    {
        var metadata = await _securityStore.GetArtifactMetadataAsync(artifactId, cancellationToken);
        if (metadata == null || !System.IO.File.Exists(metadata.HtmlFilePath))
        {
            return NotFound();
        }

        if (!CanAccess(metadata.AccessMode))
        {
            return Unauthorized();
        }

        return PhysicalFile(metadata.HtmlFilePath, "text/html; charset=utf-8");
    }

    [HttpGet("{artifactId}/pdf")]
    public async Task<IActionResult> GetPdf(string artifactId, CancellationToken cancellationToken)
    {
        var metadata = await _securityStore.GetArtifactMetadataAsync(artifactId, cancellationToken);
        // The PDF path may be empty, so an artifact with only HTML returns 404 here.
        if (metadata == null || string.IsNullOrWhiteSpace(metadata.PdfFilePath) || !System.IO.File.Exists(metadata.PdfFilePath))
        {
            return NotFound();
        }

        if (!CanAccess(metadata.AccessMode))
        {
            return Unauthorized();
        }

        return PhysicalFile(metadata.PdfFilePath, "application/pdf");
    }

    private bool CanAccess(string accessMode)
    {
        // Every mode except public, compared case-insensitively, needs a valid token, so
        // authenticated and private are treated alike here.
        if (string.Equals(accessMode, ArtifactAccessMode.Public, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        var hasCookie = Request.Cookies.TryGetValue("pms_print_session", out var cookieToken);
        var hasHeader = Request.Headers.TryGetValue("X-Print-Session", out var headerValue);
        if (!hasCookie && !hasHeader)
        {
            return false;
        }

        // The cookie wins when both are sent, so a good header cannot make up for a bad cookie.
        var token = hasCookie ? cookieToken : headerValue.ToString();
        return _securityStore.ValidateSessionToken(token);
    }
}
