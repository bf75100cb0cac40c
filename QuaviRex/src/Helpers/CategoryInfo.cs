/*
 * Holds one category's ID, name, color, special code, hide flag and per-module flags, either set
 * directly or read from a database record by the second constructor.
 */
#nullable enable

using QuaviRex.Database;
using System.Windows.Media;


namespace QuaviRex.Helpers
{
    public class CategoryInfo
    {
        public long ID { get; set; } = 0;
        public string? Name { get; set; }
        public Color Color { get; set; }
        /// <summary>
        /// The module flags start true for a category built with the parameterless constructor; the
        /// record constructor overwrites every one of them.
        /// </summary>
        public bool IsContactCategory { get; set; } = true;
        public bool IsCalendarCategory { get; set; } = true;
        public bool IsTaskCategory { get; set; } = true;
        public bool IsMemoCategory { get; set; } = true;
        public bool IsExpenseCategory { get; set; } = true;
        public bool IsHistoryCategory { get; set; } = true;

        public Database.Record? Record { get; set; } = null;

        public Categories.SpecialCode SpecialCode;

        public bool HideCategory { get; set; }

        public override string ToString()
        {
            // Builds text such as "Work [12]"; a null Name concatenates as empty, giving " [12]".
            return Name + " [" + ID.ToString() + "]";
        }
        public CategoryInfo()
        {
        }


        /// <summary>
        /// Each module flag becomes true only when its column holds exactly 1, so 0 or 2 both give
        /// false; hideCategory is optional and HideCategory stays false when the record lacks that
        /// column.
        /// </summary>
        public CategoryInfo(Database.Record record)
        {
            Record = record;
            ID = record.GetLong("autoid");
            Name = record.GetString("clxcategory");
            Color = Categories.ToColor(record.GetString("color"), (int)record.GetLong("colorIndex"));
            SpecialCode = (Categories.SpecialCode)record.GetLong("specialCode");
            IsContactCategory = record.GetLong("isContact") == 1;
            IsCalendarCategory = record.GetLong("isCalendar") == 1;
            IsTaskCategory = record.GetLong("isTask") == 1;
            IsMemoCategory = record.GetLong("isMemo") == 1;
            IsExpenseCategory = record.GetLong("isExpense") == 1;
            IsHistoryCategory = record.GetLong("isHistory") == 1;

            if (record.ContainsColumn("hideCategory"))
            {
                HideCategory = record.GetLong("hideCategory") == 1;
            }
        }
    }
}
