/*
 * Defines the ERP dashboard payload and its row types: a root response with company and database
 * names, a text timestamp, metric cards, a monthly trend, recent invoices, stock alerts and top
 * customers. Each collection is created empty, so callers can add rows without null checks.
 * Amounts and stock quantities use decimal, which keeps currency and fractional quantities exact.
 */
namespace PmsAdvanceReport.Models.Erp;

public class DashboardOverviewResponse
{
	public string ActiveDatabaseName { get; set; } = string.Empty;
	public string CompanyName { get; set; } = string.Empty;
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

/// <summary>
/// A party name paired with one decimal amount, held in the TopCustomers list.
/// </summary>
public class TopPartyDto
{
	public string PartyName { get; set; } = string.Empty;
	public decimal Amount { get; set; }
}

public class MetricCardDto
{
	public string Title { get; set; } = string.Empty;
	public string Value { get; set; } = string.Empty;
	public string Subtext { get; set; } = string.Empty;
	public string Tone { get; set; } = string.Empty;
}

public class InvoiceListItemDto
{
	public string InvoiceNo { get; set; } = string.Empty;
	public DateTime InvoiceDate { get; set; }
	public string PartyName { get; set; } = string.Empty;
	public decimal TotalAmount { get; set; }
	public decimal TaxAmount { get; set; }
	public int ItemCount { get; set; }
	public string Type { get; set; } = string.Empty;
}

/// <summary>
/// Matches the invoice list row field for field, except that it has no Type.
/// </summary>
public class PurchaseListItemDto
{
	public string InvoiceNo { get; set; } = string.Empty;
	public DateTime InvoiceDate { get; set; }
	public string PartyName { get; set; } = string.Empty;
	public decimal TotalAmount { get; set; }
	public decimal TaxAmount { get; set; }
	public int ItemCount { get; set; }
}

/// <summary>
/// Current and minimum quantities are decimal, so fractional stock compares without rounding.
/// </summary>
public class StockAlertDto
{
	public int ProductId { get; set; }
	public string ProductName { get; set; } = string.Empty;
	public string CompanyName { get; set; } = string.Empty;
	public decimal CurrentQty { get; set; }
	public decimal MinimumQty { get; set; }
	public string BatchNo { get; set; } = string.Empty;
}
