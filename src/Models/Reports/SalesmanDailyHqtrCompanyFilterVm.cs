using PmsAdvanceReport.Models;

namespace PmsAdvanceReport.Models.Reports
{
    /// <summary>
    /// Filter view model for the Daily HQTR Company Wise Sales report.
    /// Includes split date range, multi-select ID lists, and "select all" flags.
    /// </summary>
    public class SalesmanDailyHqtrCompanyFilterVm : ReportFilterVm
    {
        /// <summary>The database/company name chosen on the company selection page.</summary>
        public string DbName { get; set; } = string.Empty;

        /// <summary>When true, date filter is ignored (all dates selected).</summary>
        public bool AllDates { get; set; }

        /// <summary>When true, salesman filter is ignored (all salesmen selected).</summary>
        public bool AllSalesmen { get; set; }

        /// <summary>When true, HQTR filter is ignored (all HQTRs selected).</summary>
        public bool AllHqtrs { get; set; }

        /// <summary>When true, company filter is ignored (all companies selected).</summary>
        public bool AllCompanies { get; set; }
    }
}
