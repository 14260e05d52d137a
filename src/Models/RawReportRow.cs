/*
 * One flat sales record: an invoice date, id and name pairs for salesman, Hqtr and company, and an
 * amount.
 */
namespace PmsAdvanceReport.Models
{
    public class RawReportRow
    {
        public DateTime InvDate { get; set; }

        public int SalesmanId { get; set; }
        public string SalesmanName { get; set; } = "";

        public int HqtrId { get; set; }
        public string HqtrName { get; set; } = "";

        public int CompanyId { get; set; }
        public string CompanyName { get; set; } = "";

        public decimal Amount { get; set; }
    }
}
