// Stand-in for System.Data.OleDb.OleDbCommand, OleDbParameter and OleDbParameterCollection: runs
// the Access SQL text on the SQLite connection, binding "?" placeholders by position in the order
// the parameters were added (their names mean nothing, as with OLE DB).
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb;

/// <summary>
/// Each ExecuteReader or ExecuteScalar call disposes any earlier SQLite command, translates the
/// stored text anew and binds every parameter as $p1, $p2 and so on, passing null values as DBNull.
/// </summary>
public sealed class OleDbCommand : IDisposable
{
    private readonly string _commandText;
    private SqliteCommand? _command;

    public OleDbCommand(string commandText, OleDbConnection connection)
    {
        _commandText = commandText;
        Connection = connection;
    }

    public OleDbConnection Connection { get; }

    public OleDbParameterCollection Parameters { get; } = new();

    public DbDataReader ExecuteReader() => Prepare().ExecuteReader();

    public object? ExecuteScalar() => Prepare().ExecuteScalar();

    public void Dispose() => _command?.Dispose();

    private SqliteCommand Prepare()
    {
        _command?.Dispose();
        _command = Connection.Sqlite.CreateCommand();
        _command.CommandText = AccessSql.Translate(_commandText);
        for (var index = 0; index < Parameters.Count; index++)
        {
            _command.Parameters.AddWithValue(AccessSql.ParameterName(index), Parameters[index].Value ?? DBNull.Value);
        }

        return _command;
    }
}

public sealed class OleDbParameter
{
    public OleDbParameter(string name, object value)
    {
        ParameterName = name;
        Value = value;
    }

    public string ParameterName { get; }

    public object? Value { get; }
}

public sealed class OleDbParameterCollection : List<OleDbParameter>
{
    public new OleDbParameter Add(OleDbParameter parameter)
    {
        base.Add(parameter);
        return parameter;
    }

    public OleDbParameter AddWithValue(string name, object value) => Add(new OleDbParameter(name, value));
}
