/*
 * Writes a SQL script for each user table of an Access database file found in the application base
 * directory. GenerateSchemaFiles builds the OLE DB connection string from the file name, opens one
 * connection and lists tables through the provider's schema collections. For each table it writes
 * commented column details, followed by a CREATE TABLE statement, into a folder named after the
 * database. A table whose schema cannot be read gets an .error.txt file instead, so the remaining
 * tables still run. The returned list holds the paths of both kinds of file.
 */
using System.Data.OleDb;
using System.Text;

namespace PmsAdvanceReport.Data
{
    public class SchemaExtractor
    {
        private string BuildConnectionString(string dbName)
        {
            // sanitize dbName to avoid path traversal
            dbName = Path.GetFileName(dbName);
            // The file is looked up only in the application base directory, not the working
            // directory. A missing file fails here, before any provider call.
            var baseDir = AppContext.BaseDirectory; // e.g. bin\...
            var filePath = Path.Combine(baseDir, dbName);

            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("Database file not found", filePath);
            }

            return "Provider=Microsoft.ACE.OLEDB.12.0;" +
                   "Data Source=" + filePath + ";" +
                   "Jet OLEDB:Database Password=YOUR_DATABASE_PASSWORD;" +
                   "Persist Security Info=False;";
        }

        // Public API: generate schema files for the specified DB name (e.g. "account1667.accdb").
        // Returns list of generated file paths
        public List<string> GenerateSchemaFiles(string dbName, string outputRoot = "database/schema")
        {
            string connectionString = BuildConnectionString(dbName);
            var created = new List<string>();

            using var conn = new OleDbConnection(connectionString);
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                // Open failures are rethrown with the database name and the original message,
                // keeping the original exception as InnerException.
                throw new InvalidOperationException($"Failed to open database '{dbName}'. Ensure the file exists and the Access provider is installed. " + ex.Message, ex);
            }

            var tables = conn.GetSchema("Tables");

            // Include only user tables (TABLE) and exclude system tables (MSys...)
            var tableNames = tables.Rows.Cast<System.Data.DataRow>()
                .Where(r => string.Equals(Convert.ToString(r["TABLE_TYPE"]), "TABLE", StringComparison.OrdinalIgnoreCase))
                .Select(r => Convert.ToString(r["TABLE_NAME"]))
                .Where(n => !string.IsNullOrWhiteSpace(n) && !n.StartsWith("MSys", StringComparison.OrdinalIgnoreCase))
                .ToList();

            // Per-database folder under schema root, e.g. database/schema/account1667/
            var dbFolderName = Path.GetFileNameWithoutExtension(dbName);
            // The output root is resolved against the application base directory too. An existing
            // folder is reused, and same-named scripts in it are overwritten.
            var dbOutputFolder = Path.Combine(AppContext.BaseDirectory, outputRoot, dbFolderName);
            Directory.CreateDirectory(dbOutputFolder);

            foreach (var tbl in tableNames)
            {
                try
                {
                    // Fetch columns for this table; restrictions: [TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME]
                    var cols = conn.GetSchema("Columns", new string?[] { null, null, tbl, null });
                    // The provider lists columns by name; the script keeps their ordinal order.
                    cols.DefaultView.Sort = "ORDINAL_POSITION";
                    // ToTable copies the rows in the view's sort order, so both loops below walk
                    // the columns in that order.
                    cols = cols.DefaultView.ToTable();

                    var sb = new StringBuilder();
                    sb.AppendLine($"-- Schema for table: {tbl}");
                    sb.AppendLine($"-- Generated: {DateTime.UtcNow:O}");
                    sb.AppendLine();
                    sb.AppendLine("-- Columns:");
                    foreach (System.Data.DataRow c in cols.Rows)
                    {
                        string colName = Convert.ToString(c["COLUMN_NAME"]) ?? string.Empty;
                        // Each optional schema column is read only if the provider returned it;
                        // otherwise the comment line shows an empty value.
                        string dataType = c.Table.Columns.Contains("DATA_TYPE") ? Convert.ToString(c["DATA_TYPE"]) : string.Empty;
                        string providerType = c.Table.Columns.Contains("PROVIDER_TYPE") ? Convert.ToString(c["PROVIDER_TYPE"]) : string.Empty;
                        string charMax = c.Table.Columns.Contains("CHARACTER_MAXIMUM_LENGTH") ? Convert.ToString(c["CHARACTER_MAXIMUM_LENGTH"]) : string.Empty;
                        string isNullable = c.Table.Columns.Contains("IS_NULLABLE") ? Convert.ToString(c["IS_NULLABLE"]) : string.Empty;

                        sb.AppendLine($"-- {colName} | DATA_TYPE={dataType} | PROVIDER_TYPE={providerType} | MAXLEN={charMax} | NULLABLE={isNullable}");
                    }

                    // CREATE TABLE output
                    sb.AppendLine();
                    sb.AppendLine($"CREATE TABLE [{tbl}] (");

                    var colDefs = new List<string>();
                    foreach (System.Data.DataRow c in cols.Rows)
                    {
                        string colName = Convert.ToString(c["COLUMN_NAME"]) ?? string.Empty;
                        // The numeric DATA_TYPE drives the SQL type mapping. If that column is
                        // absent, the value is null and the column becomes TEXT.
                        string? providerType = c.Table.Columns.Contains("DATA_TYPE") ? Convert.ToString(c["DATA_TYPE"]) : null;
                        string? charMax = c.Table.Columns.Contains("CHARACTER_MAXIMUM_LENGTH") ? Convert.ToString(c["CHARACTER_MAXIMUM_LENGTH"]) : null;
                        string? isNullable = c.Table.Columns.Contains("IS_NULLABLE") ? Convert.ToString(c["IS_NULLABLE"]) : null;

                        // For example, DATA_TYPE "129" with CHARACTER_MAXIMUM_LENGTH "50" maps to
                        // CHAR(50), and "3" maps to INTEGER.
                        string sqlType = MapOleDbDataTypeToSql(providerType, charMax);
                        // IS_NULLABLE comes as "YES" or as a boolean ("True"); anything else,
                        // including a missing IS_NULLABLE, becomes NOT NULL.
                        string nullPart = (string.Equals(isNullable, "YES", StringComparison.OrdinalIgnoreCase) || string.Equals(isNullable, bool.TrueString, StringComparison.OrdinalIgnoreCase)) ? "NULL" : "NOT NULL";
                        colDefs.Add($"    [{colName}] {sqlType} {nullPart}");
                    }

                    // Joining with a comma separator leaves no trailing comma after the last
                    // definition, right before the closing parenthesis.
                    sb.AppendLine(string.Join(",\n", colDefs));
                    sb.AppendLine(");");

                    var file = Path.Combine(dbOutputFolder, tbl + ".sql");
                    File.WriteAllText(file, sb.ToString());
                    created.Add(file);
                }
                catch (Exception exTbl)
                {
                    // The full exception text, including the stack trace, is written beside the
                    // scripts. Its path is still returned, so every table appears in the result.
                    var errFile = Path.Combine(dbOutputFolder, tbl + ".error.txt");
                    File.WriteAllText(errFile, exTbl.ToString());
                    created.Add(errFile);
                }
            }

            return created;
        }

        private string MapOleDbDataTypeToSql(string? dataType, string? maxLen)
        {
            // A missing or non-numeric type falls back to TEXT, as does any code not listed below,
            // so an unexpected type never aborts a table.
            if (string.IsNullOrEmpty(dataType))
            {
                return "TEXT";
            }

            if (!int.TryParse(dataType, out var typeNum))
            {
                return "TEXT";
            }

            // maxLen matters only for code 129. There a null length gives plain CHAR, and every
            // other type ignores it.
            return typeNum switch
            {
                2 => "SMALLINT",  // adSmallInt
                3 => "INTEGER",   // adInteger
                4 => "SINGLE",    // adSingle
                5 => "DOUBLE",    // adDouble
                6 => "CURRENCY", // adCurrency
                7 => "DATETIME",  // adDate
                11 => "BOOLEAN", // adBoolean
                17 => "BYTE",    // adUnsignedTinyInt (1)
                72 => "GUID",    // adGUID
                128 => "BINARY",  // adBinary
                129 => maxLen != null ? $"CHAR({maxLen})" : "CHAR", // adChar
                130 => "TEXT",   // adWChar/string
                131 => "DECIMAL", // adNumeric
                _ => "TEXT",
            };
        }
    }
}
