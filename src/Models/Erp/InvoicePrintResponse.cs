namespace PmsAdvanceReport.Models.Erp;

/// <summary>
/// Data needed to print one invoice: header, lines and company details.
/// </summary>
public class InvoicePrintResponse
{
	public InvoiceHeaderDto Header { get; set; } = new();
	public List<InvoiceLineDto> Lines { get; set; } = new();
	public InvoiceCompanyDto Company { get; set; } = new();
}
