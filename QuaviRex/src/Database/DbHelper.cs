namespace QuaviRex.Database
{
    /// <summary>
    /// SQL text pieces the tables build their CREATE TABLE statements and selections from.
    /// Constants, so that they can be used inside other const strings. PARAM is the positional
    /// placeholder that BaseTable numbers for encrypted stores.
    /// </summary>
    public static class DbHelper
    {
        public const string COLUMN_PRIMARY_KEY = "INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT";
        public const string COLUMN_TYPE_INTEGER = "INTEGER";
        public const string COLUMN_TYPE_STRING = "TEXT";
        public const string COLUMN_DEFAULT_0 = "DEFAULT 0";
        public const string COLUMN_DEFAULT_102 = "DEFAULT 102";
        public const string COLUMN_DEFAULT_EMPTY_STRING = "DEFAULT ''";

        public const string OPERATOR_AND = " AND ";
        public const string OPERATOR_EQUAL = " = ";
        public const string OPERATOR_GREATER_THAN = " > ";
        public const string OPERATOR_ASC = " ASC";

        public const string PARAM = "?";
    }
}
