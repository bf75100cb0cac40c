/*
 * Holds one row as parallel lists of column names and values, plus a map from name to position,
 * filled either from a DataRow or from a dictionary. Callers read fields by position or by name
 * through the indexers and typed getters, which convert strings, narrower integers and booleans
 * into the requested type. Setting an unknown column name appends it, so the three collections
 * must always grow together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace QuaviRex.Database
{
    public class Record
    {
        private const string TAG = "Record";

        /// <summary>
        /// Values, Columns and ColumnNameToIndex stay aligned: the map's value for a name is that
        /// column's position in both lists.
        /// </summary>
        private List<object> Values = new List<object>();
        private List<string> Columns = new List<string>();
        private Dictionary<string, int> ColumnNameToIndex = new Dictionary<string, int>();

        public Record(System.Data.DataRow record)
        {
            if(record != null)
            {
                LoadRecord(record);
            }
        }

        public Record(Dictionary<string, object> values)
        {
            if (values != null)
            {
                foreach (string sKey in values.Keys)
                {
                    object value = values[sKey];
                    Columns.Add(sKey);
                    Values.Add(value);
                    // Positions follow the dictionary's enumeration order; dictionary keys are
                    // unique, so each name gets exactly one slot.
                    ColumnNameToIndex[sKey] = Columns.Count-1;
                }
            }
        }

        private void LoadRecord(System.Data.DataRow record)
        {
            int iCount = record.Table.Columns.Count;

            for (int index = 0; index < iCount; index++)
            {
                Columns.Add(record.Table.Columns[index].ColumnName);
                Values.Add(record[index]);
                // Position equals the DataRow column ordinal because the lists start empty; this
                // holds because LoadRecord is called only from the constructor.
                ColumnNameToIndex[record.Table.Columns[index].ColumnName] = index;
            }
        }

        public object this[int columnIndex]
        {
            get
            {
                return Values[columnIndex];
            }
            set
            {
                // The positional setter only replaces a value; an index past the end throws
                // instead of adding a column.
                Values[columnIndex] = value;
            }
        }

        public object this[string sColumnName]
        {
            get
            {
                // An unknown name throws KeyNotFoundException; call ContainsColumn first when a
                // column may be absent.
                return Values[ColumnNameToIndex[sColumnName]];
            }
            set
            {
                if(!ColumnNameToIndex.ContainsKey(sColumnName))
                {
                    ColumnNameToIndex[sColumnName] = Values.Count;
                    Columns.Add(sColumnName);
                    Values.Add(value);
                }
                else
                {
                    Values[ColumnNameToIndex[sColumnName]] = value;
                }
            }
        }

        public string GetString(int columnIndex)
        {
            return this[columnIndex] as string;
        }

        public string GetString(string sColumnName)
        {
            return this[sColumnName] as string;
        }

        public long GetLong(int columnIndex)
        {
            object o = this[columnIndex];
            // Strings go through long.Parse and throw on bad text; null and DBNull map to 0; an
            // Int32 is widened; anything else must be a boxed long or the cast throws.
            if(o is string)
                return long.Parse(o as string);
            else if(o == null || o is DBNull)
                return 0;
            else if(o is Int32)
                return (Int32)o;
            else 
                return (long)o;
        }

        public long GetLong(string sColumnName)
        {
            long l = 0;
            object o = this[sColumnName];
            // Unlike the positional overload, this one maps a Boolean to 1 or 0 and has no DBNull
            // case of its own.
            if (o is string)
                l = long.Parse(o as string);
            else if(o == null)
                l = 0;
            else if(o is Int32)
                l = (Int32)o;
            else if(o is Boolean)
                l = (Boolean)o ? 1 : 0;
            else
            {
                try
                {
                    // A DBNull, a boxed double or any other value that is not a boxed long fails
                    // this cast; the exception goes to Log.e and l stays 0.
                    l = (long)o;
                }
                catch(Exception ex)
                {
                    Log.e(TAG, "GetLong("+sColumnName+") "+o, ex);
                }
            }
            return l;
        }

        public bool GetBool(int columnIndex)
        {
            // Only exactly 1 is true, so a stored 2 or -1 reads as false.
            return GetLong(columnIndex) == 1;
        }

        public bool GetBool(string sColumnName)
        {
            return GetLong(sColumnName) == 1;
        }

        public double GetDouble(string sColumnName)
        {
            object o = this[sColumnName];
            // There is no null or DBNull case: anything that is not a string or a float must be a
            // boxed double, otherwise the cast throws.
            if (o is string)
                return double.Parse(o as string);
            else if (o is float)
                return (float) o;
            else
                return (double) o;
        }

        public double GetDouble(int columnIndex)
        {
            object o = this[columnIndex];
            if (o is string)
                return double.Parse(o as string);
            else if (o is float)
                return (float)o;
            else
                return (double)o;
        }

        public DateTime GetDateTime(string sColumnName)
        {
            long value = GetLong(sColumnName);
            // Zero, including a null or DBNull read as 0, means no date and is returned as
            // DateTime.MinValue instead of being converted.
            if (value == 0)
                return DateTime.MinValue;
            else
                return BaseTable.ToDateTime(value);
        }

        public DateTime GetDateTime(int columnIndex)
        {
            long value = GetLong(columnIndex);
            if (value == 0)
                return DateTime.MinValue;
            else
                return BaseTable.ToDateTime(value);
        }

        public List<string> ColumnList
        {
            get
            {
                // Returns a copy, so callers can change the list without touching the record's own
                // column order.
                List<string> list = new List<string>();
                list.AddRange(Columns);
                return list;
            }
        }

        public bool ContainsColumn(string sColumnName)
        {
            return ColumnNameToIndex.ContainsKey(sColumnName);
        }
    }
}
