/*
 * Stores a report filter under a returned key, with an optional time-to-live, and returns it by
 * key as a nullable result.
 */
using PmsAdvanceReport.Models.Reports;

namespace PmsAdvanceReport.Data;

public interface IFilterCacheService
{
    string SaveFilter(SalesmanDailyHqtrCompanyFilterVm filter, TimeSpan? ttl = null);
    SalesmanDailyHqtrCompanyFilterVm? GetFilter(string key);
}
