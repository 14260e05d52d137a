/*
 * Reads sales, purchase, invoice, stock and customer figures from the session's OLE DB database
 * and shapes them into response DTOs for dashboards, lists and invoice printing. Each query method
 * gets a new connection from the factory, opens it, runs Access-dialect SQL (IIF, ISNULL, Format)
 * and disposes everything before returning. Apart from the two injected services, no state is
 * shared between calls. GetDashboardOverview and GetSalesSummary compose the private aggregate,
 * trend, stock and customer queries, opening one connection per query. Column values pass through
 * the static Read helpers, which turn database nulls into zero, empty text or null.
 */
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using PmsAdvanceReport.Models.Context;
using PmsAdvanceReport.Models.Erp;
using PmsAdvanceReport.Services.Context;

namespace PmsAdvanceReport.Services.Erp;

public class ErpQueryService
{
    private readonly IDatabaseConnectionFactory _connectionFactory;
    private readonly IDatabaseContextAccessor _databaseContextAccessor;

    public ErpQueryService(
        IDatabaseConnectionFactory connectionFactory,
        IDatabaseContextAccessor databaseContextAccessor)
    {
        _connectionFactory = connectionFactory;
        _databaseContextAccessor = databaseContextAccessor;
    }

    /// <summary>
    /// Runs separate aggregate queries for today, month-to-date and year-to-date, all ending at
    /// today's date. Card values are formatted as currency, while the subtexts show a count or a
    /// quantity.
    /// </summary>
    public DashboardOverviewResponse GetDashboardOverview()
    {
        var today = DateTime.Today;
        // These are the first day of the current month and of the current year, so MTD and YTD
        // windows grow day by day and reset at month and year boundaries.
        var monthStart = new DateTime(today.Year, today.Month, 1);
        var yearStart = new DateTime(today.Year, 1, 1);

        var current = _databaseContextAccessor.GetCurrent();
        var todaySales = GetSalesAggregate(today, today);
        var mtdSales = GetSalesAggregate(monthStart, today);
        var ytdSales = GetSalesAggregate(yearStart, today);

        // A missing context gives an empty database name and a fixed company label. RecentInvoices
        // covers the last 14 days plus today, capped at 8 rows with no search filter, and
        // TopCustomers uses the month-to-date window.
        return new DashboardOverviewResponse
        {
            ActiveDatabaseName = current?.DatabaseName ?? string.Empty,
            CompanyName = current?.CompanyName ?? "PMS ERP",
            GeneratedAt = DateTime.Now.ToString("dd MMM yyyy hh:mm tt"),
            Metrics =
            {
                new MetricCardDto { Title = "Today's Sales", Value = FormatCurrency(todaySales.OrderValue), Subtext = $"{todaySales.OrderCount} orders", Tone = "success" },
                new MetricCardDto { Title = "MTD Sales", Value = FormatCurrency(mtdSales.OrderValue), Subtext = $"{mtdSales.Quantity:0.##} qty", Tone = "info" },
                new MetricCardDto { Title = "YTD Sales", Value = FormatCurrency(ytdSales.OrderValue), Subtext = $"{ytdSales.OrderCount} invoices", Tone = "warning" },
                new MetricCardDto { Title = "MTD Tax", Value = FormatCurrency(mtdSales.TaxValue), Subtext = "GST output", Tone = "danger" }
            },
            MonthlyTrend = GetMonthlyTrend(6),
            RecentInvoices = GetInvoices(today.AddDays(-14), today, 8, string.Empty),
            StockAlerts = GetStockAlerts(10),
            TopCustomers = GetTopCustomers(monthStart, today, 6)
        };
    }

    /// <summary>
    /// A null limit returns every product batch at or below its minimum, and a value adds a TOP
    /// clause.
    /// </summary>
    public List<StockAlertDto> GetStockAlerts(int? limit = null)
    {
        return GetStockAlertsInternal(limit);
    }

    /// <summary>
    /// Only CustomRange and DailyTrend use the requested dates, while Mtd and Ytd are always
    /// measured up to today whatever dates are passed. Each of the four parts opens its own
    /// connection.
    /// </summary>
    public SalesSummaryResponse GetSalesSummary(DateTime fromDate, DateTime toDate)
    {
        var today = DateTime.Today;
        var monthStart = new DateTime(today.Year, today.Month, 1);
        var yearStart = new DateTime(today.Year, 1, 1);

        return new SalesSummaryResponse
        {
            FromDate = fromDate,
            ToDate = toDate,
            Mtd = GetSalesAggregate(monthStart, today),
            Ytd = GetSalesAggregate(yearStart, today),
            CustomRange = GetSalesAggregate(fromDate, toDate),
            DailyTrend = GetDailyTrend(fromDate, toDate)
        };
    }

    /// <summary>
    /// Returns up to limit sales in the range, newest first. The integer limit goes straight into
    /// TOP, and a non-blank search matches either the invoice number or the party name as a
    /// substring.
    /// </summary>
    public List<InvoiceListItemDto> GetInvoices(DateTime fromDate, DateTime toDate, int limit, string search)
    {
        using var connection = _connectionFactory.CreateConnection();
        connection.Open();

        var items = new List<InvoiceListItemDto>();
        // Each SQL fragment ends with a space so that appended clauses don't run into the previous
        // token.
        var sql = $@"
SELECT TOP {limit}
    sale.invno,
    sale.invdate,
    party.pname,
    sale.gross,
    sale.totaltax,
    sale.noitem,
    sale.type
FROM sale
LEFT JOIN party ON sale.pcode = party.pcode
WHERE sale.invdate BETWEEN ? AND ? ";
        // OLE DB binds ? placeholders by position, not by name, so parameters must be added in the
        // same order as the ? marks, and the @p names have no effect.
        var parameters = new List<OleDbParameter>
        {
            new("@p1", fromDate),
            new("@p2", toDate)
        };

        if (!string.IsNullOrWhiteSpace(search))
        {
            sql += "AND (sale.invno LIKE ? OR party.pname LIKE ?) ";
            // Both LIKE placeholders receive the same %search% pattern, one for each ? in the
            // added clause.
            parameters.Add(new OleDbParameter("@p3", $"%{search}%"));
            parameters.Add(new OleDbParameter("@p4", $"%{search}%"));
        }

        sql += "ORDER BY sale.invdate DESC, sale.invno DESC";

        using var command = new OleDbCommand(sql, connection);
        foreach (var parameter in parameters)
        {
            command.Parameters.Add(parameter);
        }

        using var reader = command.ExecuteReader();
        while (reader is not null && reader.Read())
        {
            // A sale whose pcode has no party row leaves pname null through the LEFT JOIN, and
            // ReadString turns that into empty text. A null invdate becomes DateTime.MinValue.
            // noitem is read as a decimal, and Convert.ToInt32 rounds it to the nearest integer,
            // with ties going to even.
            items.Add(new InvoiceListItemDto
            {
                InvoiceNo = ReadString(reader, "invno"),
                InvoiceDate = ReadDateTime(reader, "invdate") ?? DateTime.MinValue,
                PartyName = ReadString(reader, "pname"),
                TotalAmount = ReadDecimal(reader, "gross"),
                TaxAmount = ReadDecimal(reader, "totaltax"),
                ItemCount = Convert.ToInt32(ReadDecimal(reader, "noitem")),
                Type = ReadString(reader, "type")
            });
        }

        return items;
    }

    /// <summary>
    /// Mirrors GetInvoices against the purchase table, taking amounts from total and saletax and
    /// returning no Type.
    /// </summary>
    public List<PurchaseListItemDto> GetPurchases(DateTime fromDate, DateTime toDate, int limit, string search)
    {
        using var connection = _connectionFactory.CreateConnection();
        connection.Open();

        var items = new List<PurchaseListItemDto>();
        var sql = $@"
SELECT TOP {limit}
    purchase.invno,
    purchase.invdate,
    party.pname,
    purchase.total,
    purchase.saletax,
    purchase.noitem
FROM purchase
LEFT JOIN party ON purchase.pcode = party.pcode
WHERE purchase.invdate BETWEEN ? AND ? ";
        var parameters = new List<OleDbParameter>
        {
            new("@p1", fromDate),
            new("@p2", toDate)
        };

        if (!string.IsNullOrWhiteSpace(search))
        {
            sql += "AND (purchase.invno LIKE ? OR party.pname LIKE ?) ";
            parameters.Add(new OleDbParameter("@p3", $"%{search}%"));
            parameters.Add(new OleDbParameter("@p4", $"%{search}%"));
        }

        sql += "ORDER BY purchase.invdate DESC, purchase.invno DESC";

        using var command = new OleDbCommand(sql, connection);
        foreach (var parameter in parameters)
        {
            command.Parameters.Add(parameter);
        }

        using var reader = command.ExecuteReader();
        while (reader is not null && reader.Read())
        {
            items.Add(new PurchaseListItemDto
            {
                InvoiceNo = ReadString(reader, "invno"),
                InvoiceDate = ReadDateTime(reader, "invdate") ?? DateTime.MinValue,
                PartyName = ReadString(reader, "pname"),
                TotalAmount = ReadDecimal(reader, "total"),
                TaxAmount = ReadDecimal(reader, "saletax"),
                ItemCount = Convert.ToInt32(ReadDecimal(reader, "noitem"))
            });
        }

        return items;
    }

    /// <summary>
    /// Runs three queries on one open connection: header, then lines, then company. Each using
    /// block disposes its reader before the next command executes. If the invoice number matches
    /// nothing, the Header assignment is skipped and Lines stays empty, so callers see whatever
    /// defaults InvoicePrintResponse sets.
    /// </summary>
    public InvoicePrintResponse GetInvoicePrintData(string invoiceNo)
    {
        using var connection = _connectionFactory.CreateConnection();
        connection.Open();

        var response = new InvoicePrintResponse();

        // TOP 1 keeps a single header row even if invno repeats in sale, and InvoiceDate stays
        // nullable here, unlike in the list methods.
        using (var headerCommand = new OleDbCommand(@"
SELECT TOP 1
    sale.invno,
    sale.invdate,
    party.pname,
    party.address1,
    party.address2,
    party.phone1,
    party.bstno,
    sale.gross,
    sale.totaltax,
    sale.total,
    sale.transport
FROM sale
LEFT JOIN party ON sale.pcode = party.pcode
WHERE sale.invno = ?", connection))
        {
            headerCommand.Parameters.Add(new OleDbParameter("@p1", invoiceNo));
            using var headerReader = headerCommand.ExecuteReader();
            if (headerReader is not null && headerReader.Read())
            {
                response.Header = new InvoiceHeaderDto
                {
                    InvoiceNo = ReadString(headerReader, "invno"),
                    InvoiceDate = ReadDateTime(headerReader, "invdate"),
                    PartyName = ReadString(headerReader, "pname"),
                    Address1 = ReadString(headerReader, "address1"),
                    Address2 = ReadString(headerReader, "address2"),
                    Phone = ReadString(headerReader, "phone1"),
                    GstNo = ReadString(headerReader, "bstno"),
                    GrossAmount = ReadDecimal(headerReader, "gross"),
                    TaxAmount = ReadDecimal(headerReader, "totaltax"),
                    NetAmount = ReadDecimal(headerReader, "total"),
                    Transport = ReadString(headerReader, "transport")
                };
            }
        }

        // Lines are returned in RecPos order, and a null pno1 reads as 0 before the conversion to
        // int.
        using (var lineCommand = new OleDbCommand(@"
SELECT
    saledetail.pno1,
    saledetail.PRODUCTNAME,
    saledetail.quantity,
    saledetail.freequantity,
    saledetail.rate,
    saledetail.tax,
    saledetail.discountper,
    saledetail.discount,
    saledetail.NetAmount,
    saledetail.batchno
FROM saledetail
WHERE saledetail.invno = ?
ORDER BY saledetail.RecPos", connection))
        {
            lineCommand.Parameters.Add(new OleDbParameter("@p1", invoiceNo));
            using var lineReader = lineCommand.ExecuteReader();
            while (lineReader is not null && lineReader.Read())
            {
                response.Lines.Add(new InvoiceLineDto
                {
                    ProductId = Convert.ToInt32(ReadDecimal(lineReader, "pno1")),
                    ProductName = ReadString(lineReader, "PRODUCTNAME"),
                    Quantity = ReadDecimal(lineReader, "quantity"),
                    FreeQuantity = ReadDecimal(lineReader, "freequantity"),
                    Rate = ReadDecimal(lineReader, "rate"),
                    TaxAmount = ReadDecimal(lineReader, "tax"),
                    DiscountPercent = ReadDecimal(lineReader, "discountper"),
                    DiscountAmount = ReadDecimal(lineReader, "discount"),
                    NetAmount = ReadDecimal(lineReader, "NetAmount"),
                    BatchNo = ReadString(lineReader, "batchno")
                });
            }
        }

        // The company table is read without a filter, and only its first row is used.
        using (var companyCommand = new OleDbCommand(@"
SELECT TOP 1 name, address1, address2, phone1, bstno
FROM company", connection))
        {
            using var companyReader = companyCommand.ExecuteReader();
            if (companyReader is not null && companyReader.Read())
            {
                response.Company = new InvoiceCompanyDto
                {
                    CompanyName = ReadString(companyReader, "name"),
                    Address1 = ReadString(companyReader, "address1"),
                    Address2 = ReadString(companyReader, "address2"),
                    Phone = ReadString(companyReader, "phone1"),
                    GstNo = ReadString(companyReader, "bstno")
                };
            }
        }

        return response;
    }

    /// <summary>
    /// The saledetail subquery sums quantity per invoice before the join, so each sale row appears
    /// once and its gross and tax aren't multiplied by its line count. For example, a sale with
    /// gross 100 and three lines adds 100 to OrderValue, not 300. BETWEEN includes both ends. With
    /// no matching sales, COUNT gives 0 and the SUMs are null, which ReadDecimal maps to 0.
    /// </summary>
    private SummaryBlockDto GetSalesAggregate(DateTime fromDate, DateTime toDate)
    {
        using var connection = _connectionFactory.CreateConnection();
        connection.Open();

        using var command = new OleDbCommand(@"
SELECT
    COUNT(*) AS OrderCount,
    SUM(IIF(ISNULL(sale.gross), 0, sale.gross)) AS OrderValue,
    SUM(IIF(ISNULL(sale.totaltax), 0, sale.totaltax)) AS TaxValue,
    SUM(IIF(ISNULL(detail.quantity), 0, detail.quantity)) AS QtyValue
FROM sale
LEFT JOIN (SELECT invno, SUM(quantity) AS quantity FROM saledetail GROUP BY invno) AS detail ON sale.invno = detail.invno
WHERE sale.invdate BETWEEN ? AND ?", connection);
        command.Parameters.Add(new OleDbParameter("@p1", fromDate));
        command.Parameters.Add(new OleDbParameter("@p2", toDate));

        using var reader = command.ExecuteReader();
        if (reader is not null && reader.Read())
        {
            return new SummaryBlockDto
            {
                OrderCount = Convert.ToInt32(ReadDecimal(reader, "OrderCount")),
                OrderValue = ReadDecimal(reader, "OrderValue"),
                TaxValue = ReadDecimal(reader, "TaxValue"),
                Quantity = ReadDecimal(reader, "QtyValue")
            };
        }

        // Reached only if the reader yields no row, since an aggregate query without GROUP BY
        // returns one.
        return new SummaryBlockDto();
    }

    private List<TrendPointDto> GetMonthlyTrend(int months)
    {
        using var connection = _connectionFactory.CreateConnection();
        connection.Open();

        // The window starts on the first day of the month that lies months - 1 months back. For
        // months = 6 it covers the current month and the five before it, and months = 1 covers the
        // current month only.
        var monthStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-(months - 1));
        var map = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);

        using (var command = new OleDbCommand(@"
SELECT Format(invdate, 'yyyy-mm') AS MonthKey, SUM(IIF(ISNULL(gross), 0, gross)) AS TotalValue
FROM sale
WHERE invdate >= ?
GROUP BY Format(invdate, 'yyyy-mm')
ORDER BY Format(invdate, 'yyyy-mm')", connection))
        {
            command.Parameters.Add(new OleDbParameter("@p1", monthStart));
            using var reader = command.ExecuteReader();
            while (reader is not null && reader.Read())
            {
                // Lookups only hit when the query's Format text equals the C# "yyyy-MM" key built
                // below, and the dictionary ignores case.
                map[ReadString(reader, "MonthKey")] = ReadDecimal(reader, "TotalValue");
            }
        }

        var result = new List<TrendPointDto>();
        for (var index = 0; index < months; index++)
        {
            // Walks every month in the window so that months without sales still appear, with
            // TryGetValue leaving the value at 0.
            var month = monthStart.AddMonths(index);
            var key = month.ToString("yyyy-MM");
            map.TryGetValue(key, out var value);
            result.Add(new TrendPointDto { Label = month.ToString("MMM yy"), Value = value });
        }

        return result;
    }

    private List<TrendPointDto> GetDailyTrend(DateTime fromDate, DateTime toDate)
    {
        using var connection = _connectionFactory.CreateConnection();
        connection.Open();

        var map = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
        using (var command = new OleDbCommand(@"
SELECT Format(invdate, 'yyyy-mm-dd') AS DayKey, SUM(IIF(ISNULL(gross), 0, gross)) AS TotalValue
FROM sale
WHERE invdate BETWEEN ? AND ?
GROUP BY Format(invdate, 'yyyy-mm-dd')
ORDER BY Format(invdate, 'yyyy-mm-dd')", connection))
        {
            command.Parameters.Add(new OleDbParameter("@p1", fromDate));
            command.Parameters.Add(new OleDbParameter("@p2", toDate));
            using var reader = command.ExecuteReader();
            while (reader is not null && reader.Read())
            {
                map[ReadString(reader, "DayKey")] = ReadDecimal(reader, "TotalValue");
            }
        }

        var result = new List<TrendPointDto>();
        // Steps by whole days and includes both end dates, so a three-day range gives three points
        // and a fromDate after toDate gives an empty list.
        for (var day = fromDate.Date; day <= toDate.Date; day = day.AddDays(1))
        {
            var key = day.ToString("yyyy-MM-dd");
            map.TryGetValue(key, out var value);
            result.Add(new TrendPointDto { Label = day.ToString("dd MMM"), Value = value });
        }

        return result;
    }

    private List<StockAlertDto> GetStockAlertsInternal(int? limit)
    {
        using var connection = _connectionFactory.CreateConnection();
        connection.Open();

        var items = new List<StockAlertDto>();
        // A null limit leaves out TOP entirely, and the trailing newline keeps TOP n apart from
        // the first column name.
        var limitClause = limit.HasValue ? $"TOP {limit.Value}" + Environment.NewLine : string.Empty;
        // Access SQL needs the first join in parentheses when two joins are chained. Grouping
        // includes stock.batchno, so a product can appear once per batch, and each batch's summed
        // quantity is compared with the product's minimum. A product with no stock rows sums to 0,
        // and a null minimum counts as 0. The lowest quantities come first.
        var sql = $@"
SELECT {limitClause}
    product.pno1,
    product.pname,
    party.pname AS CompanyName,
    product.minimum,
    stock.batchno,
    SUM(IIF(ISNULL(stock.quantity), 0, stock.quantity)) AS CurrentQty
FROM (product
LEFT JOIN stock ON product.pno1 = stock.pno1)
LEFT JOIN party ON product.company = party.pcode
GROUP BY product.pno1, product.pname, party.pname, product.minimum, stock.batchno
HAVING SUM(IIF(ISNULL(stock.quantity), 0, stock.quantity)) <= IIF(ISNULL(product.minimum), 0, product.minimum)
ORDER BY SUM(IIF(ISNULL(stock.quantity), 0, stock.quantity)) ASC";

        using var command = new OleDbCommand(sql, connection);
        using var reader = command.ExecuteReader();
        while (reader is not null && reader.Read())
        {
            items.Add(new StockAlertDto
            {
                ProductId = Convert.ToInt32(ReadDecimal(reader, "pno1")),
                ProductName = ReadString(reader, "pname"),
                CompanyName = ReadString(reader, "CompanyName"),
                CurrentQty = ReadDecimal(reader, "CurrentQty"),
                MinimumQty = ReadDecimal(reader, "minimum"),
                BatchNo = ReadString(reader, "batchno")
            });
        }

        return items;
    }

    /// <summary>
    /// Ranks parties by summed sale.total, not gross, within the window. Sales with no matching
    /// party row group together under a null name, which reads back as empty text.
    /// </summary>
    private List<TopPartyDto> GetTopCustomers(DateTime fromDate, DateTime toDate, int limit)
    {
        using var connection = _connectionFactory.CreateConnection();
        connection.Open();

        var items = new List<TopPartyDto>();
        var sql = $@"
SELECT TOP {limit}
    party.pname,
    SUM(IIF(ISNULL(sale.total), 0, sale.total)) AS TotalValue
FROM sale
LEFT JOIN party ON sale.pcode = party.pcode
WHERE sale.invdate BETWEEN ? AND ?
GROUP BY party.pname
ORDER BY SUM(IIF(ISNULL(sale.total), 0, sale.total)) DESC";

        using var command = new OleDbCommand(sql, connection);
        command.Parameters.Add(new OleDbParameter("@p1", fromDate));
        command.Parameters.Add(new OleDbParameter("@p2", toDate));
        using var reader = command.ExecuteReader();
        while (reader is not null && reader.Read())
        {
            items.Add(new TopPartyDto
            {
                PartyName = ReadString(reader, "pname"),
                Amount = ReadDecimal(reader, "TotalValue")
            });
        }

        return items;
    }

    /// <summary>
    /// Numeric columns, including counts and ids, all pass through decimal. DBNull reads as 0, so a
    /// missing value and a real zero look the same to callers.
    /// </summary>
    private static decimal ReadDecimal(IDataRecord reader, string columnName)
    {
        var value = reader[columnName];
        return value == DBNull.Value ? 0 : Convert.ToDecimal(value);
    }

    /// <summary>
    /// DBNull and a null conversion both become empty text, so callers never receive null.
    /// </summary>
    private static string ReadString(IDataRecord reader, string columnName)
    {
        var value = reader[columnName];
        return value == DBNull.Value ? string.Empty : Convert.ToString(value) ?? string.Empty;
    }

    /// <summary>
    /// The only helper that keeps the null, which leaves each caller to pick its own fallback.
    /// </summary>
    private static DateTime? ReadDateTime(IDataRecord reader, string columnName)
    {
        var value = reader[columnName];
        return value == DBNull.Value ? null : Convert.ToDateTime(value);
    }

    /// <summary>
    /// N2 uses the current culture's separators, so 1234.5 shows as Rs. 1,234.50 under a culture
    /// with comma grouping.
    /// </summary>
    private static string FormatCurrency(decimal value)
    {
        return $"Rs. {value:N2}";
    }
}
