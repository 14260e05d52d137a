using System.Net;
using System.Text.RegularExpressions;

namespace PmsAdvanceReport.Tests;

public class ScreenTests
{
    private static string Token(string page) =>
        Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

    [Fact]
    public async Task Dashboard_shows_the_database_and_menu_and_clear_returns_to_selection()
    {
        using var app = TestApp.WithDatabase();
        var client = await app.OpenedClient();

        var page = await client.GetStringAsync("/Dashboard");
        Assert.Contains("<strong>pms12.accdb</strong>", page);
        Assert.Contains("<strong>Shree Medical Distributors</strong>", page);
        Assert.Contains("<a href=\"/Sales/Invoices\">Sales Invoices</a>", page);
        Assert.Contains("<a href=\"/Reports/SalesmanDailyHqtrCompany\">Reports</a>", page);
        Assert.Contains("<small>(Live)</small>", page);

        var clear = await client.PostAsync("/app/clear", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = Token(page)
        }));
        Assert.Equal("/Home/DatabaseSelection", clear.Headers.Location?.OriginalString);
        Assert.Equal("/Home/DatabaseSelection", (await client.GetAsync("/")).Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task Sales_screens_hold_their_tables_and_forms()
    {
        using var app = TestApp.WithDatabase();
        var client = await app.OpenedClient();

        Assert.Contains("fetch('/api/sales/summary?'", await client.GetStringAsync("/Sales/Summary"));
        var invoices = await client.GetStringAsync("/Sales/Invoices");
        Assert.Contains("loadRegister('/api/sales/invoices'", invoices);
        Assert.Contains("name=\"search\"", invoices);
        Assert.Contains("loadRegister('/api/sales/purchases'", await client.GetStringAsync("/Sales/Purchases"));
        var print = await client.GetStringAsync("/Sales/InvoicePrint/L-1");
        Assert.Contains("<h1>Invoice L-1</h1>", print);
        Assert.Contains("encodeURIComponent('L-1')", print);
    }

    [Fact]
    public async Task Privacy_and_error_pages()
    {
        using var app = new TestApp();
        var client = app.Client();

        Assert.Contains("<h1>Privacy Policy</h1>", await client.GetStringAsync("/Home/Privacy"));
        Assert.Contains("<strong>Request ID:</strong>", await client.GetStringAsync("/Home/Error"));
    }

    [Fact]
    public async Task Report_form_lists_the_lookups_and_its_post_shows_the_totals()
    {
        using var app = TestApp.WithDatabase();
        var client = await app.OpenedClient();

        var form = await client.GetStringAsync("/Reports/SalesmanDailyHqtrCompany");
        Assert.Contains("<option value=\"201\">Ravi Kumar</option>", form);
        Assert.Contains("<option value=\"2\">Ujjain</option>", form);
        Assert.Contains("<option value=\"303\">Mankind Pharma</option>", form);

        Task<HttpResponseMessage> RunReport(params string[] companyIds) =>
            client.PostAsync("/Reports/SalesmanDailyHqtrCompany", new FormUrlEncodedContent(new[]
            {
                KeyValuePair.Create("FromDate", DateTime.Today.AddDays(-7).ToString("yyyy-MM-dd")),
                KeyValuePair.Create("ToDate", DateTime.Today.ToString("yyyy-MM-dd")),
                KeyValuePair.Create("HqtrId", "0")
            }.Concat(companyIds.Select(id => KeyValuePair.Create("CompanyIds", id)))));

        var response = await RunReport("301", "303");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var result = await response.Content.ReadAsStringAsync();
        Assert.Contains("<h3>BLANK</h3>", result);
        Assert.Contains("<h3>Ravi Kumar</h3>", result);
        Assert.Contains("<h3>Suresh Patel</h3>", result);
        Assert.DoesNotContain("<th>Sun Pharma</th>", result);
        Assert.Contains("<tbody><tr><th></th> <th>682.50</th>  <th>693.00</th> </tr></tbody>", result);

        var noCompany = await RunReport();
        Assert.Equal(HttpStatusCode.OK, noCompany.StatusCode);
        var plain = await noCompany.Content.ReadAsStringAsync();
        Assert.Contains("<h3>Ravi Kumar</h3>", plain);
        Assert.Contains($"<tr><td>{DateTime.Today.AddDays(-1):dd MMM yyyy}</td>", plain);
    }
}
