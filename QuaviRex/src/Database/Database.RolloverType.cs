/*
 * Declares the rollover modes None, Calls and All inside Database.
 */
using System.Data.Common;
using System.Windows;

namespace QuaviRex.Database
{
    public partial class Database
    {
        public enum RolloverType { None = 0, Calls = 1, All = 2 };

    }
}
