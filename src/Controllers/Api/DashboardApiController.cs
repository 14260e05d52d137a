/*
 * Serves read-only JSON under api/dashboard by passing each request straight to the injected
 * ErpQueryService and returning its result as 200 OK, with no checks of its own.
 */
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceReport.Services.Erp;

namespace PmsAdvanceReport.Controllers.Api;

[ApiController]
[Route("api/dashboard")]
public class DashboardApiController : ControllerBase
{
    private readonly ErpQueryService _erpQueryService;

    public DashboardApiController(ErpQueryService erpQueryService)
    {
        _erpQueryService = erpQueryService;
    }

    [HttpGet("overview")]
    public IActionResult Overview()
    {
        return Ok(_erpQueryService.GetDashboardOverview());
    }

    [HttpGet("stock-alerts")]
    public IActionResult StockAlerts([FromQuery] int? limit = null)
    {
        return Ok(_erpQueryService.GetStockAlerts(limit));
    }
}
