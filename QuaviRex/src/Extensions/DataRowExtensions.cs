/*
 * Reads DataRow cells by column name or index as strings, longs, bools or doubles. When a cell
 * holds DBNull, null or a type the reader does not convert, it falls back to a caller-supplied
 * default, or to zero or false. The numeric and bool readers convert only a few exact boxed types
 * plus parsed strings, so an int or decimal cell gives the default. IsColumnChanged compares a
 * cell's original and current versions to tell whether an edit altered it.
 */
using System;
using System.Data;

namespace QuaviRex.Extensions
{
    public static class DataRowExtensions
    {
        public static string GetString(this DataRow record, string sField, string sDefaultIfNull)
        {
            object oValue = record[sField];
            // A string cell is returned as is. DBNull or null gives sDefaultIfNull, and any other
            // value gives its ToString text, so a double comes back formatted in the current
            // culture.
            if (oValue is string) return (string)oValue;
            if (oValue is DBNull)
            {
                return sDefaultIfNull;
            }
            else if (oValue == null)
            {
                return sDefaultIfNull;
            }
            return oValue.ToString();
        }

        public static string GetString(this DataRow record, int columnIndex)
        {
            return GetString(record, columnIndex, null);
        }

        public static string GetString(this DataRow record, int columnIndex, string sDefaultIfNull)
        {
            object oValue = record[columnIndex];
            if (oValue is string) return (string)oValue;
            if (oValue is DBNull)
            {
                return sDefaultIfNull;
            }
            else if (oValue == null)
            {
                return sDefaultIfNull;
            }
            return oValue.ToString();
        }

        public static long GetInt64(this DataRow record, string sField, long lDefaultIfNull)
        {
            object o = record[sField];
            // Only boxed long and string cells are read; an int cell or DBNull yields
            // lDefaultIfNull.
            if (o is long) return (long)o;
            else if (o is string)
            {
                long l = lDefaultIfNull;
                // TryParse overwrites l with 0 when parsing fails, so a string like "abc" returns
                // 0 rather than lDefaultIfNull.
                long.TryParse((string)o, out l);
                return l;
            }
            return lDefaultIfNull;
        }

        public static long GetInt64(this DataRow record, int columnIndex, long lDefaultIfNull)
        {
            object o = record[columnIndex];
            if (o is long) return (long)o;
            else if (o is string)
            {
                long l = lDefaultIfNull;
                long.TryParse((string)o, out l);
                return l;
            }
            return lDefaultIfNull;
        }

        public static bool GetBool(this DataRow record, int columnIndex, bool bDefaultIfNull)
        {
            object o = record[columnIndex];
            if (o is bool) return (bool)o;
            else if (o is long)
            {
                // Only exactly 1 counts as true; 0, 2 and -1 all give false.
                return (long)o == 1;
            }
            else if (o is string)
            {
                long l = bDefaultIfNull ? 1 : 0;
                // The parsed number decides: "1" is true, while "0" or "5" is false. An
                // unparseable string gives false because TryParse sets l to 0.
                long.TryParse((string)o, out l);
                return l == 1;
            }
            return bDefaultIfNull;
        }

        public static bool GetBool(this DataRow record, string sColumnName, bool bDefaultIfNull)
        {
            object o = record[sColumnName];
            if (o is bool) return (bool)o;
            else if (o is long) 
            { 
                return (long)o == 1;    
            }
            else if (o is string)
            {
                long l = bDefaultIfNull ? 1 : 0;
                long.TryParse((string)o, out l);
                return l == 1;
            }
            return bDefaultIfNull;
        }

        public static bool GetBool(this DataRow record, string sColumnName)
        {
            return GetBool(record, sColumnName, false);
        }

        public static long GetInt64(this DataRow record, int columnIndex)
        {
            return GetInt64(record, columnIndex, 0);
        }

        public static double GetDouble(this DataRow record, int columnIndex, double dDefaultIfNull)
        {
            return ObjectToDouble(record[columnIndex], dDefaultIfNull);            
        }

        public static double GetDouble(this DataRow record, string sColumn, double dDefaultIfNull)
        {
            return ObjectToDouble(record[sColumn], dDefaultIfNull);
        }

        public static double GetDouble(this DataRow record, int columnIndex)
        {
            return GetDouble(record, columnIndex, 0.0d);
        }

        public static double GetDouble(this DataRow record, string sColumn)
        {
            return GetDouble(record, sColumn, 0.0d);
        }

        /// <summary>
        /// Shared by every GetDouble overload. Double and float cells convert directly, and strings
        /// are parsed with the current culture. Anything else, including DBNull, decimal or int,
        /// returns defaultIfNull.
        /// </summary>
        private static double ObjectToDouble(object o, double defaultIfNull)
        {
            if (o == null) return defaultIfNull;
            if (o is double) { return (double)o; }
            else if (o is string)
            {
                double d = defaultIfNull;
                // As with the long readers, a failed parse leaves 0, not defaultIfNull.
                double.TryParse((string)o, out d);
                return d;
            }
            else if (o is float)
            {
                return (float)o;
            }
            return defaultIfNull;
        }

        public static bool IsColumnChanged(this DataRow record, string sColumn) 
        {
            // A row with no original version, such as a newly added one, counts as changed. A row
            // with no current version, such as a deleted one, does not.
            if (!record.HasVersion(DataRowVersion.Original)) { return true; }
            if (!record.HasVersion(DataRowVersion.Current)) { return false; }

            object ov = record[sColumn, DataRowVersion.Original];
            object cv = record[sColumn, DataRowVersion.Current];
            // Two DBNull values are equal, and one DBNull against a value is a change. Otherwise
            // Equals on the boxed values decides, so 5L against an int 5 differs because the types
            // differ.
            if (ov ==DBNull.Value && cv == DBNull.Value) return false;
            if (ov == DBNull.Value || cv == DBNull.Value) return true;
            return !ov.Equals(cv);
        }

    }

  
}
