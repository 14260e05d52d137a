/*
 * Entry pages of the MVC site: Index sends the user to the dashboard when a database session is
 * active and to database selection otherwise, while Privacy, DatabaseSelection and Error only
 * render views.
 */
using System;
using System.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using PmsAdvanceReport.Models;
using PmsAdvanceReport.Services.Context;

namespace PmsAdvanceReport.Controllers;

public class HomeController : Controller
{
    private readonly ILogger<HomeController> _logger;
    private readonly IDatabaseContextAccessor _databaseContextAccessor;

    public HomeController(ILogger<HomeController> logger, IDatabaseContextAccessor databaseContextAccessor)
    {
        _logger = logger;
        _databaseContextAccessor = databaseContextAccessor;
    }

    public IActionResult Index()
    {
        if (_databaseContextAccessor.HasActiveDatabase())
        {
            return RedirectToAction("Index", "Dashboard");
        }

        return RedirectToAction(nameof(DatabaseSelection));
    }


    public IActionResult Privacy()
    {
        return View();
    }

    public IActionResult DatabaseSelection()
    {
        return View();
    }

    [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
    public IActionResult Error()
    {
        // Shows the current activity id, falling back to the request's trace identifier; the
        // response is marked no-store so caches do not keep the error page.
        return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
    }
}
