/*
 * Shapes the dashboard payload as one root object holding a database name, a timestamp already
 * rendered as text, and lists of metric cards, chart points, activities, quick links and low-stock
 * rows. Every list starts empty rather than null, so a response with no data still serializes as
 * empty arrays.
 */
namespace PmsAdvanceReport.Models.Dashboard;

public class DashboardDataResponse
{
    public string ActiveDatabaseName { get; set; } = string.Empty;

    public string GeneratedAt { get; set; } = string.Empty;

    public List<DashboardMetricViewModel> Metrics { get; set; } = new();

    public List<ChartPointViewModel> SalesTrend { get; set; } = new();

    public List<ActivityItemViewModel> RecentActivities { get; set; } = new();

    public List<QuickLinkViewModel> QuickLinks { get; set; } = new();

    public List<LowStockItemViewModel> LowStockItems { get; set; } = new();
}

public class ChartPointViewModel
{
    public string Label { get; set; } = string.Empty;

    public decimal Value { get; set; }
}

public class DashboardMetricViewModel
{
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Value and Change are text, so any number formatting happens before they are set.
    /// </summary>
    public string Value { get; set; } = string.Empty;

    public string Change { get; set; } = string.Empty;

    public string Tone { get; set; } = string.Empty;
}

public class ActivityItemViewModel
{
    public string Title { get; set; } = string.Empty;

    public string Meta { get; set; } = string.Empty;

    public string Status { get; set; } = string.Empty;
}

public class QuickLinkViewModel
{
    public string Title { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public string Icon { get; set; } = string.Empty;
}

public class LowStockItemViewModel
{
    public string ProductName { get; set; } = string.Empty;

    public string Category { get; set; } = string.Empty;

    /// <summary>
    /// Quantities are whole numbers here, unlike the decimal stock quantities in the ERP alert
    /// rows.
    /// </summary>
    public int AvailableQty { get; set; }

    public int ReorderQty { get; set; }
}
