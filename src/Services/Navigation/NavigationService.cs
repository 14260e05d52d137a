/*
 * Builds the fixed primary navigation menu. Each call returns a new array of view models, and
 * array order is display order. Every entry has a title, an icon class string and a controller,
 * with an optional action and badge.
 */
using PmsAdvanceReport.Models.Navigation;
using System.Collections.Generic;

namespace PmsAdvanceReport.Services.Navigation;

public class NavigationService
{
    public IReadOnlyList<MenuItemViewModel> GetPrimaryMenu()
    {
        return new[]
        {
        new MenuItemViewModel { Title = "Dashboard",        Icon = "fa-solid fa-grid-2",              Controller = "Dashboard" },
        new MenuItemViewModel { Title = "Sales Summary",    Icon = "fa-solid fa-chart-line",           Controller = "Sales",     Action = "Summary" },
        new MenuItemViewModel { Title = "Sales Invoices",     Icon = "fa-solid fa-file-invoice-dollar",  Controller = "Sales",           Action = "Invoices" },
        new MenuItemViewModel { Title = "Purchase Register", Icon = "fa-solid fa-basket-shopping",      Controller = "Sales",           Action = "Purchases" },
        new MenuItemViewModel { Title = "Stock Focus",      Icon = "fa-solid fa-boxes-stacked",        Controller = "Dashboard", Action = "Index", Badge = "Live" },
        new MenuItemViewModel { Title = "Masters",          Icon = "fa-solid fa-layer-group",         Controller = "Home",      Action = "Privacy", Badge = "Next" },
        new MenuItemViewModel { Title = "Accounts",         Icon = "fa-solid fa-wallet",              Controller = "Home",      Action = "Privacy" },
        new MenuItemViewModel { Title = "Reports",          Icon = "fa-regular fa-chart-bar",         Controller = "Reports",      Action = "SalesmanDailyHqtrCompany" },
        new MenuItemViewModel { Title = "Utilities",        Icon = "fa-solid fa-screwdriver-wrench",  Controller = "Home",      Action = "Privacy" }
    };
    }
}
