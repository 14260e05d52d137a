/*
 * Checks that a database can be used: it takes the given or configured name, resolves it to a
 * file, opens it over OLE DB and reads a company name. Any failure along the way becomes an
 * invalid result carrying the exception message rather than a thrown exception.
 */
using System.Data.OleDb;

namespace PmsAdvanceReport.Services.Context;

public class DatabaseValidationService
{
    private readonly DatabaseResolver _databaseResolver;

    public DatabaseValidationService(DatabaseResolver databaseResolver)
    {
        _databaseResolver = databaseResolver;
    }

    public DatabaseValidationResult Validate(string databaseName)
    {
        try
        {
            // A blank name falls back to the configured default; if that is blank too, validation
            // fails without probing any files.
            var resolvedName = string.IsNullOrWhiteSpace(databaseName) ? _databaseResolver.GetDefaultDatabaseName() : databaseName;
            if (string.IsNullOrWhiteSpace(resolvedName))
            {
                return new DatabaseValidationResult
                {
                    IsValid = false,
                    ErrorMessage = "No database name was provided and no default database is configured."
                };
            }

            var databasePath = _databaseResolver.ResolveDatabasePath(resolvedName);
            // A query that returns no row gives null and so the fixed fallback name, but a NULL
            // column value becomes an empty string and bypasses the fallback.
            var companyName = ReadCompanyName(databasePath) ?? "PMS ERP";

            return new DatabaseValidationResult
            {
                IsValid = true,
                DatabaseName = Path.GetFileName(resolvedName),
                DatabasePath = databasePath,
                CompanyName = companyName
            };
        }
        catch (Exception ex)
        {
            return new DatabaseValidationResult
            {
                IsValid = false,
                ErrorMessage = ex.Message
            };
        }
    }

    public string BuildConnectionString(string databasePath)
    {
        return $@"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={databasePath};Jet OLEDB:Database Password=<database-password>;Persist Security Info=False;";
    }

    private string? ReadCompanyName(string databasePath)
    {
        using var connection = new OleDbConnection(BuildConnectionString(databasePath));
        connection.Open();

        using var command = new OleDbCommand("SELECT TOP 1 name FROM company", connection);
        var result = command.ExecuteScalar();
        return result?.ToString();
    }
}
