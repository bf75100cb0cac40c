/*
 * Binds a SQLiteFunction to a connection, using the SQLiteFunctionAttribute read from the
 * function's runtime type.
 */
using System;
using System.Data.SQLite;
using System.Linq;

namespace QuaviRex.Extensions
{
    public static class SQLiteConnectionExtensions
    {
        public static void BindFunction(this SQLiteConnection connection, SQLiteFunction function)
        {
            // Inherited attributes count too. Only the first one found is passed on, and a type
            // without one throws InvalidOperationException.
            var attributes = function.GetType().GetCustomAttributes(typeof(SQLiteFunctionAttribute), true).Cast<SQLiteFunctionAttribute>().ToArray();
            if (attributes.Length == 0)
            {
                throw new InvalidOperationException("SQLiteFunction doesn't have SQLiteFunctionAttribute");
            }
            connection.BindFunction(attributes[0], function);
        }
    }
}
