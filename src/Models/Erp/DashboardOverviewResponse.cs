namespace PmsAdvanceReport.Models.Erp;

/// <summary>
/// Dashboard payload for the active database, with metrics, trend, recent invoices, stock alerts
/// and top customers.
/// </summary>
public class DashboardOverviewResponse
{
	public string ActiveDatabaseName { get; set; } = string.Empty;
	public string CompanyName { get; set; } = string.Empty;
	/// <summary>
	/// Sent as preformatted text rather than a DateTime.
	/// </summary>
	public string GeneratedAt { get; set; } = string.Empty;
	public List<MetricCardDto> Metrics { get; set; } = new();
	public List<TrendPointDto> MonthlyTrend { get; set; } = new();
	public List<InvoiceListItemDto> RecentInvoices { get; set; } = new();
	public List<StockAlertDto> StockAlerts { get; set; } = new();
	public List<TopPartyDto> TopCustomers { get; set; } = new();
}

public class TrendPointDto
{
	public string Label { get; set; } = string.Empty;
	public decimal Value { get; set; }
}

public class TopPartyDto
{
	public string PartyName { get; set; } = string.Empty;
	public decimal Amount { get; set; }
}
