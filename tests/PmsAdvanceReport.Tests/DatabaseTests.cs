using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace PmsAdvanceReport.Tests;

public class DatabaseTests
{
    /// <summary>The sample's last week, which holds L-1 to L-4 whatever the day.</summary>
    private static readonly string[] Week = { DateTime.Today.AddDays(-7).ToString("yyyy-MM-dd"), DateTime.Today.ToString("yyyy-MM-dd") };

    [Fact]
    public async Task Start_opens_a_named_or_the_default_database_and_refuses_an_unknown_one()
    {
        using var app = TestApp.WithDatabase();
        var client = await app.OpenedClient();
        var overview = await TestApp.Json(await client.GetAsync("/api/dashboard/overview"));
        Assert.Equal("Shree Medical Distributors", overview.GetProperty("companyName").GetString());

        var blank = await app.Client(followRedirects: false).GetAsync("/app/start?db=");
        Assert.Equal("/Dashboard", blank.Headers.Location?.OriginalString);

        var unknownClient = app.Client();
        var page = await unknownClient.GetStringAsync("/app/start?db=missing.accdb");
        Assert.Contains("action=\"/app/start\"", page);
        Assert.Contains("Database file was not found for &#x27;missing.accdb&#x27;.", page);
        var root = await app.Client(followRedirects: false).GetAsync("/");
        Assert.Equal("/Home/DatabaseSelection", root.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task Dashboard_overview_and_stock_alerts_come_from_the_database()
    {
        using var app = TestApp.WithDatabase();
        var client = await app.OpenedClient();

        var overview = await TestApp.Json(await client.GetAsync("/api/dashboard/overview"));
        var today = overview.GetProperty("metrics")[0];
        Assert.Equal("Today's Sales", today.GetProperty("title").GetString());
        Assert.Equal("2 orders", today.GetProperty("subtext").GetString());
        var trend = overview.GetProperty("monthlyTrend");
        Assert.Equal(6, trend.GetArrayLength());
        Assert.All(trend.EnumerateArray(), point => Assert.True(point.GetProperty("value").GetDecimal() > 0));
        Assert.Contains(overview.GetProperty("recentInvoices").EnumerateArray(), i => i.GetProperty("invoiceNo").GetString() == "L-1");
        Assert.Equal("City Care Pharmacy", overview.GetProperty("topCustomers")[0].GetProperty("partyName").GetString());

        var alerts = await TestApp.Json(await client.GetAsync("/api/dashboard/stock-alerts?limit=2"));
        Assert.Equal(new[] { "Azithral 500", "Amlokind 5" }, alerts.EnumerateArray().Select(a => a.GetProperty("productName").GetString()));
        Assert.Equal(12m, alerts[0].GetProperty("currentQty").GetDecimal());
    }

    [Fact]
    public async Task Sales_registers_summary_and_invoice_print_data()
    {
        using var app = TestApp.WithDatabase();
        var client = await app.OpenedClient();

        var summary = await TestApp.Json(await client.GetAsync("/api/sales/summary"));
        Assert.Equal(30, summary.GetProperty("dailyTrend").GetArrayLength());
        Assert.Equal(1290m, summary.GetProperty("dailyTrend")[29].GetProperty("value").GetDecimal());
        var today = await TestApp.Json(await client.GetAsync($"/api/sales/summary?fromDate={Week[0]}&toDate={Week[1]}"));
        Assert.Equal(4, today.GetProperty("customRange").GetProperty("orderCount").GetInt32());
        Assert.Equal(1660m, today.GetProperty("customRange").GetProperty("orderValue").GetDecimal());

        var invoices = await TestApp.Json(await client.GetAsync($"/api/sales/invoices?fromDate={Week[0]}&toDate={Week[1]}"));
        Assert.Equal(4, invoices.GetArrayLength());
        var searched = await TestApp.Json(await client.GetAsync("/api/sales/invoices?search=City"));
        Assert.Equal("L-1", searched.EnumerateArray().Single().GetProperty("invoiceNo").GetString());
        var limited = await TestApp.Json(await client.GetAsync("/api/sales/invoices?limit=1"));
        Assert.Equal(1, limited.GetArrayLength());

        var purchases = await TestApp.Json(await client.GetAsync("/api/sales/purchases?search=Sun"));
        Assert.Equal("P-2", purchases.EnumerateArray().Single().GetProperty("invoiceNo").GetString());

        var print = await TestApp.Json(await client.GetAsync("/api/sales/invoice-print/L-1"));
        Assert.Equal(724.5m, print.GetProperty("header").GetProperty("netAmount").GetDecimal());
        Assert.Equal(new[] { "Azithral 500", "Pan 40" }, print.GetProperty("lines").EnumerateArray().Select(l => l.GetProperty("productName").GetString()));
        Assert.Equal("Shree Medical Distributors", print.GetProperty("company").GetProperty("companyName").GetString());
    }

    [Fact]
    public async Task Bill_print_returns_the_invoice_tables()
    {
        using var app = TestApp.WithDatabase();
        var client = await app.OpenedClient();

        var all = await TestApp.Json(await client.GetAsync("/api/Bill/Print?billNo=L-1&db=pms12.accdb"));
        Assert.Equal(690, all.GetProperty("Header")[0].GetProperty("gross").GetDouble());
        Assert.Equal(2, all.GetProperty("Product").GetArrayLength());

        var narrowed = await TestApp.Json(await client.GetAsync("/api/Bill/Print?billNo=L-1&db=pms12.accdb&includeTables=party,detail"));
        Assert.Equal(new[] { "Party", "Detail", "Tables" }, narrowed.EnumerateObject().Select(p => p.Name));
        Assert.Equal(new[] { "party", "saledetail" }, narrowed.GetProperty("Tables").EnumerateObject().Select(p => p.Name));

        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/Bill/Print?billNo=")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/Bill/Print?billNo=X-9")).StatusCode);

        var test = await TestApp.Json(await client.GetAsync("/api/Bill/Test?billNo=L-2"));
        Assert.Equal(new[] { "company", "sale", "party", "saledetail", "product" }, test.EnumerateObject().Select(p => p.Name));
        var saleInvoice = await TestApp.Json(await client.GetAsync("/api/Bill/Saleinvoice?billNo=L-2&db=pms12.accdb"));
        Assert.Equal("Lifeline Chemists", saleInvoice.GetProperty("party")[0].GetProperty("pname").GetString());
    }

    [Fact]
    public async Task Advance_report_filters_saves_and_adds_up_by_salesman_date_and_hq()
    {
        using var app = TestApp.WithDatabase();
        var client = await app.OpenedClient();

        var options = await TestApp.Json(await client.GetAsync("/api/AdvanceReport/FilterOptions"));
        Assert.Equal(new[] { "Anil Mehta", "BLANK", "Ravi Kumar", "Suresh Patel" }, options.GetProperty("salesmen").EnumerateArray().Select(s => s.GetProperty("name").GetString()));
        Assert.Equal(3, options.GetProperty("companies").GetArrayLength());

        var filter = new
        {
            fromDate = DateTime.Today.AddDays(-7),
            toDate = DateTime.Today,
            salesmanIds = new[] { 201 },
            hqtrId = 1,
            companyIds = new[] { 302, 303 }
        };
        var report = await TestApp.Json(await client.PostAsJsonAsync("/api/AdvanceReport/RunReportAjax", filter));
        var group = report.GetProperty("groups").EnumerateArray().Single();
        Assert.Equal("Ravi Kumar", group.GetProperty("salesmanName").GetString());
        Assert.Equal(2, group.GetProperty("rows").GetArrayLength());
        Assert.Equal(367.5m, group.GetProperty("totals").GetProperty("Sun Pharma").GetDecimal());
        Assert.Equal(63m, report.GetProperty("grandTotals").GetProperty("Mankind Pharma").GetDecimal());

        var saved = await TestApp.Json(await client.GetAsync("/api/AdvanceReport/LoadSavedFilter"));
        Assert.Equal("pms12.accdb", saved.GetProperty("dbName").GetString());
        Assert.Equal(new[] { 302, 303 }, saved.GetProperty("companyIds").EnumerateArray().Select(c => c.GetInt32()));

        var allSalesmen = await TestApp.Json(await client.PostAsJsonAsync("/api/AdvanceReport/SalesmanDailyHqtrCompany", new
        {
            dbName = "pms12.accdb",
            fromDate = DateTime.Today.AddDays(-7),
            toDate = DateTime.Today,
            allSalesmen = true,
            allHqtrs = true,
            hqtrId = 2,
            companyIds = new[] { 301 }
        }));
        Assert.Equal(new[] { "BLANK", "Ravi Kumar" }, allSalesmen.GetProperty("groups").EnumerateArray().Select(g => g.GetProperty("salesmanName").GetString()));
        Assert.Equal(682.5m, allSalesmen.GetProperty("grandTotals").GetProperty("Cipla Ltd").GetDecimal());

        var allButAnil = await TestApp.Json(await client.PostAsJsonAsync("/api/AdvanceReport/SalesmanDailyHqtrCompany", new
        {
            fromDate = DateTime.Today.AddDays(-200),
            toDate = DateTime.Today,
            salesmanIds = new[] { 0, 201, 202 },
            allHqtrs = true,
            allCompanies = true
        }));
        Assert.DoesNotContain("Anil Mehta", allButAnil.GetProperty("groups").EnumerateArray().Select(g => g.GetProperty("salesmanName").GetString()));
    }

    [Fact]
    public async Task Schema_export_writes_one_script_per_table()
    {
        var name = $"schema-{Guid.NewGuid():N}.accdb";
        TestApp.CreateDatabase(Path.Combine(AppContext.BaseDirectory, name));
        using var app = new TestApp();
        var client = app.Client();

        var result = await TestApp.Json(await client.GetAsync($"/api/Schema?dbName={name}"));
        var files = result.GetProperty("files").EnumerateArray().Select(f => f.GetString()!).ToList();
        Assert.Equal(8, files.Count);
        var sale = File.ReadAllText(files.Single(f => f.EndsWith("sale.sql")));
        Assert.Contains("CREATE TABLE [sale] (", sale);
        Assert.Contains("[invdate] DATETIME NULL", sale);
        Assert.Contains("[salespersonno] INTEGER NULL", sale);

        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/Schema?dbName=")).StatusCode);
    }
}
