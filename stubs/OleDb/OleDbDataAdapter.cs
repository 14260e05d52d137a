// Stand-in for System.Data.OleDb.OleDbDataAdapter: fills a table from its command's rows, opening
// the connection for the fill and closing it after, when it was closed before.
namespace System.Data.OleDb;

public sealed class OleDbDataAdapter : IDisposable
{
    private readonly OleDbCommand _selectCommand;

    public OleDbDataAdapter(OleDbCommand selectCommand)
    {
        _selectCommand = selectCommand;
    }

    public int Fill(DataSet dataSet, string srcTable)
    {
        return Fill(dataSet.Tables[srcTable] ?? dataSet.Tables.Add(srcTable));
    }

    public int Fill(DataTable dataTable)
    {
        var connection = _selectCommand.Connection;
        var opened = !connection.IsOpen;
        if (opened)
        {
            connection.Open();
        }

        try
        {
            using var reader = _selectCommand.ExecuteReader();
            for (var index = 0; index < reader.FieldCount; index++)
            {
                if (!dataTable.Columns.Contains(reader.GetName(index)))
                {
                    dataTable.Columns.Add(reader.GetName(index), typeof(object));
                }
            }

            var count = 0;
            while (reader.Read())
            {
                var row = dataTable.NewRow();
                for (var index = 0; index < reader.FieldCount; index++)
                {
                    row[reader.GetName(index)] = reader.GetValue(index);
                }

                dataTable.Rows.Add(row);
                count++;
            }

            return count;
        }
        finally
        {
            if (opened)
            {
                connection.Close();
            }
        }
    }

    public void Dispose()
    {
    }
}
