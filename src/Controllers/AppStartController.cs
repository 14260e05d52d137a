/*
 * Starts a session against a chosen database. Start validates the requested database, stores its
 * name, path, company name and launch time as the active context, then redirects to the dashboard;
 * Clear drops that context and returns to database selection. Later requests read this stored
 * context to find their database.
 */
using System;
using PmsAdvanceReport.Models.Context;
using PmsAdvanceReport.Services.Context;
using Microsoft.AspNetCore.Mvc;

namespace PmsAdvanceReport.Controllers;

[Route("app")]
public class AppStartController : Controller
{
    private readonly DatabaseValidationService _databaseValidationService;
    private readonly IDatabaseContextAccessor _databaseContextAccessor;

    public AppStartController(
        DatabaseValidationService databaseValidationService,
        IDatabaseContextAccessor databaseContextAccessor)
    {
        _databaseValidationService = databaseValidationService;
        _databaseContextAccessor = databaseContextAccessor;
    }

    [HttpGet("start")]
    public IActionResult Start([FromQuery] AppStartRequest request)
    {
        // On failure nothing is stored, and the message survives the redirect through TempData so
        // the selection page can show it.
        var validationResult = _databaseValidationService.Validate(request.Db);
        if (!validationResult.IsValid)
        {
            TempData["StartupError"] = validationResult.ErrorMessage ?? "Failed to validate the selected database.";
            return RedirectToAction("DatabaseSelection", "Home");
        }

        _databaseContextAccessor.SetCurrent(new ActiveDatabaseContext
        {
            DatabaseName = validationResult.DatabaseName,
            DatabasePath = validationResult.DatabasePath,
            CompanyName = validationResult.CompanyName,
            LaunchTimeUtc = DateTime.UtcNow
        });

        return RedirectToAction("Index", "Dashboard");
    }

    /// <summary>
    /// Requires an antiforgery token along with the POST because it ends the active database
    /// session.
    /// </summary>
    [HttpPost("clear")]
    [ValidateAntiForgeryToken]
    public IActionResult Clear()
    {
        _databaseContextAccessor.Clear();
        return RedirectToAction("DatabaseSelection", "Home");
    }
}
