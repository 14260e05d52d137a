/*
 * Handles print sign-in under api/PrintAuth. Login checks a posted access code against the
 * configured one, then issues a session token both as an HttpOnly cookie and in the body. Status
 * reports whether the caller's token still validates. Tokens are read from the cookie first, then
 * from the X-Print-Session header.
 */
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceReport.Data;
using PmsAdvanceReport.Models;

namespace PmsAdvanceReport.Controllers;

[ApiController]
[Route("api/[controller]")]
public sealed class PrintAuthController : ControllerBase
{
    private readonly IPrintSecurityStore _securityStore;
    private readonly IInvoicePrintSettingsStore _settingsStore;

    public PrintAuthController(IPrintSecurityStore securityStore, IInvoicePrintSettingsStore settingsStore)
    {
        _securityStore = securityStore;
        _settingsStore = settingsStore;
    }

    [HttpGet("Status")]
    public async Task<IActionResult> Status(CancellationToken cancellationToken)
    {
        var document = await _settingsStore.LoadAsync(cancellationToken);
        var token = ReadToken();
        // A valid token also serves as the cache scope, while callers without one share the fixed
        // public-cache scope.
        return Ok(new PrintSessionState
        {
            IsAuthenticated = _securityStore.ValidateSessionToken(token),
            AccessMode = document.Settings.ArtifactAccessMode,
            CacheScope = _securityStore.ValidateSessionToken(token) ? token! : "public-cache"
        });
    }

    [HttpPost("Login")]
    public IActionResult Login([FromBody] PrintLoginRequest request)
    {
        var config = _securityStore.GetConfig();
        // The posted code is trimmed but compared ordinally, so case and inner spacing must match
        // exactly.
        if (!string.Equals(request.AccessCode?.Trim(), config.AccessCode, StringComparison.Ordinal))
        {
            return Unauthorized(new { message = "Invalid access code." });
        }

        var token = _securityStore.CreateSessionToken();
        // The cookie's expiry is PrintSecurityStore.SessionLifetimeYears years after the current
        // UTC time.
        Response.Cookies.Append("pms_print_session", token, new CookieOptions
        {
            HttpOnly = true,
            IsEssential = true,
            Expires = DateTimeOffset.UtcNow.AddYears(PrintSecurityStore.SessionLifetimeYears)
        });

        return Ok(new PrintLoginResult
        {
            SessionToken = token,
            CacheScope = token,
            AccessMode = ArtifactAccessMode.Authenticated
        });
    }

    private string? ReadToken()
    {
        if (Request.Cookies.TryGetValue("pms_print_session", out var cookieToken))
        {
            return cookieToken;
        }

        if (Request.Headers.TryGetValue("X-Print-Session", out var headerValue))
        {
            return headerValue.ToString();
        }

        return null;
    }
}
