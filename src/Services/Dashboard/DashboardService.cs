/*
 * Assembles the dashboard view model from the session's active database and the current clock.
 * Every metric, chart point, activity, quick link and low-stock row is written as a literal in the
 * code. Only the database name and the generated timestamp change between calls. Nothing here
 * queries the database, so the figures stay the same whatever database is selected. The
 * collections are filled through collection initializers, which call Add on lists that the
 * response type must already create.
 */
using PmsAdvanceReport.Models.Dashboard;
using PmsAdvanceReport.Services.Context;

namespace PmsAdvanceReport.Services.Dashboard;

public class DashboardService
{
    private readonly IDatabaseContextAccessor _databaseContextAccessor;

    public DashboardService(IDatabaseContextAccessor databaseContextAccessor)
    {
        _databaseContextAccessor = databaseContextAccessor;
    }

    /// <summary>
    /// Reads the context and the clock and nothing else, and returns a new response object on every
    /// call.
    /// </summary>
    public DashboardDataResponse GetDashboardData()
    {
        var current = _databaseContextAccessor.GetCurrent();
        // With no database selected, the accessor returns null and the label falls back to fixed
        // text instead of throwing, unlike the connection factory.
        var databaseName = current?.DatabaseName ?? "No database";

        // GeneratedAt uses local time on a 12-hour clock with an AM/PM marker, and takes its month
        // names and designators from the current culture.
        return new DashboardDataResponse
        {
            ActiveDatabaseName = databaseName,
            GeneratedAt = DateTime.Now.ToString("dd MMM yyyy hh:mm tt"),
            Metrics =
            {
                new DashboardMetricViewModel
                {
                    // Value and Change are preformatted strings, so no arithmetic or currency
                    // formatting happens here, and Tone is one of four names used across the
                    // cards.
                    Title = "Today's Sales",
                    Value = "Rs. 2.48L",
                    Change = "+14.2%",
                    Tone = "success"
                },
                new DashboardMetricViewModel
                {
                    Title = "Receivables",
                    Value = "Rs. 8.64L",
                    Change = "12 overdue",
                    Tone = "warning"
                },
                new DashboardMetricViewModel
                {
                    Title = "Orders in Queue",
                    Value = "37",
                    Change = "9 urgent",
                    Tone = "info"
                },
                new DashboardMetricViewModel
                {
                    Title = "Low Stock Alerts",
                    Value = "16",
                    Change = "4 critical",
                    Tone = "danger"
                }
            },
            SalesTrend =
            {
                new ChartPointViewModel { Label = "Mon", Value = 62 },
                new ChartPointViewModel { Label = "Tue", Value = 88 },
                new ChartPointViewModel { Label = "Wed", Value = 74 },
                new ChartPointViewModel { Label = "Thu", Value = 108 },
                new ChartPointViewModel { Label = "Fri", Value = 93 },
                new ChartPointViewModel { Label = "Sat", Value = 124 }
            },
            RecentActivities =
            {
                new ActivityItemViewModel
                {
                    // Each activity carries its time only inside the Meta text, and Status is free
                    // text not checked against any fixed set here.
                    Title = "Sales register synced for March 2026",
                    Meta = "Finance desk • 08:40 AM",
                    Status = "Completed"
                },
                new ActivityItemViewModel
                {
                    Title = "GST summary waiting for review",
                    Meta = "Accounts • 09:15 AM",
                    Status = "Pending"
                },
                new ActivityItemViewModel
                {
                    Title = "12 invoices ready for print batch",
                    Meta = "Dispatch • 09:42 AM",
                    Status = "Ready"
                }
            },
            QuickLinks =
            {
                new QuickLinkViewModel
                {
                    // Icon holds icon class names as text and is passed through unchanged.
                    Title = "New Sale Invoice",
                    Description = "Create fresh billing entry",
                    Icon = "fa-solid fa-file-circle-plus"
                },
                new QuickLinkViewModel
                {
                    Title = "Party Ledger",
                    Description = "Open balance and outstanding",
                    Icon = "fa-solid fa-address-book"
                },
                new QuickLinkViewModel
                {
                    Title = "Stock Summary",
                    Description = "Check warehouse movement",
                    Icon = "fa-solid fa-chart-column"
                },
                new QuickLinkViewModel
                {
                    Title = "Print Center",
                    Description = "Batch print and exports",
                    Icon = "fa-solid fa-print"
                }
            },
            LowStockItems =
            {
                new LowStockItemViewModel
                {
                    // In each row AvailableQty sits below ReorderQty, but nothing here checks
                    // that, and unlike the ERP stock query these rows are neither filtered nor
                    // sorted.
                    ProductName = "Azithro 500",
                    Category = "Pharma",
                    AvailableQty = 12,
                    ReorderQty = 40
                },
                new LowStockItemViewModel
                {
                    ProductName = "Herbal Syrup",
                    Category = "OTC",
                    AvailableQty = 8,
                    ReorderQty = 25
                },
                new LowStockItemViewModel
                {
                    ProductName = "Protein Mix",
                    Category = "Nutrition",
                    AvailableQty = 5,
                    ReorderQty = 18
                }
            }
        };
    }
}
