namespace PmsAdvanceReport.Models.Dashboard;

/// <summary>
/// Dashboard data with metrics, trend, activity, quick links and low stock items.
/// </summary>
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
