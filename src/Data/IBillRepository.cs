/*
 * Defines report data access, where each query has one overload that takes a database name and one
 * that does not.
 */
using System.Data;
using PmsAdvanceReport.Models;

namespace PmsAdvanceReport.Data;

public interface IBillRepository
{
    DataSet GetInvoice(string invNo);
    DataSet GetInvoice(string dbName, string invNo);

    List<LookupItemVm> GetSalesmen();
    List<LookupItemVm> GetSalesmen(string dbName);

    List<LookupItemVm> GetHqtrs();
    List<LookupItemVm> GetHqtrs(string dbName);

    List<LookupItemVm> GetCompanies();
    List<LookupItemVm> GetCompanies(string dbName);

    /// <summary>
    /// Each apply flag turns its filter on or off separately from the values passed.
    /// ReportsController sets the flags from whether ids were picked, so empty lists go in with
    /// their flag false.
    /// </summary>
    List<RawReportRow> GetSalesmanDailyHqtrCompanyRawRows(
        DateTime fromDate,
        DateTime toDate,
        List<int> salesmanIds,
        int tblFrom,
        int? hqtrId,
        List<int> companyIds,
        bool applyDateFilter,
        bool applySalesmanFilter,
        bool applyHqtrFilter,
        bool applyCompanyFilter);

    List<RawReportRow> GetSalesmanDailyHqtrCompanyRawRows(
        string dbName,
        DateTime fromDate,
        DateTime toDate,
        List<int> salesmanIds,
        int tblFrom,
        int? hqtrId,
        List<int> companyIds,
        bool applyDateFilter,
        bool applySalesmanFilter,
        bool applyHqtrFilter,
        bool applyCompanyFilter);
}
