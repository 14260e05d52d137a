/*
 * Builds the salesman, day, Hqtr and company sales grid. GET shows an empty filter form, while
 * POST fetches raw rows from IBillRepository and pivots them in memory into per-salesman day rows,
 * with one amount column per selected company. Both actions reload the lookup lists first, so the
 * view can redraw its dropdowns. Only companies picked in the filter become columns.
 */
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceReport.Data;
using PmsAdvanceReport.Models;

namespace PmsAdvanceReport.Controllers;

public class ReportsController : Controller
{
    private readonly IBillRepository _billRepository;

    public ReportsController(IBillRepository billRepository)
    {
        _billRepository = billRepository;
    }

    [HttpGet]
    public IActionResult SalesmanDailyHqtrCompany()
    {
        var vm = new ReportFilterVm();
        LoadLookups(vm);
        return View(vm);
    }

    [HttpPost]
    public IActionResult SalesmanDailyHqtrCompany(ReportFilterVm filter)
    {
        LoadLookups(filter);

        var result = new SalesmanDailyHqtrCompanyReportVm
        {
            Filter = filter
        };

        var selectedCompanies = GetSelectedCompanies(filter.CompanyIds, filter.Companies);
        result.CompanyColumns = selectedCompanies;

        // The date filter is always on. The salesman, Hqtr and company filters apply only when ids
        // were picked, and an Hqtr id of 0 counts as none.
        var rawRows = _billRepository.GetSalesmanDailyHqtrCompanyRawRows(
            filter.FromDate,
            filter.ToDate,
            filter.SalesmanIds,
            filter.TblFrom,
            filter.HqtrId,
            filter.CompanyIds,
            true,
            filter.SalesmanIds.Count > 0,
            filter.HqtrId.HasValue && filter.HqtrId.Value != 0,
            filter.CompanyIds.Count > 0);

        var groupedBySalesman = rawRows
            .GroupBy(x => new { x.SalesmanId, x.SalesmanName })
            .OrderBy(x => x.Key.SalesmanName)
            .ToList();

        foreach (var salesmanGroup in groupedBySalesman)
        {
            var salesmanVm = new SalesmanGroupVm
            {
                SalesmanId = salesmanGroup.Key.SalesmanId,
                SalesmanName = salesmanGroup.Key.SalesmanName,
                Totals = selectedCompanies.ToDictionary(x => x, x => 0m)
            };

            // Days are keyed by date and Hqtr name together, so a salesman billing under two Hqtrs
            // on one date gets two rows.
            var groupedDays = salesmanGroup
                .GroupBy(x => new { x.InvDate, x.HqtrName })
                .OrderBy(x => x.Key.InvDate)
                .ToList();

            foreach (var dayGroup in groupedDays)
            {
                var dayRow = new SalesmanDayRowVm
                {
                    InvDate = dayGroup.Key.InvDate,
                    HqtrName = dayGroup.Key.HqtrName,
                    CompanyAmounts = selectedCompanies.ToDictionary(x => x, x => 0m)
                };

                foreach (var item in dayGroup)
                {
                    // Amounts for companies outside the chosen columns are skipped. With no
                    // companies picked, every dictionary is empty, so all amounts drop and rows
                    // show no columns.
                    if (!dayRow.CompanyAmounts.ContainsKey(item.CompanyName))
                    {
                        continue;
                    }

                    dayRow.CompanyAmounts[item.CompanyName] += item.Amount;
                    salesmanVm.Totals[item.CompanyName] += item.Amount;
                }

                salesmanVm.Rows.Add(dayRow);
            }

            result.Salesmen.Add(salesmanVm);
        }

        // Grand totals add up each salesman's per-company totals; for example, 100 and 250 for one
        // company give 350.
        result.GrandTotals = selectedCompanies.ToDictionary(x => x, x => 0m);
        foreach (var smg in result.Salesmen)
        {
            foreach (var company in selectedCompanies)
            {
                result.GrandTotals[company] += smg.Totals[company];
            }
        }

        return View("SalesmanDailyHqtrCompanyResult", result);
    }

    private void LoadLookups(ReportFilterVm vm)
    {
        vm.Salesmen = _billRepository.GetSalesmen();
        vm.Hqtrs = _billRepository.GetHqtrs();
        vm.Companies = _billRepository.GetCompanies();
    }

    private static List<string> GetSelectedCompanies(List<int> companyIds, List<LookupItemVm> companies)
    {
        // Column order follows the company lookup list, not the order of the ids in the filter.
        if (companyIds == null || companyIds.Count == 0)
        {
            return new List<string>();
        }

        return companies
            .Where(x => companyIds.Contains(x.Id))
            .Select(x => x.Name)
            .ToList();
    }
}
