/*
 * Filter input and grouped output for a salesman, date, Hqtr and company report. The filter holds
 * selected ids and lookup lists, and the output holds salesman groups of dated rows with
 * per-company amounts.
 */
namespace PmsAdvanceReport.Models
{
    public class ReportFilterVm
    {
        /// <summary>
        /// These defaults are computed when the object is built, so a new filter spans the last
        /// seven days up to today.
        /// </summary>
        public DateTime FromDate { get; set; } = DateTime.Today.AddDays(-7);
        public DateTime ToDate { get; set; } = DateTime.Today;

        public List<int> SalesmanIds { get; set; } = new();
        public int TblFrom { get; set; } = 3;
        public List<int> CompanyIds { get; set; } = new();
        /// <summary>
        /// A single nullable Hqtr id, unlike the id lists used for salesmen and companies.
        /// </summary>
        public int? HqtrId { get; set; }

        public List<LookupItemVm> Salesmen { get; set; } = new();
        public List<LookupItemVm> Hqtrs { get; set; } = new();
        public List<LookupItemVm> Companies { get; set; } = new();
    }

    public class LookupItemVm
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
    }

    /// <summary>
    /// A class of the same name with Groups instead of Salesmen exists in
    /// PmsAdvanceReport.Models.Reports; the using directives decide which one a file sees.
    /// </summary>
    public class SalesmanDailyHqtrCompanyReportVm
    {
        public ReportFilterVm Filter { get; set; } = new();
        public List<string> CompanyColumns { get; set; } = new();
        public List<SalesmanGroupVm> Salesmen { get; set; } = new();

        public Dictionary<string, decimal> GrandTotals { get; set; } = new();
    }

    public class SalesmanGroupVm
    {
        public int SalesmanId { get; set; }
        public string SalesmanName { get; set; } = "";

        public List<SalesmanDayRowVm> Rows { get; set; } = new();
        public Dictionary<string, decimal> Totals { get; set; } = new();
    }

    public class SalesmanDayRowVm
    {
        public DateTime InvDate { get; set; }
        public string HqtrName { get; set; } = "";
        public Dictionary<string, decimal> CompanyAmounts { get; set; } = new();
    }
}
