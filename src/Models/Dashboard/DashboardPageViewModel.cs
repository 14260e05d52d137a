/*
 * Pairs the active database context, which may be null, with a read-only menu list that defaults
 * to empty.
 */
using PmsAdvanceReport.Models.Context;
using PmsAdvanceReport.Models.Navigation;

namespace PmsAdvanceReport.Models.Dashboard;

public class DashboardPageViewModel
{
    public ActiveDatabaseContext? ActiveDatabase { get; set; }

    public IReadOnlyList<MenuItemViewModel> MenuItems { get; set; } = Array.Empty<MenuItemViewModel>();
}
