/*
 * Builds OLE DB connection strings and connections, either for the database the current session
 * has selected or for one looked up by name. Both paths hand the resolved path to the validation
 * service's builder. CreateConnection returns an unopened connection that the caller must open and
 * dispose.
 */
using System.Data.OleDb;

namespace PmsAdvanceReport.Services.Context;

public class DatabaseConnectionFactory : IDatabaseConnectionFactory
{
    private readonly IDatabaseContextAccessor _databaseContextAccessor;
    private readonly DatabaseResolver _databaseResolver;
    private readonly DatabaseValidationService _databaseValidationService;

    public DatabaseConnectionFactory(
        IDatabaseContextAccessor databaseContextAccessor,
        DatabaseResolver databaseResolver,
        DatabaseValidationService databaseValidationService)
    {
        _databaseContextAccessor = databaseContextAccessor;
        _databaseResolver = databaseResolver;
        _databaseValidationService = databaseValidationService;
    }

    public string GetConnectionString()
    {
        var current = _databaseContextAccessor.GetCurrent();
        if (current is null)
        {
            // Fails fast rather than building a string from a missing context, so every
            // CreateConnection call made without a selected database stops here.
            throw new InvalidOperationException("No active database is selected for this session.");
        }

        return _databaseValidationService.BuildConnectionString(current.DatabasePath);
    }

    public string GetConnectionString(string databaseName)
    {
        var databasePath = _databaseResolver.ResolveDatabasePath(databaseName);
        return _databaseValidationService.BuildConnectionString(databasePath);
    }

    public OleDbConnection CreateConnection()
    {
        return new OleDbConnection(GetConnectionString());
    }
}
