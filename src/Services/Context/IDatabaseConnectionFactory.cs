/*
 * Supplies OLE DB connection strings, optionally for a named database, and creates connections.
 */
using System.Data.OleDb;

namespace PmsAdvanceReport.Services.Context;

public interface IDatabaseConnectionFactory
{
    string GetConnectionString();
    string GetConnectionString(string databaseName);
    OleDbConnection CreateConnection();
}
