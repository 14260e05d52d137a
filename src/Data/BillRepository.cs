/*
 * Reads billing data from OLE DB databases for invoice printing, for dropdown lookups and for the
 * salesman, headquarters and company sales report. Each public method has two overloads: one uses
 * the factory's default connection and the other builds a connection from the string the factory
 * returns for a named database. Both overloads hand off to one private static worker, so each
 * query exists only once. Invoice data is assembled table by table into a DataSet, lookups become
 * LookupItemVm lists, and the report returns one computed row per sale detail line for the caller
 * to aggregate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using PmsAdvanceReport.Models;
using PmsAdvanceReport.Service;
using PmsAdvanceReport.Services.Context;

namespace PmsAdvanceReport.Data
{
    public class BillRepository : IBillRepository
    {
        /// <summary>
        /// Supplies connection strings and default connections; a fresh connection or executor is
        /// built from it on every call, and none is kept between calls.
        /// </summary>
        private readonly IDatabaseConnectionFactory _databaseConnectionFactory;

        public BillRepository(IDatabaseConnectionFactory databaseConnectionFactory)
        {
            _databaseConnectionFactory = databaseConnectionFactory;
        }

        // ============================================================
        // GET INVOICE DATA
        // ============================================================
        public DataSet GetInvoice(string invNo)
        {
            // Connection handling for invoice reads is left to RawDbExecutor, which receives only
            // a connection string.
            var db = new RawDbExecutor(_databaseConnectionFactory.GetConnectionString());
            return GetInvoiceInternal(db, invNo);
        }

        public DataSet GetInvoice(string dbName, string invNo)
        {
            // Same as the default overload, but it runs against the database whose connection
            // string the factory returns for dbName.
            var db = new RawDbExecutor(_databaseConnectionFactory.GetConnectionString(dbName));
            return GetInvoiceInternal(db, invNo);
        }

        /// <summary>
        /// Fills the DataSet in dependency order: company first, then the sale header, then the
        /// party and detail rows keyed off it, then the products those details reference. The sale
        /// query must come first because the party query needs the customer code from the sale row.
        /// </summary>
        private static DataSet GetInvoiceInternal(RawDbExecutor db, string invNo)
        {
            // ================= DATASET =================
            var ds = new DataSet();

            // ================= COMPANY =================
            db.RunIntoDataSet(ds, "company",
                "SELECT * FROM company");

            // ================= SALE =================
            db.RunIntoDataSet(ds, "sale",
                "SELECT * FROM sale WHERE invno = ?", invNo);

            // With no sale for invNo, the caller gets back only the company table and an empty or
            // missing sale table. Party, saledetail and product are never added, so consumers must
            // check for those tables before reading them.
            var saleTable = ds.Tables["sale"];
            if (saleTable == null || saleTable.Rows.Count == 0)
                return ds;

            // Only the first sale row supplies the customer code, and a null pcode is sent as an
            // empty string rather than DBNull.
            string pcode = saleTable.Rows[0]["pcode"]?.ToString() ?? string.Empty;

            // ================= PARTY =================
            db.RunIntoDataSet(ds, "party",
                "SELECT * FROM party WHERE pcode = ?", pcode);

            // ================= SALEDETAIL =================
            db.RunIntoDataSet(ds, "saledetail",
                "SELECT * FROM saledetail WHERE invno = ?", invNo);

            // ================= PRODUCT =================
            var productList = db.RunColumn(
                "SELECT DISTINCT pno1 FROM saledetail WHERE invno = ?",
                "pno1",
                invNo);

            // The product query is skipped when there are no detail rows, so an empty IN () clause
            // is never built.
            if (productList.Count > 0)
            {
                // Builds one positional placeholder per distinct product number, e.g. three
                // products give "?,?,?", so the values go in as parameters rather than into the
                // SQL text. Null product numbers are sent as empty strings.
                string pnoText = string.Join(",", productList.Select(p => "?"));
                db.RunIntoDataSet(ds, "product",
                    "SELECT * FROM product WHERE pno1 IN (" + pnoText + ")",
                    productList.Select(p => (object)(p ?? "")).ToArray());
            }

            return ds;
        }

        // ============================================================
        // SALESMEN (Dropdown)
        // ============================================================
        public List<LookupItemVm> GetSalesmen()
        {
            // The worker opens this connection, and the using declaration disposes it when this
            // method returns.
            using var con = _databaseConnectionFactory.CreateConnection();
            return GetSalesmenInternal(con);
        }

        public List<LookupItemVm> GetSalesmen(string dbName)
        {
            // For a named database, the OleDbConnection is built here from the factory's
            // connection string instead of coming from CreateConnection.
            using var con = new OleDbConnection(_databaseConnectionFactory.GetConnectionString(dbName));
            return GetSalesmenInternal(con);
        }

        // ============================================================
        // HQTRS (Dropdown)
        // ============================================================
        public List<LookupItemVm> GetHqtrs()
        {
            using var con = _databaseConnectionFactory.CreateConnection();
            return GetHqtrsInternal(con);
        }

        public List<LookupItemVm> GetHqtrs(string dbName)
        {
            using var con = new OleDbConnection(_databaseConnectionFactory.GetConnectionString(dbName));
            return GetHqtrsInternal(con);
        }

        /// <summary>
        /// Company lookup, meaning the parties that appear as the company of at least one product.
        /// </summary>
        public List<LookupItemVm> GetCompanies()
        {
            using var con = _databaseConnectionFactory.CreateConnection();
            return GetCompaniesInternal(con);
        }

        public List<LookupItemVm> GetCompanies(string dbName)
        {
            using var con = new OleDbConnection(_databaseConnectionFactory.GetConnectionString(dbName));
            return GetCompaniesInternal(con);
        }

        /// <summary>
        /// Expects a connection that is not yet open, because it calls Open itself;
        /// OleDbConnection.Open throws on an already open connection.
        /// </summary>
        private static List<LookupItemVm> GetSalesmenInternal(OleDbConnection con)
        {
            var list = new List<LookupItemVm>();
            con.Open();

            // Lists parties with account type 30 plus a synthetic BLANK entry with Id 0. The BLANK
            // row is produced once per party row, but UNION removes duplicates so it appears only
            // once, and ORDER BY Name sorts it among the real names. If party is empty, no BLANK
            // row comes back either.
            string sql = @"
SELECT pcode AS Id, pname AS Name
FROM party
WHERE accounttype = 30

UNION

SELECT 0 AS Id, 'BLANK' AS Name
FROM party

ORDER BY Name";

            using var cmd = new OleDbCommand(sql, con);
            using var reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                // Convert.ToInt32 throws on a DBNull Id or one outside the Int32 range, which
                // aborts the whole lookup.
                list.Add(new LookupItemVm
                {
                    Id = Convert.ToInt32(reader["Id"]),
                    Name = reader["Name"].ToString() ?? string.Empty
                });
            }

            return list;
        }

        private static List<LookupItemVm> GetHqtrsInternal(OleDbConnection con)
        {
            var list = new List<LookupItemVm>();
            con.Open();

            // District numbers and names become the headquarters lookup, sorted by name; unlike
            // the salesmen list, no BLANK entry is added.
            string sql = @"
SELECT districtno AS Id,
       districtname AS Name
FROM district
ORDER BY districtname";

            using var cmd = new OleDbCommand(sql, con);
            using var reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                list.Add(new LookupItemVm
                {
                    Id = Convert.ToInt32(reader["Id"]),
                    Name = reader["Name"].ToString() ?? string.Empty
                });
            }

            return list;
        }

        private static List<LookupItemVm> GetCompaniesInternal(OleDbConnection con)
        {
            var list = new List<LookupItemVm>();
            con.Open();

            // DISTINCT collapses the many products of a company into one entry per company party,
            // and parties not referenced by any product's company column are left out.
            string sql = @"
SELECT DISTINCT
       party.pcode AS Id,
       party.pname AS Name
FROM product
INNER JOIN party ON product.company = party.pcode
ORDER BY party.pname";

            using var cmd = new OleDbCommand(sql, con);
            using var reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                list.Add(new LookupItemVm
                {
                    Id = Convert.ToInt32(reader["Id"]),
                    Name = reader["Name"].ToString() ?? string.Empty
                });
            }

            return list;
        }

        // ============================================================
        // SALESMAN DAILY – HQTR – COMPANY REPORT
        // ============================================================
        /// <summary>
        /// Returns raw rows (one per sale detail) for flexible aggregation on the server or client.
        /// </summary>
        public List<RawReportRow> GetSalesmanDailyHqtrCompanyRawRows(
            DateTime fromDate,
            DateTime toDate,
            List<int> salesmanIds,
            int tblFrom,
            int? hqtrId,
            List<int> companyIds,
            bool applyDateFilter,
            bool applySalesmanFilter,
            bool applyHqtrFilter,
            bool applyCompanyFilter)
        {
            // The connection is opened here before the worker runs, because the worker never calls
            // Open yet runs several commands on it in sequence.
            using var con = _databaseConnectionFactory.CreateConnection();
            con.Open();

            return GetSalesmanDailyHqtrCompanyRawRowsInternal(
                con,
                fromDate,
                toDate,
                salesmanIds,
                tblFrom,
                hqtrId,
                companyIds,
                applyDateFilter,
                applySalesmanFilter,
                applyHqtrFilter,
                applyCompanyFilter);
        }

        public List<RawReportRow> GetSalesmanDailyHqtrCompanyRawRows(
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
            bool applyCompanyFilter)
        {
            using var con = new OleDbConnection(_databaseConnectionFactory.GetConnectionString(dbName));
            con.Open();

            return GetSalesmanDailyHqtrCompanyRawRowsInternal(
                con,
                fromDate,
                toDate,
                salesmanIds,
                tblFrom,
                hqtrId,
                companyIds,
                applyDateFilter,
                applySalesmanFilter,
                applyHqtrFilter,
                applyCompanyFilter);
        }

        /// <summary>
        /// Builds the report query from a fixed join plus optional WHERE conditions, dropping first
        /// any filter that would select everything. Each detail line is then read into a
        /// RawReportRow with its computed amount. The connection must already be open.
        /// </summary>
        private static List<RawReportRow> GetSalesmanDailyHqtrCompanyRawRowsInternal(
            OleDbConnection con,
            DateTime fromDate,
            DateTime toDate,
            List<int> salesmanIds,
            int tblFrom,
            int? hqtrId,
            List<int> companyIds,
            bool applyDateFilter,
            bool applySalesmanFilter,
            bool applyHqtrFilter,
            bool applyCompanyFilter)
        {
            var list = new List<RawReportRow>();

            // The LEFT JOINs keep detail lines whose salesman, product, company, customer or
            // district is missing, and those rows come back with NULL columns. The nested
            // parentheses group each join pair, as Access SQL needs when a query has more than one
            // join.
            string baseSql = @"
SELECT
    sale.invdate,
    salesman.pcode AS SalesmanId,
    salesman.pname AS SalesmanName,
    district.districtno AS HqtrId,
    district.districtname AS HqtrName,
    company.pcode AS CompanyId,
    company.pname AS CompanyName,
    saledetail.quantity AS Quantity,
    saledetail.rate AS Rate,
    saledetail.discount AS Discount,
    saledetail.tax AS Tax
FROM (((((sale
INNER JOIN saledetail ON sale.invno = saledetail.invno)
LEFT JOIN party AS salesman ON salesman.pcode = sale.salespersonno)
LEFT JOIN product ON product.pno1 = saledetail.pno1)
LEFT JOIN party AS company ON company.pcode = product.company)
LEFT JOIN party AS cust ON cust.pcode = sale.pcode)
LEFT JOIN district ON district.districtno = cust.partydistrict
";

            // Conditions and parameters are built in step. OLE DB placeholders are positional, so
            // each parameter must be added in the same order as its ? appears in the joined WHERE
            // text; names such as @p1 play no part in binding.
            var conditions = new List<string>();
            var parameters = new List<OleDbParameter>();

            // If filters would select ALL salesmen, ignore them so we also include invoices with NULL salesperson
            // Only distinct real salesmen count: BLANK (0) and repeated ids don't make up the total.
            if (applySalesmanFilter && salesmanIds.Count > 0)
            {
                // Example: salesmanIds [0, 5, 5, 7] with 2 salesmen in party gives the distinct
                // non-zero ids {5, 7}. Their count 2 is >= 2, so the filter is dropped. If the
                // count query throws, the exception is swallowed and the filter stays as
                // requested.
                try
                {
                    using var allSalesmenCmd = new OleDbCommand("SELECT COUNT(DISTINCT pcode) FROM party WHERE accounttype = 30", con);
                    var totalSalesmen = Convert.ToInt32(allSalesmenCmd.ExecuteScalar() ?? 0);
                    if (salesmanIds.Where(id => id != 0).Distinct().Count() >= totalSalesmen)
                        applySalesmanFilter = false;
                }
                catch { }
            }

            // Same for company
            if (applyCompanyFilter && companyIds.Count > 0)
            {
                try
                {
                    // Counts distinct non-null company codes on products; choosing that many
                    // distinct ids or more turns the company filter off. Unlike the salesman
                    // check, id 0 counts toward the chosen total here.
                    using var allCompaniesCmd = new OleDbCommand("SELECT COUNT(DISTINCT product.company) FROM product", con);
                    var totalCompanies = Convert.ToInt32(allCompaniesCmd.ExecuteScalar() ?? 0);
                    if (companyIds.Distinct().Count() >= totalCompanies)
                        applyCompanyFilter = false;
                }
                catch { }
            }

            // Defensive: treat HqtrId == 0 as "ALL" unless an explicit blank/unassigned mode appears.
            // In this dashboard, "ALL" should not exclude NULL party district rows.
            if (applyHqtrFilter)
            {
                // A missing or zero headquarters id means all districts, so no district condition
                // is added and customers without a district stay in.
                if (!hqtrId.HasValue || hqtrId.Value == 0)
                    applyHqtrFilter = false;
            }

            if (applyDateFilter)
            {
                // BETWEEN includes both ends; if invdate carries a time, rows on the last day
                // later than toDate's time of day fall outside.
                conditions.Add("sale.invdate BETWEEN ? AND ?");
                parameters.Add(new OleDbParameter("@p1", fromDate));
                parameters.Add(new OleDbParameter("@p2", toDate));
            }

            if (applySalesmanFilter && salesmanIds.Count > 0)
            {
                var placeholders = new List<string>();
                for (var i = 0; i < salesmanIds.Count; i++)
                {
                    placeholders.Add("?");
                    // Adds one parameter per list entry, duplicates included, so the placeholder
                    // count always equals the parameter count for this clause.
                    parameters.Add(new OleDbParameter($"@s{i}", salesmanIds[i]));
                }

                conditions.Add("sale.salespersonno IN (" + string.Join(',', placeholders) + ")");
            }

            // Filters on the customer's district, so sales to customers with no district never
            // match this condition.
            if (applyHqtrFilter && hqtrId.HasValue && hqtrId.Value != 0)
            {
                conditions.Add("district.districtno = ?");
                parameters.Add(new OleDbParameter("@p_hq", hqtrId.Value));
            }

            if (applyCompanyFilter && companyIds.Count > 0)
            {
                var placeholders = new List<string>();
                for (var i = 0; i < companyIds.Count; i++)
                {
                    placeholders.Add("?");
                    parameters.Add(new OleDbParameter($"@c{i}", companyIds[i]));
                }

                // Filters on product.company, so detail lines whose product has no company, or
                // that have no product row, are excluded while this filter is on.
                conditions.Add("product.company IN (" + string.Join(',', placeholders) + ")");
            }

            string sql = baseSql;
            if (conditions.Count > 0)
                sql += " WHERE " + string.Join(" AND ", conditions);

            // Rows come back in invoice date order, and rows with the same date have no defined
            // order.
            sql += " ORDER BY sale.invdate";

            using var cmd = new OleDbCommand(sql, con);

            foreach (var p in parameters)
                cmd.Parameters.Add(p);

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Each column is read with a DBNull check. Missing dates become DateTime.MinValue,
                // missing ids 0, a missing salesman name BLANK, other missing names empty and
                // missing numbers 0, so a row with no salesman matches the Id 0 BLANK entry of the
                // salesmen lookup.
                var invDate = reader["invdate"] == DBNull.Value
                    ? DateTime.MinValue
                    : Convert.ToDateTime(reader["invdate"]);

                var saId = reader["SalesmanId"] == DBNull.Value
                    ? 0
                    : Convert.ToInt32(reader["SalesmanId"]);

                var saName = reader["SalesmanName"] == DBNull.Value
                    ? "BLANK"
                    : reader["SalesmanName"].ToString()!;

                var hqId = reader["HqtrId"] == DBNull.Value
                    ? 0
                    : Convert.ToInt32(reader["HqtrId"]);

                var hqName = reader["HqtrName"] == DBNull.Value
                    ? string.Empty
                    : reader["HqtrName"].ToString();

                var cmpId = reader["CompanyId"] == DBNull.Value
                    ? 0
                    : Convert.ToInt32(reader["CompanyId"]);

                var cmpName = reader["CompanyName"] == DBNull.Value
                    ? string.Empty
                    : reader["CompanyName"].ToString();

                decimal quantity = reader["Quantity"] == DBNull.Value
                    ? 0
                    : Convert.ToDecimal(reader["Quantity"]);

                decimal rate = reader["Rate"] == DBNull.Value
                    ? 0
                    : Convert.ToDecimal(reader["Rate"]);

                decimal discount = reader["Discount"] == DBNull.Value
                    ? 0
                    : Convert.ToDecimal(reader["Discount"]);

                decimal tax = reader["Tax"] == DBNull.Value
                    ? 0
                    : Convert.ToDecimal(reader["Tax"]);

                // Line amount is quantity times rate, less discount, plus tax, with discount and
                // tax taken as absolute amounts. For example, quantity 10, rate 12.5, discount 5
                // and tax 3 give 125 - 5 + 3 = 123.
                var amount = quantity * rate - discount + tax;

                // Extra client-side safety: enforce filters even if SQL parameters do not apply as expected.
                if (applySalesmanFilter && salesmanIds.Count > 0 && !salesmanIds.Contains(saId))
                    continue;

                // These checks compare against the defaulted values, so a row with no district has
                // hqId 0 and fails any non-zero headquarters filter.
                if (applyHqtrFilter && hqtrId.HasValue && hqtrId.Value != 0 && hqtrId.Value != hqId)
                    continue;

                if (applyCompanyFilter && companyIds.Count > 0 && !companyIds.Contains(cmpId))
                    continue;

                // A whitespace-only salesman name is shown as BLANK too, and HqtrName and
                // CompanyName fall back to empty when ToString yields null.
                list.Add(new RawReportRow
                {
                    InvDate = invDate,
                    SalesmanId = saId,
                    SalesmanName = string.IsNullOrWhiteSpace(saName) ? "BLANK" : saName,
                    HqtrName = hqName ?? string.Empty,
                    HqtrId = hqId,
                    CompanyName = cmpName ?? string.Empty,
                    CompanyId = cmpId,
                    Amount = amount
                });
            }

            return list;
        }

    }
}
