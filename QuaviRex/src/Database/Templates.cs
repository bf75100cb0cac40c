/*
 * Maps the templates table, which stores each named template as a JSON object in its data column,
 * and rebuilds a one-row DataTable from such a template. TemplateToRecord lays out one column per
 * requested field name and fills the slots from matching JSON properties via JTokenToValue. An
 * optional ILoadTemplateListener can rewrite each loaded value and then fill any slot that is
 * still empty. The row is finally written with DBNull for empty slots, and any exception along the
 * way is logged and makes the result null.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Newtonsoft.Json.Linq;

namespace QuaviRex.Database
{
    public class Templates : BaseTable
    {
        private const string TAG = "Templates";

        // --------------------------------------------------------------------------------
        // Create Table
        // --------------------------------------------------------------------------------
        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS templates(_id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, recordType INTEGER DEFAULT 0, name TEXT DEFAULT '', data TEXT DEFAULT '', modifiedHH INTEGER DEFAULT 0, createDate INTEGER DEFAULT 0, templateType INTEGER DEFAULT 0)";

        public class Fields
        {
            /// <summary>
            /// recordType is a table column but not in this list, so the COL_ positions below count
            /// only these six names.
            /// </summary>
            public static readonly string[] ALL_FIELDS =
            {
                ID,
                NAME,
                DATA,
                MODIFIED_HH,
                CREATEDATE,
                TEMPLATE_TYPE
            };

            public const string ID               = "_id";
            public const string NAME             = "name";
            public const string DATA             = "data";
            public const string RECORD_TYPE      = "recordType";
            public const string MODIFIED_HH      = "modifiedHH";
            public const string CREATEDATE       = "createDate";
            public const string TEMPLATE_TYPE    = "templateType";

            public const short COL_ID            = 0;
            public const short COL_NAME          = 1;
            public const short COL_DATA          = 2;
            public const short COL_MODIFIED_HH   = 3;
            public const short COL_CREATEDATE    = 4;
            public const short COL_TEMPLATE_TYPE = 5;
        }

        /// <summary>
        /// Stored in templateType, where GridSettings is 0 and RecordData is 1, so the column
        /// default of 0 reads as GridSettings.
        /// </summary>
        public enum TemplateType
        {
            GridSettings, // should always be first item in enum
            RecordData, // should always be second item in enum
        }

        public const string TABLE_NAME = "templates";
        public const BaseTable.RecordType Type = RecordType.Unknown;

        public override string GetCreateTable()
        {
            return CREATE_TABLE;
        }

        public override string GetTableName()
        {
            return TABLE_NAME;
        }

        public override string GetTag()
        {
            return TAG;
        }

        public override string[] GetFields()
        {
            return Fields.ALL_FIELDS;
        }

        public override string GetIDField()
        {
            return Fields.ID;
        }

        public override RecordType GetRecordType()
        {
            return Type;
        }

        public override string GetModifiedField()
        {
            return Fields.MODIFIED_HH;
        }

        public override string GetCreateDateField()
        {
            return Fields.CREATEDATE;
        }

        public override string GetDeletedField()
        {
            return null;
        }

        // --------------------------------------------------------------------------------
        // Constructors
        // --------------------------------------------------------------------------------

        public Templates(DbConnection dbConnection, Database db) : base(dbConnection, db)
        {
        }

        /// <summary>
        /// Returns null for a null template row or a null field list. Field names from sFields
        /// become column names in order, and dict maps each name to its slot; a duplicate name
        /// makes Columns.Add throw, which the catch below turns into null.
        /// </summary>
        public DataTable TemplateToRecord(string[] sFields, DataRow rowTemplate, ILoadTemplateListener listener)
        {
            if (rowTemplate == null)
            {
                return null;
            }

            if (sFields == null)
            {
                return null;
            }

            DataTable tableRecord = new DataTable();
            object[] oArrayRecord = null;
            Dictionary<string, int> dict = new Dictionary<string, int>();

            int numFields = 0;
            int i = 0;
            int j = 0;
            object val = null;

            try
            {
                numFields = sFields.Length;
                oArrayRecord = new object[numFields];

                for (i = 0; i < numFields; i++)
                {
                    tableRecord.Columns.Add(sFields[i], typeof(object));
                    dict[sFields[i]] = i;
                }

                // Walks the JSON properties, logging and skipping any name not in sFields. For
                // example, with sFields {name, age} and data {"name":"A","x":1}, slot 0 gets "A"
                // and x is dropped.
                foreach (var kv in JObject.Parse(rowTemplate[Fields.DATA] as string).Properties())
                {
                    if (dict.ContainsKey(kv.Name))
                    {
                        j = dict[kv.Name];
                    }
                    else
                    {
                        Log.d(TAG, "TemplateToRecord() Unsupported template field: " + kv.Name);
                        continue;
                    }

                    val = JTokenToValue(kv.Value);

                    if (listener != null)
                    {
                        // The listener gets the field name, its slot and the converted value, and
                        // whatever it returns replaces that value.
                        val = listener.LoadField(kv.Name, j, val);
                    }

                    // Only int, long, string, bool and double values are stored. Anything else,
                    // including null from the converter or the listener, leaves the slot empty for
                    // the second pass.
                    if (val is int || val is long || val is string || val is bool || val is double)
                    {
                        oArrayRecord[j] = val;
                    }
                }

                // Second pass: each slot that is still null gets one LoadField call with null, so
                // the listener can supply values the JSON lacked or that were dropped. In the
                // example above, age gets LoadField("age", 1, null). A value returned here is
                // stored without the first pass's type check.
                if (listener != null)
                {
                    for (i = 0; i < numFields; i++)
                    {
                        val = oArrayRecord[i];
                        if (val == null)
                        {
                            val = listener.LoadField(sFields[i], i, val);
                            if (val != null)
                            {
                                oArrayRecord[i] = val;
                            }
                        }
                    }
                }

                var row = tableRecord.NewRow();
                for (i = 0; i < numFields; i++)
                {
                    // Empty slots become DBNull.Value, the DataRow form of a missing value.
                    row[i] = oArrayRecord[i] != null ? oArrayRecord[i] : System.DBNull.Value;
                }
                tableRecord.Rows.Add(row);
            }
            catch (System.Exception ex)
            {
                Log.e(TAG, "TemplateToRecord()", ex);
                tableRecord = null;
            }

            return tableRecord;
        }

        /// <summary>
        /// Converts a JSON token to a plain value. Integers become int when they fit in int range
        /// and long otherwise, so 5 gives int 5 and 3000000000 gives a long. Floats become double,
        /// strings and booleans map directly, and every other token type, including JSON null,
        /// arrays and objects, gives null.
        /// </summary>
        private static object JTokenToValue(JToken token)
        {
            if (token == null)
            {
                return null;
            }

            switch (token.Type)
            {
                case JTokenType.Integer:
                    long l = (long)token;
                    if (l >= int.MinValue && l <= int.MaxValue)
                    {
                        return (int)l;
                    }
                    return l;
                case JTokenType.Float:
                    return (double)token;
                case JTokenType.String:
                    return (string)token;
                case JTokenType.Boolean:
                    return (bool)token;
                default:
                    return null;
            }
        }
    }
}
