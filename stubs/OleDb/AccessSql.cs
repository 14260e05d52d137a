// Part of the OLE DB stand-in: turns the Access SQL that the program sends into SQLite SQL, and
// registers the Access functions that SQLite lacks.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb;

internal static class AccessSql
{
    private static readonly Regex Top = new(@"^\s*SELECT\s+TOP\s+(\d+)\s", RegexOptions.IgnoreCase);
    private static readonly Regex IsNull = new(@"\bISNULL\s*\(", RegexOptions.IgnoreCase);
    private static readonly Regex Format = new(@"\bFormat\s*\(", RegexOptions.IgnoreCase);

    public static string ParameterName(int index) => "$p" + (index + 1).ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// SELECT TOP n becomes LIMIT n; ISNULL(x) and Format(x, f) call the functions registered
    /// below; each "?" outside a string literal becomes $p1, $p2, ... in order.
    /// </summary>
    public static string Translate(string sql)
    {
        var limit = string.Empty;
        var top = Top.Match(sql);
        if (top.Success)
        {
            sql = "SELECT " + sql[top.Length..];
            limit = Environment.NewLine + "LIMIT " + top.Groups[1].Value;
        }

        sql = IsNull.Replace(sql, "access_isnull(");
        sql = Format.Replace(sql, "access_format(");

        var text = new StringBuilder();
        var inString = false;
        var count = 0;
        foreach (var character in sql)
        {
            if (character == '\'')
            {
                inString = !inString;
            }

            if (character == '?' && !inString)
            {
                text.Append(ParameterName(count++));
            }
            else
            {
                text.Append(character);
            }
        }

        return text.Append(limit).ToString();
    }

    public static void RegisterFunctions(SqliteConnection connection)
    {
        connection.CreateFunction("access_isnull", (object? value) => value is null || value is DBNull);
        connection.CreateFunction("access_format", (object? value, string format) => FormatValue(value, format));
    }

    /// <summary>
    /// Access date formats: y, d as in .NET, m is the month and n the minute.
    /// </summary>
    private static string? FormatValue(object? value, string format)
    {
        if (value is null || value is DBNull)
        {
            return null;
        }

        if (!DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        var netFormat = new string(format.Select(character => character switch
        {
            'm' => 'M',
            'n' => 'm',
            _ => character
        }).ToArray());
        return date.ToString(netFormat, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The OLE DB type code and maximum length for an SQLite declared type.
    /// </summary>
    public static (int DataType, long? MaxLength) OleDbType(string declaredType)
    {
        var type = declaredType.ToUpperInvariant();
        if (type.Contains("INT") || type.Contains("COUNTER"))
            return (3, null);
        if (type.Contains("DOUBLE") || type.Contains("REAL") || type.Contains("FLOAT"))
            return (5, null);
        if (type.Contains("CURRENCY") || type.Contains("MONEY"))
            return (6, null);
        if (type.Contains("DATE") || type.Contains("TIME"))
            return (7, null);
        if (type.Contains("BOOL") || type.Contains("BIT") || type.Contains("YESNO"))
            return (11, null);
        var length = Regex.Match(type, @"\((\d+)\)");
        return (130, length.Success ? long.Parse(length.Groups[1].Value, CultureInfo.InvariantCulture) : null);
    }
}
