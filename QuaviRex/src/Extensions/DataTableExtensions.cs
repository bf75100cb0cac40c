/*
 * Table helpers that map an ID column to a string column, copy a row range into a new table with
 * the same column names and types, and fetch the first row whose ID column matches a number.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace QuaviRex.Extensions
{
    public static class DataTableExtensions
    {
        public static Dictionary<long, string> BuildIDToValueDictionary(this DataTable table, string sIDField, string sValueField)
        {
            Dictionary<long, string> dct = new Dictionary<long, string>();
            int indID = table.Columns[sIDField].Ordinal;
            int indValue = table.Columns[sValueField].Ordinal;
            foreach (DataRow record in table.Rows)
            {
                // IDs must be boxed longs or the cast throws. A repeated ID keeps the last row's
                // value, and a non-string value is stored as null.
                dct[(long)record[indID]] = record[indValue] as string;
            }
            return dct;
        }

        public static DataTable CreateCopy(this DataTable table, int iRowStart, int iRowEnd)
        {
            DataTable tableCopy = new DataTable(table.TableName);
            foreach (DataColumn col in table.Columns)
            {
                tableCopy.Columns.Add(col.ColumnName, col.DataType);
            }
            // The range is half-open. Start -2 and end 5 on a 10-row table copies rows 0 to 4, and
            // start 3 with end 3 copies row 3 alone.
            if (iRowStart < 0) iRowStart = 0;
            if (iRowEnd > table.Rows.Count) iRowEnd = table.Rows.Count;
            if (iRowEnd <= iRowStart) iRowEnd = iRowStart + 1;   // at least one row.
            int iColCount = table.Columns.Count;
            for (int i = iRowStart; i < iRowEnd; i++)
            {
                DataRow drCopy = tableCopy.NewRow();
                for (int iCol = 0; iCol < iColCount; iCol++)
                {
                    drCopy[iCol] = table.Rows[i][iCol];
                }
                tableCopy.Rows.Add(drCopy);
            }
            return tableCopy;
        }

        public static DataRow GetRowByID(this DataTable table, long lID, string sIDField)
        {
            if (string.IsNullOrWhiteSpace(sIDField)) return null;
            // Select filters with an expression such as "ItemID=42", and only the first match is
            // returned.
            DataRow[] drs = table.Select(sIDField + "=" + lID.ToString());
            if (drs == null || drs.Length == 0) return null;
            return drs[0];
        }
    }
}
