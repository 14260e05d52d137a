/*
 * Exposes the print automation service under api/PrintAutomation for capability and
 * installed-printer queries, job dispatch and printable-artifact creation. Each action forwards
 * its request body and cancellation token unchanged and returns the service's result as 200 OK.
 */
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceReport.Models;
using PmsAdvanceReport.Services.PrintAutomation;

namespace PmsAdvanceReport.Controllers;

[ApiController]
[Route("api/[controller]")]
public sealed class PrintAutomationController : ControllerBase
{
    private readonly IPrintAutomationService _service;

    public PrintAutomationController(IPrintAutomationService service)
    {
        _service = service;
    }

    [HttpGet("Capabilities")]
    public IActionResult Capabilities()
    {
        return Ok(_service.GetCapabilities());
    }

    [HttpGet("Printers")]
    public IActionResult Printers()
    {
        return Ok(_service.GetInstalledPrinters());
    }

    [HttpPost("Dispatch")]
    public async Task<IActionResult> Dispatch([FromBody] PrintDispatchRequest request, CancellationToken cancellationToken)
    {
        var result = await _service.RunAsync(request, cancellationToken);
        return Ok(result);
    }

    [HttpPost("Artifact")]
    public async Task<IActionResult> Artifact([FromBody] PrintArtifactRequest request, CancellationToken cancellationToken)
    {
        // Only this action maps InvalidOperationException to a 400 carrying its message. Dispatch
        // lets exceptions from RunAsync propagate.
        try
        {
            var result = await _service.CreateArtifactAsync(request, cancellationToken);
            return Ok(result);
        }
        catch (InvalidOperationException ex)
        {
            return BadRequest(new { message = ex.Message });
        }
    }
}
