/*
 * Returns sale invoice data as JSON by turning each DataTable in the DataSet from
 * IBillRepository.GetInvoice into a list of column-name-to-value dictionaries. Print exposes the
 * five known tables under fixed keys plus every table under its own name, and can narrow both to a
 * comma-separated includeTables list. Test and Saleinvoice return all tables by name only. A blank
 * db selects the repository's one-argument GetInvoice, and both values are trimmed first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceReport.Data;

namespace PmsAdvanceReport.Controllers;

[ApiController]
[Route("api/[controller]")]
public class BillController : ControllerBase
{
    private readonly IBillRepository _repo;

    public BillController(IBillRepository repo)
    {
        _repo = repo;
    }

    [HttpGet("Print")]
    public IActionResult Print([FromQuery] string billType, [FromQuery] string billNo, [FromQuery] string db, [FromQuery] string? includeTables)
    {
        if (string.IsNullOrWhiteSpace(billNo))
        {
            return BadRequest(new { error = "Invalid request" });
        }

        var ds = string.IsNullOrWhiteSpace(db)
            ? _repo.GetInvoice(billNo.Trim())
            : _repo.GetInvoice(db.Trim(), billNo.Trim());

        var header = ds.Tables["sale"];
        // A missing or empty sale table counts as invoice not found; the other tables may still be
        // absent, and ToRows turns those into empty lists.
        if (header is null || header.Rows.Count == 0)
        {
            return NotFound(new { error = "Invoice not found" });
        }

        var requestedTables = ParseRequestedTables(includeTables);
        var payload = new Dictionary<string, object?>
        {
            ["Header"] = ToRows(header),
            ["Party"] = ToRows(ds.Tables["party"]),
            ["Company"] = ToRows(ds.Tables["company"]),
            ["Detail"] = ToRows(ds.Tables["saledetail"]),
            ["Product"] = ToRows(ds.Tables["product"]),
            ["Tables"] = ds.Tables
                .Cast<DataTable>()
                .ToDictionary(table => table.TableName, table => ToRows(table))
        };

        // Example: includeTables=sale,product keeps only the Header and Product keys, and Tables
        // keeps only the sale and product tables, because table names pass through MapTableName
        // before matching. An unmapped name such as tax matches a table of that same name,
        // ignoring case.
        if (requestedTables.Count > 0)
        {
            payload = payload
                .Where(pair => pair.Key == "Tables" || requestedTables.Contains(pair.Key))
                .ToDictionary(pair => pair.Key, pair => pair.Value);

            payload["Tables"] = ds.Tables
                .Cast<DataTable>()
                .Where(table => requestedTables.Contains(MapTableName(table.TableName)))
                .ToDictionary(table => table.TableName, table => ToRows(table));
        }

        return Ok(payload);
    }

    [HttpGet("Test")]
    public IActionResult Test(string billType, string billNo, string db)
    {
        if (string.IsNullOrWhiteSpace(billNo))
        {
            return BadRequest(new { error = "Invalid request" });
        }

        var ds = string.IsNullOrWhiteSpace(db)
            ? _repo.GetInvoice(billNo.Trim())
            : _repo.GetInvoice(db.Trim(), billNo.Trim());

        var payload = ds.Tables
            .Cast<DataTable>()
            .ToDictionary(table => table.TableName, table => ToRows(table));

        return Ok(payload);
    }

    [HttpGet("Saleinvoice")]
    public IActionResult Saleinvoice(string billType, string billNo, string db)
    {
        if (string.IsNullOrWhiteSpace(billNo))
        {
            return BadRequest(new { error = "Invalid request" });
        }

        var ds = string.IsNullOrWhiteSpace(db)
            ? _repo.GetInvoice(billNo.Trim())
            : _repo.GetInvoice(db.Trim(), billNo.Trim());

        var payload = ds.Tables
            .Cast<DataTable>()
            .ToDictionary(table => table.TableName, table => ToRows(table));

        return Ok(payload);
    }

    /// <summary>
    /// Rows are produced lazily and are enumerated when the response is serialized; DBNull values
    /// become null.
    /// </summary>
    private static IEnumerable<Dictionary<string, object?>> ToRows(DataTable? table)
    {
        if (table is null)
        {
            return Enumerable.Empty<Dictionary<string, object?>>();
        }

        return table.Rows
            .Cast<DataRow>()
            .Select(row => table.Columns
                .Cast<DataColumn>()
                .ToDictionary(col => col.ColumnName, col => row[col] == DBNull.Value ? null : row[col]));
    }

    /// <summary>
    /// Blank input gives an empty set, which Print treats as no narrowing. Entries are trimmed,
    /// empty ones are dropped, aliases are normalized, and matching ignores case.
    /// </summary>
    private static HashSet<string> ParseRequestedTables(string? includeTables)
    {
        if (string.IsNullOrWhiteSpace(includeTables))
        {
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        return includeTables
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(MapTableName)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Maps aliases to the payload keys used by Print, ignoring case; any other name is returned
    /// exactly as given, untrimmed.
    /// </summary>
    private static string MapTableName(string name)
    {
        return name.Trim().ToLowerInvariant() switch
        {
            "sale" or "header" => "Header",
            "party" => "Party",
            "company" => "Company",
            "detail" or "saledetail" => "Detail",
            "product" => "Product",
            _ => name
        };
    }
}
