/*
 * Reads columns from a data reader by name or by index and turns them into a string, an Int64 or a
 * bool, returning a caller-supplied default when the stored value is missing or of an unhandled
 * type. Each reader type gets the same three conversions twice, once by column name and once by
 * index. The System.Data.SQLite and Microsoft.Data.Sqlite overloads run identical logic, so a
 * change to one set should be copied to the other. The indexer is read once and its result checked
 * by type, so no typed getter on the reader is called.
 */
using System;
using System.Data.SQLite;

namespace QuaviRex.Extensions
{
    public static class SQLiteDataReaderExtensions
    {
        /// <summary>
        /// A string comes back as is, and DBNull or null gives sDefaultIfNull. Any other value goes
        /// through ToString, so an Int64 column holding 42 returns "42".
        /// </summary>
        public static string GetString(this SQLiteDataReader record, string sField, string sDefaultIfNull)
        {
            object objRetValue = record[sField];

            if (objRetValue is string)
            {
                return (string)objRetValue;
            }

            if (objRetValue is DBNull)
            {
                return sDefaultIfNull;
            }

            if (objRetValue == null)
            {
                return sDefaultIfNull;
            }

            return objRetValue.ToString();
        }

        /// <summary>
        /// Same rules as the name overload, with the column picked by zero-based index.
        /// </summary>
        public static string GetString(this SQLiteDataReader record, int columnIndex, string sDefaultIfNull)
        {
            object objRetValue = record[columnIndex];

            if (objRetValue is string)
            {
                return (string)objRetValue;
            }

            if (objRetValue is DBNull)
            {
                return sDefaultIfNull;
            }

            if (objRetValue == null)
            {
                return sDefaultIfNull;
            }

            return objRetValue.ToString();
        }

        /// <summary>
        /// Only Int64 values and strings are converted. Anything else, including DBNull, a double
        /// or a boxed Int32, yields lDefaultIfNull.
        /// </summary>
        public static Int64 GetInt64(this SQLiteDataReader record, string sField, Int64 lDefaultIfNull)
        {
            object objRetValue = record[sField];
            if (objRetValue is Int64)
            {
                return (Int64)objRetValue;
            }

            // Text is parsed with Int64.TryParse, so a column holding "42" returns 42.
            if (objRetValue is string)
            {
                Int64 lRetValue = lDefaultIfNull;
                Int64.TryParse((string)objRetValue, out lRetValue);
                return lRetValue;
            }

            return lDefaultIfNull;

        }

        /// <summary>
        /// Index twin of the name overload above, with the same type checks.
        /// </summary>
        public static Int64 GetInt64(this SQLiteDataReader record, int columnIndex, Int64 lDefaultIfNull)
        {
            object objRetValue = record[columnIndex];
            if (objRetValue is Int64)
            {
                return (Int64)objRetValue;
            }

            if (objRetValue is string)
            {
                Int64 lRetValue = lDefaultIfNull;
                Int64.TryParse((string)objRetValue, out lRetValue);
                return lRetValue;
            }

            return lDefaultIfNull;
        }

        /// <summary>
        /// A bool is returned unchanged, and an Int64 counts as true only when it equals 1, so 0, 2
        /// and -1 all give false. Other types, such as DBNull, give bDefaultIfNull.
        /// </summary>
        public static bool GetBool(this SQLiteDataReader record, int columnIndex, bool bDefaultIfNull)
        {
            object objRetValue = record[columnIndex];
            if (objRetValue is bool)
            {
                return (bool)objRetValue;
            }

            if (objRetValue is Int64)
            {
                return ((Int64)objRetValue == 1);
            }

            // Text is parsed as an integer and is likewise true only for 1, so "1" gives true
            // while "0" or "2" gives false.
            if (objRetValue is string)
            {
                Int64 lValue = bDefaultIfNull == true ? 1 : 0;
                Int64.TryParse((string)objRetValue, out lValue);
                return (lValue == 1);
            }

            return bDefaultIfNull;
        }

        /// <summary>
        /// Name overload of the index version above; both give the same result for the same column.
        /// </summary>
        public static bool GetBool(this SQLiteDataReader record, string sColumnName, bool bDefaultIfNull)
        {
            object objRetValue = record[sColumnName];
            if (objRetValue is bool)
            {
                return (bool)objRetValue;
            }

            if (objRetValue is Int64)
            {
                return ((Int64)objRetValue == 1);
            }

            if (objRetValue is string)
            {
                Int64 lValue = bDefaultIfNull == true ? 1 : 0;
                Int64.TryParse((string)objRetValue, out lValue);
                return (lValue == 1);
            }

            return bDefaultIfNull;
        }

        /// <summary>
        /// Microsoft.Data.Sqlite counterpart of the GetString above: a string as is, DBNull or null
        /// to the default, anything else through ToString.
        /// </summary>
        public static string GetString(this Microsoft.Data.Sqlite.SqliteDataReader record, string sField, string sDefaultIfNull)
        {
            object objRetValue = record[sField];

            if (objRetValue is string)
            {
                return (string)objRetValue;
            }

            if (objRetValue is DBNull)
            {
                return sDefaultIfNull;
            }

            if (objRetValue == null)
            {
                return sDefaultIfNull;
            }

            return objRetValue.ToString();
        }

        /// <summary>
        /// Index form of the Microsoft.Data.Sqlite GetString, with the same three cases.
        /// </summary>
        public static string GetString(this Microsoft.Data.Sqlite.SqliteDataReader record, int columnIndex, string sDefaultIfNull)
        {
            object objRetValue = record[columnIndex];

            if (objRetValue is string)
            {
                return (string)objRetValue;
            }

            if (objRetValue is DBNull)
            {
                return sDefaultIfNull;
            }

            if (objRetValue == null)
            {
                return sDefaultIfNull;
            }

            return objRetValue.ToString();
        }

        /// <summary>
        /// Microsoft.Data.Sqlite counterpart: an Int64 is returned directly, strings are parsed,
        /// and every other type gives lDefaultIfNull.
        /// </summary>
        public static Int64 GetInt64(this Microsoft.Data.Sqlite.SqliteDataReader record, string sField, Int64 lDefaultIfNull)
        {
            object objRetValue = record[sField];
            if (objRetValue is Int64)
            {
                return (Int64)objRetValue;
            }

            if (objRetValue is string)
            {
                Int64 lRetValue = lDefaultIfNull;
                Int64.TryParse((string)objRetValue, out lRetValue);
                return lRetValue;
            }

            return lDefaultIfNull;

        }

        /// <summary>
        /// Index form, with the same checks as the name form above.
        /// </summary>
        public static Int64 GetInt64(this Microsoft.Data.Sqlite.SqliteDataReader record, int columnIndex, Int64 lDefaultIfNull)
        {
            object objRetValue = record[columnIndex];
            if (objRetValue is Int64)
            {
                return (Int64)objRetValue;
            }

            if (objRetValue is string)
            {
                Int64 lRetValue = lDefaultIfNull;
                Int64.TryParse((string)objRetValue, out lRetValue);
                return lRetValue;
            }

            return lDefaultIfNull;
        }

        /// <summary>
        /// Microsoft.Data.Sqlite counterpart: a bool as is, an Int64 or parsed text true only when
        /// equal to 1, anything else the default.
        /// </summary>
        public static bool GetBool(this Microsoft.Data.Sqlite.SqliteDataReader record, int columnIndex, bool bDefaultIfNull)
        {
            object objRetValue = record[columnIndex];
            if (objRetValue is bool)
            {
                return (bool)objRetValue;
            }

            if (objRetValue is Int64)
            {
                return ((Int64)objRetValue == 1);
            }

            if (objRetValue is string)
            {
                Int64 lValue = bDefaultIfNull == true ? 1 : 0;
                Int64.TryParse((string)objRetValue, out lValue);
                return (lValue == 1);
            }

            return bDefaultIfNull;
        }

        /// <summary>
        /// Name form of the Microsoft.Data.Sqlite GetBool, with the same checks as the index form.
        /// </summary>
        public static bool GetBool(this Microsoft.Data.Sqlite.SqliteDataReader record, string sColumnName, bool bDefaultIfNull)
        {
            object objRetValue = record[sColumnName];
            if (objRetValue is bool)
            {
                return (bool)objRetValue;
            }

            if (objRetValue is Int64)
            {
                return ((Int64)objRetValue == 1);
            }

            if (objRetValue is string)
            {
                Int64 lValue = bDefaultIfNull == true ? 1 : 0;
                Int64.TryParse((string)objRetValue, out lValue);
                return (lValue == 1);
            }

            return bDefaultIfNull;
        }
    }
}
