/*
 * Serves sales, invoice and purchase data as JSON under api/sales by passing it through
 * ErpQueryService. Optional query dates are first turned into a whole-day range: a missing end
 * date becomes today, and a missing start date is counted back from the end date, so callers may
 * send either date, both or neither.
 */
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceReport.Services.Erp;

namespace PmsAdvanceReport.Controllers.Api;

[ApiController]
[Route("api/sales")]
public class SalesApiController : ControllerBase
{
    private readonly ErpQueryService _erpQueryService;

    public SalesApiController(ErpQueryService erpQueryService)
    {
        _erpQueryService = erpQueryService;
    }

    [HttpGet("summary")]
    public IActionResult Summary([FromQuery] DateTime? fromDate, [FromQuery] DateTime? toDate)
    {
        // Time parts are dropped from both ends. With neither date sent, Summary runs from 29 days
        // before today through today, which is 30 calendar days inclusive.
        var normalizedTo = (toDate ?? DateTime.Today).Date;
        var normalizedFrom = (fromDate ?? normalizedTo.AddDays(-29)).Date;

        return Ok(_erpQueryService.GetSalesSummary(normalizedFrom, normalizedTo));
    }

    [HttpGet("invoices")]
    public IActionResult Invoices(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        [FromQuery] int limit = 100,
        [FromQuery] string? search = null)
    {
        var normalizedTo = (toDate ?? DateTime.Today).Date;
        // The lists default back 30 days rather than 29, so their default window spans 31 calendar
        // days.
        var normalizedFrom = (fromDate ?? normalizedTo.AddDays(-30)).Date;

        // A null search becomes an empty string, so the service never gets null; limit is not
        // bounded here.
        return Ok(_erpQueryService.GetInvoices(normalizedFrom, normalizedTo, limit, search ?? string.Empty));
    }

    [HttpGet("purchases")]
    public IActionResult Purchases(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        [FromQuery] int limit = 100,
        [FromQuery] string? search = null)
    {
        var normalizedTo = (toDate ?? DateTime.Today).Date;
        var normalizedFrom = (fromDate ?? normalizedTo.AddDays(-30)).Date;

        return Ok(_erpQueryService.GetPurchases(normalizedFrom, normalizedTo, limit, search ?? string.Empty));
    }

    [HttpGet("invoice-print/{invoiceNo}")]
    public IActionResult InvoicePrint(string invoiceNo)
    {
        // A whitespace-only invoice number gets a 400; any other value is trimmed before the
        // lookup.
        if (string.IsNullOrWhiteSpace(invoiceNo))
        {
            return BadRequest(new { message = "Invoice number is required." });
        }

        var data = _erpQueryService.GetInvoicePrintData(invoiceNo.Trim());
        return Ok(data);
    }
}
