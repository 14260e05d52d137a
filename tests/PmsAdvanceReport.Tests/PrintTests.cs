using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace PmsAdvanceReport.Tests;

public class PrintTests
{
    private static JsonElement AuthConfig(TestApp app) =>
        JsonDocument.Parse(File.ReadAllText(Path.Combine(app.ContentRoot, "AppData", "settings", "print", "auth", "print-auth.json"))).RootElement;

    private static async Task<string> LoginCookie(TestApp app, HttpClient client)
    {
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsJsonAsync("/api/PrintAuth/Login", new { accessCode = "wrong" })).StatusCode);
        var login = await client.PostAsJsonAsync("/api/PrintAuth/Login", new { accessCode = AuthConfig(app).GetProperty("AccessCode").GetString() });
        var token = (await TestApp.Json(login)).GetProperty("sessionToken").GetString()!;
        Assert.Contains(login.Headers.GetValues("Set-Cookie"), c => c.StartsWith("pms_print_session="));
        return token;
    }

    [Fact]
    public async Task Invoice_settings_load_save_back_up_and_export()
    {
        using var app = new TestApp();
        var client = app.Client();

        var defaults = await TestApp.Json(await client.GetAsync("/api/PrintSettings/Invoice"));
        Assert.Equal("pms12.accdb", defaults.GetProperty("settings").GetProperty("db").GetString());
        Assert.Equal("none", defaults.GetProperty("settings").GetProperty("defaultActions")[0].GetString());

        var body = new { settings = new { billNo = " L-7 ", defaultActions = new[] { "Server-Save", "server-save" }, artifactAccessMode = "PUBLIC" }, templateHtml = "<p>{{header.invno}}</p>" };
        await TestApp.Json(await client.PostAsJsonAsync("/api/PrintSettings/Invoice", body));
        var saved = await TestApp.Json(await client.GetAsync("/api/PrintSettings/Invoice"));
        Assert.Equal("L-7", saved.GetProperty("settings").GetProperty("billNo").GetString());
        Assert.Equal("server-save", saved.GetProperty("settings").GetProperty("defaultActions").EnumerateArray().Single().GetString());
        Assert.Equal("public", saved.GetProperty("settings").GetProperty("artifactAccessMode").GetString());
        Assert.Equal("<p>{{header.invno}}</p>", saved.GetProperty("templateHtml").GetString());

        var backup = await TestApp.Json(await client.PostAsJsonAsync("/api/PrintSettings/Invoice/Backup", body));
        Assert.Equal("<p>{{header.invno}}</p>", File.ReadAllText(backup.GetProperty("templateFilePath").GetString()!));
        Assert.True(File.Exists(backup.GetProperty("settingsFilePath").GetString()));

        var export = await TestApp.Json(await client.PostAsJsonAsync("/api/PrintSettings/Invoice/Export", new { html = "<b>x</b>", fileName = "inv/1" }));
        Assert.Equal(Path.Combine(app.ContentRoot, "AppData", "settings", "print", "exports", "inv-1.html"), export.GetProperty("filePath").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/PrintSettings/Invoice/Export", new { html = " " })).StatusCode);
    }

    [Fact]
    public async Task Login_needs_the_access_code_and_starts_a_session()
    {
        using var app = new TestApp();
        var client = app.Client();
        Assert.False((await TestApp.Json(await client.GetAsync("/api/PrintAuth/Status"))).GetProperty("isAuthenticated").GetBoolean());

        var token = await LoginCookie(app, client);

        var status = await TestApp.Json(await client.GetAsync("/api/PrintAuth/Status"));
        Assert.True(status.GetProperty("isAuthenticated").GetBoolean());
        Assert.Equal(token, status.GetProperty("cacheScope").GetString());

        var oldPayload = $"{DateTime.UtcNow.AddYears(-6):O}|{Guid.NewGuid():N}";
        using var hmac = new HMACSHA256(Convert.FromBase64String(AuthConfig(app).GetProperty("SessionSalt").GetString()!));
        var oldToken = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{oldPayload}|{Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(oldPayload)))}"));
        var old = new HttpRequestMessage(HttpMethod.Get, "/api/PrintAuth/Status");
        old.Headers.Add("X-Print-Session", oldToken);
        Assert.False((await TestApp.Json(await app.Client().SendAsync(old))).GetProperty("isAuthenticated").GetBoolean());
    }

    [Fact]
    public async Task Automation_lists_printers_and_dispatches_server_actions()
    {
        Environment.SetEnvironmentVariable("PATH", TestApp.Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        using var app = new TestApp();
        var client = app.Client();

        var capabilities = await TestApp.Json(await client.GetAsync("/api/PrintAutomation/Capabilities"));
        Assert.Contains("server-save-pdf", capabilities.GetProperty("serverActions").EnumerateArray().Select(a => a.GetString()));

        var printers = await TestApp.Json(await client.GetAsync("/api/PrintAutomation/Printers"));
        Assert.Equal(File.ReadAllLines(Path.Combine(TestApp.Stubs, "printers.txt")), printers.EnumerateArray().Select(p => p.GetProperty("name").GetString()));
        Assert.True(printers[0].GetProperty("isDefault").GetBoolean());

        var dispatch = await TestApp.Json(await client.PostAsJsonAsync("/api/PrintAutomation/Dispatch", new
        {
            actions = new[] { " Server-Save ", "server-send-text", "fax" },
            html = "<p>L-1</p>",
            fileName = "L-1"
        }));
        var results = dispatch.GetProperty("results");
        Assert.Equal("<p>L-1</p>", File.ReadAllText(results[0].GetProperty("filePath").GetString()!));
        Assert.Equal("Reserved for future API text delivery.", results[1].GetProperty("message").GetString());
        Assert.False(results[1].GetProperty("success").GetBoolean());
        Assert.Equal("Unknown server action.", results[2].GetProperty("message").GetString());

        var none = await TestApp.Json(await client.PostAsJsonAsync("/api/PrintAutomation/Dispatch", new { actions = new[] { " " } }));
        Assert.Equal("none", none.GetProperty("results")[0].GetProperty("action").GetString());

        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/PrintAutomation/Artifact", new { html = "" })).StatusCode);
    }

    [Fact]
    public async Task Shared_artifacts_follow_their_access_mode()
    {
        using var app = new TestApp();
        var client = app.Client();
        var pdf = Path.Combine(app.ContentRoot, "copy.pdf");
        File.WriteAllText(pdf, "%PDF-1.4 test");

        var artifact = await TestApp.Json(await client.PostAsJsonAsync("/api/PrintAutomation/Artifact", new { html = "<p>secret</p>", pdfFilePath = pdf }));
        var url = artifact.GetProperty("publicHtmlUrl").GetString()!;
        var stranger = app.Client();
        Assert.Equal(HttpStatusCode.Unauthorized, (await stranger.GetAsync(url)).StatusCode);

        var token = await LoginCookie(app, client);
        Assert.Equal("<p>secret</p>", await client.GetStringAsync(url));
        var pdfResponse = await client.GetAsync(artifact.GetProperty("publicPdfUrl").GetString());
        Assert.Equal("application/pdf", pdfResponse.Content.Headers.ContentType?.MediaType);
        Assert.Equal("%PDF-1.4 test", await pdfResponse.Content.ReadAsStringAsync());

        var withHeader = new HttpRequestMessage(HttpMethod.Get, url);
        withHeader.Headers.Add("X-Print-Session", token);
        Assert.Equal(HttpStatusCode.OK, (await stranger.SendAsync(withHeader)).StatusCode);

        await client.PostAsJsonAsync("/api/PrintSettings/Invoice", new { settings = new { artifactAccessMode = "public" } });
        var open = await TestApp.Json(await client.PostAsJsonAsync("/api/PrintAutomation/Artifact", new { html = "<p>open</p>" }));
        Assert.Equal("<p>open</p>", await stranger.GetStringAsync(open.GetProperty("publicHtmlUrl").GetString()));

        Assert.Equal(HttpStatusCode.NotFound, (await stranger.GetAsync("/shared/nope")).StatusCode);
    }
}
