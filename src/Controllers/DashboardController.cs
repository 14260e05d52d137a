/*
 * Renders the dashboard page from the active database context and the primary menu supplied by
 * NavigationService.
 */
using PmsAdvanceReport.Models.Dashboard;
using PmsAdvanceReport.Services.Context;
using PmsAdvanceReport.Services.Navigation;
using Microsoft.AspNetCore.Mvc;

namespace PmsAdvanceReport.Controllers;

public class DashboardController : Controller
{
    private readonly IDatabaseContextAccessor _databaseContextAccessor;
    private readonly NavigationService _navigationService;

    public DashboardController(
        IDatabaseContextAccessor databaseContextAccessor,
        NavigationService navigationService)
    {
        _databaseContextAccessor = databaseContextAccessor;
        _navigationService = navigationService;
    }

    public IActionResult Index()
    {
        // No active-database check is made here, so the view receives whatever GetCurrent returns,
        // including no context at all.
        var viewModel = new DashboardPageViewModel
        {
            ActiveDatabase = _databaseContextAccessor.GetCurrent(),
            MenuItems = _navigationService.GetPrimaryMenu()
        };

        return View(viewModel);
    }
}
