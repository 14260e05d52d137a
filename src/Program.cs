using PmsAdvanceReport.Data;
using PmsAdvanceReport.Services;
using PmsAdvanceReport.Services.Context;
using PmsAdvanceReport.Services.Erp;
using PmsAdvanceReport.Services.Navigation;
using PmsAdvanceReport.Services.PrintAutomation;

var builder = WebApplication.CreateBuilder(args);

// Parameters such as db and billType are optional; the actions check blanks themselves.
builder.Services.AddControllersWithViews(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);
builder.Services.AddHttpContextAccessor();
builder.Services.AddDistributedMemoryCache();
builder.Services.AddSession();
builder.Services.AddMemoryCache();

builder.Services.AddScoped<DatabaseResolver>();
builder.Services.AddScoped<DatabaseValidationService>();
builder.Services.AddScoped<IDatabaseContextAccessor, SessionDatabaseContextAccessor>();
builder.Services.AddScoped<IDatabaseConnectionFactory, DatabaseConnectionFactory>();
builder.Services.AddScoped<IBillRepository, BillRepository>();
builder.Services.AddScoped<IFilterCacheService, FilterCacheService>();
builder.Services.AddScoped<IInvoicePrintSettingsStore, InvoicePrintSettingsStore>();
// One instance for the app: it caches the print auth config after the first read.
builder.Services.AddSingleton<IPrintSecurityStore, PrintSecurityStore>();
builder.Services.AddScoped<IPrintAutomationService, PrintAutomationService>();
builder.Services.AddScoped<ErpQueryService>();
builder.Services.AddScoped<NavigationService>();

var app = builder.Build();

if (!app.Environment.IsDevelopment())
{
    app.UseExceptionHandler("/Home/Error");
}

app.UseStaticFiles();
app.UseRouting();
app.UseSession();

app.MapControllers();
app.MapControllerRoute(
    name: "default",
    pattern: "{controller=Home}/{action=Index}/{id?}");

// Requests that no controller takes go to the front-end host, when one is configured.
var spaBaseUrl = app.Configuration["Spa:BaseUrl"];
if (!string.IsNullOrWhiteSpace(spaBaseUrl))
{
    var spaProxy = new SpaProxy(spaBaseUrl);
    app.MapFallback("{**path}", spaProxy.ProxyRequest);
}

app.Run();

public partial class Program { }
