// Stand-in for the ExcelDataReader.DataSet package, which is not served here: the one member the
// program calls, IExcelDataReader.AsDataSet(), written for this program. Each worksheet becomes a
// DataTable named after the sheet, with untyped columns (Column0, Column1...) and one DataRow per
// worksheet row, the first row included; empty cells are DBNull.
using System.Data;

namespace ExcelDataReader;

public static class ExcelDataReaderExtensions
{
    public static DataSet AsDataSet(this IExcelDataReader reader)
    {
        var dataSet = new DataSet();
        do
        {
            var table = new DataTable(reader.Name);
            while (reader.Read())
            {
                while (table.Columns.Count < reader.FieldCount)
                    table.Columns.Add("Column" + table.Columns.Count, typeof(object));

                var values = new object[table.Columns.Count];
                for (var i = 0; i < values.Length; i++)
                    values[i] = i < reader.FieldCount ? reader.GetValue(i) ?? DBNull.Value : DBNull.Value;
                table.Rows.Add(values);
            }
            dataSet.Tables.Add(table);
        } while (reader.NextResult());

        return dataSet;
    }
}
