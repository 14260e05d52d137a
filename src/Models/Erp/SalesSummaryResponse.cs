/*
 * Sales summary for a date range in which the three blocks Mtd, Ytd and CustomRange share one
 * shape of order count, value, tax and quantity, with a daily trend beside them.
 */
namespace PmsAdvanceReport.Models.Erp;

public class SalesSummaryResponse
{
	public DateTime FromDate { get; set; }
	public DateTime ToDate { get; set; }
	public SummaryBlockDto Mtd { get; set; } = new();
	public SummaryBlockDto Ytd { get; set; } = new();
	public SummaryBlockDto CustomRange { get; set; } = new();
	public List<TrendPointDto> DailyTrend { get; set; } = new();
}

public class SummaryBlockDto
{
	public int OrderCount { get; set; }
	public decimal OrderValue { get; set; }
	public decimal TaxValue { get; set; }
	public decimal Quantity { get; set; }
}
