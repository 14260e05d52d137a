/*
 * Generates schema files for a named database by running SchemaExtractor into the relative folder
 * database/schema, and returns the list of written files as JSON.
 */
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceReport.Data;

namespace PmsAdvanceReport.Controllers;

[ApiController]
[Route("api/[controller]")]
public class SchemaController : ControllerBase
{
    [HttpGet]
    public IActionResult Generate(string dbName)
    {
        if (string.IsNullOrWhiteSpace(dbName))
        {
            return BadRequest(new { success = false, message = "Missing dbName" });
        }

        try
        {
            var extractor = new SchemaExtractor();
            var files = extractor.GenerateSchemaFiles(dbName, "database/schema");
            
            return Ok(new { success = true, files = files });
        }
        catch (Exception ex)
        {
            return BadRequest(new { success = false, message = ex.Message });
        }
    }
}
