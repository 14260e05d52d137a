/*
 * Returns the Razor views for the sales pages with no model. InvoicePrint only passes the route's
 * invoice number to its view through ViewData.
 */
using Microsoft.AspNetCore.Mvc;

namespace PmsAdvanceReport.Controllers;

public class SalesController : Controller
{
    public IActionResult Summary()
    {
        return View();
    }

    public IActionResult Invoices()
    {
        return View();
    }

    public IActionResult Purchases()
    {
        return View();
    }

    [Route("Sales/InvoicePrint/{invoiceNo}")]
    public IActionResult InvoicePrint(string invoiceNo)
    {
        ViewData["InvoiceNo"] = invoiceNo;
        return View();
    }
}
