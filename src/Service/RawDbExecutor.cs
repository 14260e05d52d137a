/*
 * Runs raw SQL through OLE DB and returns the results as a DataTable, a named table in a DataSet,
 * a scalar, a list of strings or a list of row dictionaries. Each call opens and disposes its own
 * connection, and the connection string is the only shared state. RunColumn and RunArray both
 * build on RunTable.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace PmsAdvanceReport.Service
{
    public class RawDbExecutor
    {
        private readonly string _connStr;

        public RawDbExecutor(string connStr)
        {
            _connStr = connStr;
        }

        private OleDbConnection GetConnection()
        {
            return new OleDbConnection(_connStr);
        }
        public DataTable RunTable(string sql, params object[] parameters)
        {
            using var conn = GetConnection();
            using var cmd = new OleDbCommand(sql, conn);

            // OLE DB binds parameters by position, not by name, so every value can be added as
            // "@p". Values must be passed in the same order as the placeholders in the SQL, and
            // null becomes DBNull.
            foreach (var p in parameters)
                cmd.Parameters.AddWithValue("@p", p ?? DBNull.Value);

            using var da = new OleDbDataAdapter(cmd);
            var dt = new DataTable();
            // Fill opens a closed connection itself and closes it afterwards, so no Open call is
            // needed here.
            da.Fill(dt);
            return dt;
        }
        public void RunIntoDataSet(DataSet ds, string tableName, string sql, params object[] parameters)
        {
            using var conn = GetConnection();
            using var cmd = new OleDbCommand(sql, conn);

            if (parameters != null)
                foreach (var p in parameters)
                    cmd.Parameters.AddWithValue("@p", p ?? DBNull.Value);

            using var da = new OleDbDataAdapter(cmd);
            da.Fill(ds, tableName);
        }
        public object? RunScalar(string sql, params object[] parameters)
        {
            using var conn = GetConnection();
            conn.Open();

            using var cmd = new OleDbCommand(sql, conn);

            foreach (var p in parameters)
                cmd.Parameters.AddWithValue("@p", p ?? DBNull.Value);

            return cmd.ExecuteScalar();
        }
        public List<string> RunColumn(string sql, string columnName, params object[] parameters)
        {
            var dt = RunTable(sql, parameters);
            // Database nulls become empty strings through ToString and are then dropped along with
            // empty values. For example, a column holding "A", NULL and "" yields just ["A"].
            return dt.AsEnumerable()
                     .Select(r => r[columnName]?.ToString())
                     .Where(v => !string.IsNullOrEmpty(v))
                     .ToList()!;
        }

        public List<Dictionary<string, object>> RunArray(string sql, params object[] parameters)
        {
            var dt = RunTable(sql, parameters);
            return dt.AsEnumerable()
                     .Select(row => dt.Columns.Cast<DataColumn>()
                                         .ToDictionary(col => col.ColumnName,
                                                       col => row[col]))
                     .ToList();
        }
    }
}
