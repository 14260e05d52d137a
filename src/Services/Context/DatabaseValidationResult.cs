/*
 * Outcome of validating a database; on failure Validate sets only IsValid and ErrorMessage, and
 * the other fields keep their defaults.
 */
namespace PmsAdvanceReport.Services.Context;

public class DatabaseValidationResult
{
    public bool IsValid { get; set; }
    public string DatabaseName { get; set; } = string.Empty;
    public string DatabasePath { get; set; } = string.Empty;
    public string CompanyName { get; set; } = "PMS ERP";
    public string? ErrorMessage { get; set; }
}
