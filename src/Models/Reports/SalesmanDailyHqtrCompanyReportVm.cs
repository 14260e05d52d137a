/*
 * Report output for the daily Hqtr company sales view: the filter, company column names, salesman
 * groups of dated rows, and grand totals. These types share names with types in
 * PmsAdvanceReport.Models, so a file importing both namespaces must qualify them.
 */
namespace PmsAdvanceReport.Models.Reports
{
    public class SalesmanDailyHqtrCompanyReportVm
    {
        public SalesmanDailyHqtrCompanyFilterVm Filter { get; set; } = new();
        public List<string> CompanyColumns { get; set; } = new();
        public List<SalesmanGroupVm> Groups { get; set; } = new();

        /// <summary>Grand totals per company across all salesmen/dates.</summary>
        public Dictionary<string, decimal> GrandTotals { get; set; } = new();
    }

    public class SalesmanGroupVm
    {
        public int SalesmanId { get; set; }
        public string SalesmanName { get; set; } = "";
        public List<SalesmanDateRowVm> Rows { get; set; } = new();
        public Dictionary<string, decimal> Totals { get; set; } = new();
    }

    public class SalesmanDateRowVm
    {
        public DateTime InvDate { get; set; }
        public string HqtrName { get; set; } = "";
        /// <summary>
        /// Reading a missing company key with the indexer throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, decimal> CompanyAmounts { get; set; } = new();
    }
}
