/*
 * Holds what one printed invoice needs: a header with party details and totals, the line items,
 * and the issuing company block. Header and Company start as new empty objects and Lines as an
 * empty list, so a template can read any field without null checks.
 */
namespace PmsAdvanceReport.Models.Erp;

public class InvoicePrintResponse
{
	public InvoiceHeaderDto Header { get; set; } = new();
	public List<InvoiceLineDto> Lines { get; set; } = new();
	public InvoiceCompanyDto Company { get; set; } = new();
}

public class InvoiceHeaderDto
{
	public string InvoiceNo { get; set; } = string.Empty;
	/// <summary>
	/// Unlike the list rows, this date is nullable, so a header may carry no invoice date.
	/// </summary>
	public DateTime? InvoiceDate { get; set; }
	public string PartyName { get; set; } = string.Empty;
	public string Address1 { get; set; } = string.Empty;
	public string Address2 { get; set; } = string.Empty;
	public string Phone { get; set; } = string.Empty;
	public string GstNo { get; set; } = string.Empty;
	public decimal GrossAmount { get; set; }
	public decimal TaxAmount { get; set; }
	public decimal NetAmount { get; set; }
	public string Transport { get; set; } = string.Empty;
}

public class InvoiceLineDto
{
	public int ProductId { get; set; }
	public string ProductName { get; set; } = string.Empty;
	public decimal Quantity { get; set; }
	public decimal FreeQuantity { get; set; }
	public decimal Rate { get; set; }
	public decimal TaxAmount { get; set; }
	/// <summary>
	/// Both a discount percent and a discount amount are stored, and nothing here derives one from
	/// the other.
	/// </summary>
	public decimal DiscountPercent { get; set; }
	public decimal DiscountAmount { get; set; }
	public decimal NetAmount { get; set; }
	public string BatchNo { get; set; } = string.Empty;
}

public class InvoiceCompanyDto
{
	public string CompanyName { get; set; } = string.Empty;
	public string Address1 { get; set; } = string.Empty;
	public string Address2 { get; set; } = string.Empty;
	public string Phone { get; set; } = string.Empty;
	public string GstNo { get; set; } = string.Empty;
}
