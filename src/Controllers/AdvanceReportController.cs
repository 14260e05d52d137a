/*
 * Serves the salesman daily report API. It first resolves which database a request targets, then
 * fills the filter's salesman, hqtr and company lookup lists from IBillRepository. It then pivots
 * raw bill rows into per-salesman groups of date and hqtr rows, with one amount column per
 * company. Every action resolves the database name before loading lookups, and lookups must be
 * loaded before the report is built because the company columns come from the filter's Companies
 * list. RunReportAjax also stores the filter in the filter cache and keeps its key in a cookie
 * that LoadSavedFilter reads back.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using PmsAdvanceReport.Data;
using PmsAdvanceReport.Models;
using PmsAdvanceReport.Models.Reports;
using PmsAdvanceReport.Services.Context;
using SalesmanDailyHqtrCompanyReportVm = PmsAdvanceReport.Models.Reports.SalesmanDailyHqtrCompanyReportVm;
using SalesmanGroupVm = PmsAdvanceReport.Models.Reports.SalesmanGroupVm;

namespace PmsAdvanceReport.Controllers;

[ApiController]
[Route("api/[controller]")]
public class AdvanceReportController : ControllerBase
{
    /// <summary>
    /// An explicit, non-blank name from the request always wins; otherwise the name comes from the
    /// active context held by IDatabaseContextAccessor, which AppStartController.Start sets. With
    /// neither it throws, and each action's catch turns that into a 500 problem response.
    /// </summary>
    private string ResolveDbName(string? requestedDbName = null)
    {
        if (!string.IsNullOrWhiteSpace(requestedDbName))
        {
            return requestedDbName;
        }

        // A missing accessor counts as no active database: the null-conditional chain yields null
        // and falls into the throw below.
        var accessor = HttpContext.RequestServices.GetService(typeof(IDatabaseContextAccessor)) as IDatabaseContextAccessor;
        var currentDb = accessor?.GetCurrent()?.DatabaseName;
        if (string.IsNullOrWhiteSpace(currentDb))
        {
            throw new InvalidOperationException("No active database was found in the current session.");
        }

        return currentDb;
    }

    /// <summary>
    /// Returns only a fixed message; the dbName parameter is not read.
    /// </summary>
    [HttpGet]
    public ActionResult<object> SalesmanDailyHqtrCompany([FromQuery] string? dbName)
    {
        // In this API-first setup, UI is rendered by React SPA.
        return Ok(new { message = "UI is provided by the SPA. Open / or the React route in the browser." });
    }

    /// <summary>
    /// Returns just the three lookup lists for the resolved database, not the rest of the filter.
    /// </summary>
    [HttpGet("FilterOptions")]
    public ActionResult<object> FilterOptions([FromQuery] string? dbName)
    {
        // The logger is optional; when it cannot be resolved, logging is skipped but the action
        // still runs.
        var logger = HttpContext.RequestServices.GetService(typeof(ILogger<AdvanceReportController>)) as ILogger<AdvanceReportController>;
        if (logger is not null)
        {
            logger.LogDebug("FilterOptions called for dbName={dbName}", dbName);
        }

        try
        {
        var vm = new SalesmanDailyHqtrCompanyFilterVm
        {
            DbName = ResolveDbName(dbName)
        };

        LoadLookups(vm);

        var response = new
        {
            Salesmen = vm.Salesmen,
            Hqtrs = vm.Hqtrs,
            Companies = vm.Companies
        };

        return Ok(response);
        }
        catch (Exception ex)
        {
            if (logger is not null)
            {
                logger.LogError(ex, "FilterOptions failed for dbName={dbName}", dbName);
            }
            // Any failure, including no active database or no repository, becomes a 500 problem
            // whose detail is the exception message.
            return Problem(ex.Message, statusCode: 500);
        }
    }

    [HttpPost("RunReportAjax")]
    public ActionResult<SalesmanDailyHqtrCompanyReportVm> RunReportAjax([FromBody] SalesmanDailyHqtrCompanyFilterVm filter)
    {
        if (filter is null)
        {
            // A body that fails to bind gets a 400 before any database or cache work.
            return BadRequest(new { error = "Invalid filter" });
        }

        var cache = HttpContext.RequestServices.GetService(typeof(IFilterCacheService)) as IFilterCacheService;
        var logger = HttpContext.RequestServices.GetService(typeof(ILogger<AdvanceReportController>)) as ILogger;

        try
        {
            filter.DbName = ResolveDbName(filter.DbName);
            // Loaded before saving, so the cached filter carries the lookup lists and the report
            // has Companies to build its columns from.
            LoadLookups(filter);

            // save filter in the cache and set a cookie with its key
            var key = cache is not null ? cache.SaveFilter(filter) : null;
            // With no cache service or an empty key, no cookie is written and the report still
            // runs.
            if (!string.IsNullOrWhiteSpace(key))
            {
                // The cookie holds only the cache key, not the filter itself; HttpOnly keeps it
                // away from page scripts and it expires after 30 days.
                Response.Cookies.Append("report_filter_key", key, new CookieOptions { HttpOnly = true, Expires = DateTimeOffset.UtcNow.AddDays(30) });
            }

            var vm = BuildSalesmanDailyReport(filter);
            return Ok(vm);
        }
        catch (Exception ex)
        {
            if (logger is not null)
            {
                logger.LogError(ex, "RunReportAjax failed");
            }
            return Problem(ex.Message, statusCode: 500);
        }
    }

    /// <summary>
    /// Restores the last filter saved by RunReportAjax for this browser, returning JSON null when
    /// there is no cookie, no cache service or no cached entry.
    /// </summary>
    [HttpGet("LoadSavedFilter")]
    public ActionResult<object> LoadSavedFilter()
    {
        var logger = HttpContext.RequestServices.GetService(typeof(ILogger<AdvanceReportController>)) as ILogger<AdvanceReportController>;

        try
        {
            var key = Request.Cookies["report_filter_key"];
            if (string.IsNullOrWhiteSpace(key))
            {
                return new JsonResult(null);
            }

            var cache = HttpContext.RequestServices.GetService(typeof(IFilterCacheService)) as IFilterCacheService;
            var filter = cache is not null ? cache.GetFilter(key) : null;
            if (filter is null)
            {
                return new JsonResult(null);
            }

            // Dates go out as yyyy-MM-dd strings and the lookup lists are left out; FilterOptions
            // supplies those.
            var view = new
            {
                filter.DbName,
                FromDate = filter.FromDate.ToString("yyyy-MM-dd"),
                ToDate = filter.ToDate.ToString("yyyy-MM-dd"),
                filter.TblFrom,
                filter.HqtrId,
                filter.SalesmanIds,
                filter.CompanyIds,
                filter.AllDates,
                filter.AllSalesmen,
                filter.AllHqtrs,
                filter.AllCompanies
            };

            return Ok(view);
        }
        catch (Exception ex)
        {
            if (logger is not null)
            {
                logger.LogError(ex, "LoadSavedFilter failed");
            }
            return Problem(ex.Message, statusCode: 500);
        }
    }

    /// <summary>
    /// Builds the same report as RunReportAjax but does not cache the filter or set the cookie.
    /// </summary>
    [HttpPost("SalesmanDailyHqtrCompany")]
    public ActionResult<SalesmanDailyHqtrCompanyReportVm> SalesmanDailyHqtrCompany([FromBody] SalesmanDailyHqtrCompanyFilterVm filter)
    {
        var logger = HttpContext.RequestServices.GetService(typeof(ILogger<AdvanceReportController>)) as ILogger<AdvanceReportController>;
        try
        {
            filter.DbName = ResolveDbName(filter.DbName);
            LoadLookups(filter);
            var vm = BuildSalesmanDailyReport(filter);
            return Ok(vm);
        }
        catch (Exception ex)
        {
            if (logger is not null)
            {
                logger.LogError(ex, "SalesmanDailyHqtrCompany POST failed");
            }
            return Problem(ex.Message, statusCode: 500);
        }
    }

    /// <summary>
    /// Overwrites the filter's lookup lists with fresh data from the resolved database, so any
    /// lists sent in the request body are replaced. Throws when the repository cannot be resolved.
    /// </summary>
    private void LoadLookups(SalesmanDailyHqtrCompanyFilterVm vm)
    {
        var repo = HttpContext.RequestServices.GetService(typeof(IBillRepository)) as IBillRepository;
        if (repo is null)
        {
            throw new InvalidOperationException("IBillRepository is not available from RequestServices");
        }

        vm.Salesmen = repo.GetSalesmen(vm.DbName);
        vm.Hqtrs = repo.GetHqtrs(vm.DbName);
        vm.Companies = repo.GetCompanies(vm.DbName);
    }

    /// <summary>
    /// Pivots the raw rows into one group per salesman, ordered by name. Within each group there is
    /// one row per invoice date and hqtr, ordered by date and then hqtr name. Each bill amount is
    /// added to its company column in that row and in the salesman's totals.
    /// </summary>
    private SalesmanDailyHqtrCompanyReportVm BuildSalesmanDailyReport(SalesmanDailyHqtrCompanyFilterVm filter)
    {
        var repo = HttpContext.RequestServices.GetService(typeof(IBillRepository)) as IBillRepository;
        if (repo is null)
        {
            throw new InvalidOperationException("IBillRepository is not available from RequestServices");
        }

        // Each All flag switches its filter off in the query, so with AllDates set, FromDate and
        // ToDate are ignored.
        var rows = repo.GetSalesmanDailyHqtrCompanyRawRows(
            filter.DbName,
            filter.FromDate,
            filter.ToDate,
            filter.SalesmanIds,
            filter.TblFrom,
            filter.HqtrId,
            filter.CompanyIds,
            applyDateFilter: !filter.AllDates,
            applySalesmanFilter: !filter.AllSalesmen,
            applyHqtrFilter: !filter.AllHqtrs,
            applyCompanyFilter: !filter.AllCompanies);
        // An empty CompanyIds list is treated like All. Example: with Companies A(1), B(2), C(3),
        // CompanyIds [2] and AllCompanies false, the columns are [B]; with CompanyIds [] they are
        // [A, B, C].
        var includeAllCompanies = filter.AllCompanies || filter.CompanyIds.Count == 0;
        var companyColumns = filter.Companies
            .Where(x => includeAllCompanies || filter.CompanyIds.Contains(x.Id))
            .Select(x => x.Name)
            .ToList();

        // Columns are keyed by company name, so every row, group and grand-total dictionary below
        // shares the same keys in the same order.
        var vm = new SalesmanDailyHqtrCompanyReportVm
        {
            Filter = filter,
            CompanyColumns = companyColumns,
            GrandTotals = companyColumns.ToDictionary(x => x, _ => 0m)
        };

        // Grouping on both id and name means one id that appears with two different names forms
        // two groups.
        var salesmanGroups = rows
            .GroupBy(x => new { x.SalesmanId, x.SalesmanName })
            .OrderBy(x => x.Key.SalesmanName);

        foreach (var salesmanGroup in salesmanGroups)
        {
            var group = new SalesmanGroupVm
            {
                SalesmanId = salesmanGroup.Key.SalesmanId,
                SalesmanName = salesmanGroup.Key.SalesmanName,
                Totals = companyColumns.ToDictionary(x => x, _ => 0m)
            };

            var dateRows = salesmanGroup
                .GroupBy(x => new { x.InvDate, x.HqtrName })
                .OrderBy(x => x.Key.InvDate)
                .ThenBy(x => x.Key.HqtrName);

            foreach (var dateGroup in dateRows)
            {
                var row = new SalesmanDateRowVm
                {
                    InvDate = dateGroup.Key.InvDate,
                    HqtrName = dateGroup.Key.HqtrName,
                    CompanyAmounts = companyColumns.ToDictionary(x => x, _ => 0m)
                };

                foreach (var bill in dateGroup)
                {
                    // Bills whose company name is not a column are skipped instead of failing the
                    // dictionary lookup, so amounts for unselected companies never reach the row
                    // or totals.
                    if (row.CompanyAmounts.ContainsKey(bill.CompanyName))
                    {
                        row.CompanyAmounts[bill.CompanyName] += bill.Amount;
                    }

                    if (group.Totals.ContainsKey(bill.CompanyName))
                    {
                        group.Totals[bill.CompanyName] += bill.Amount;
                    }
                }

                group.Rows.Add(row);
            }

            // Runs after all of the salesman's rows are summed, so each grand total equals the sum
            // of group totals. For example, salesmen with B totals of 100 and 250 give a B grand
            // total of 350.
            foreach (var company in companyColumns)
            {
                // Grand totals should reflect the sum of salesman totals per company
                vm.GrandTotals[company] += group.Totals[company];
            }

            vm.Groups.Add(group);
        }

        return vm;
    }
}
