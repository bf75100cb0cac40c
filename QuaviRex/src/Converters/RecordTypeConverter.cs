/*
 * Turns a record type into a localized module name. The type may arrive as a long, an int or the
 * enum itself. Keys prefixed with "Deja" are used when UseDejaName is set. The multi-value form
 * also reads a completed flag, which switches events and tasks to their completed labels when
 * IncludeCompleted is set. Neither direction converts back.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class RecordTypeConverter : IValueConverter, IMultiValueConverter
    {
        #region Properties and variables

        /// <summary>
        /// Chooses between the two resource key sets in GetName. It is true unless a caller changes
        /// it.
        /// </summary>
        public bool UseDejaName = true;
        /// <summary>
        /// The completed flag is ignored unless this field is true.
        /// </summary>
        public bool IncludeCompleted = false;

        #endregion 

        #region Methods

        // data -> label
        // forward path.
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            Database.BaseTable.RecordType recordType = Database.BaseTable.RecordType.Unknown;
            // Any other value type, including null, leaves Unknown, which falls to the default
            // case and shows the enum name.
            if (value is long)
            {
                recordType = (Database.BaseTable.RecordType)((long)value);
            }
            else if (value is int)
            {
                recordType = (Database.BaseTable.RecordType)((long)((int)value));
            }
            // This check is not chained to the ones above, but a boxed enum is never a long or an
            // int, so at most one branch applies.
            if (value is Database.BaseTable.RecordType)
            {
                recordType = (Database.BaseTable.RecordType)value;
            }

            // The single-value form never marks a record as completed.
            return GetName(recordType, false); 
        }

        public object Convert(object[] values, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            string sResult = null;
            Database.BaseTable.RecordType recordType = Database.BaseTable.RecordType.Unknown;

            if (values != null)
            {
                object value = values[0];
                bool bCompleted = false;
                // The flag counts as completed only for a long or int equal to 1, or for a bool
                // true. For example, 2L or the string "1" counts as not completed.
                if (values.Length >= 2 && values[1] != null)
                {
                    if (values[1] is long)
                    {
                        bCompleted = ((long)values[1]) == 1;
                    }
                    else if (values[1] is int)
                    {
                        bCompleted = ((int)values[1]) == 1;
                    }
                    else if (values[1] is bool)
                    {
                        bCompleted = (bool)(values[1]);
                    }
                }

                if (value is long)
                {
                    recordType = (Database.BaseTable.RecordType)((long)value);
                }
                else if (value is int)
                {
                    recordType = (Database.BaseTable.RecordType)((long)((int)value));
                }
                if (value is Database.BaseTable.RecordType)
                {
                    recordType = (Database.BaseTable.RecordType)value;
                }

                // The result stays null only when the values array itself is null.
                sResult = GetName(recordType, bCompleted);
            }
            return sResult;
        }

        // Backward conversion.
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Looks up the label in one of two key sets chosen by UseDejaName, then replaces it with a
        /// completed label for an event or a task when both bCompleted and IncludeCompleted are
        /// true.
        /// </summary>
        private string GetName(Database.BaseTable.RecordType recordType, bool bCompleted)
        {
            string sResult = null;

            if (UseDejaName)
            {
                switch (recordType)
                {
                    case Database.BaseTable.RecordType.Contact:
                        sResult = App.GetString("DejaContacts");
                        break;
                    // The canceled and changed event variants share the plain event's calendar
                    // label.
                    case Database.BaseTable.RecordType.Event:
                    case Database.BaseTable.RecordType.EventCanceled:
                    case Database.BaseTable.RecordType.EventChanged:
                        sResult = App.GetString("DejaCalendar");
                        break;
                    case Database.BaseTable.RecordType.Task:
                        sResult = App.GetString("DejaTasks");
                        break;
                    case Database.BaseTable.RecordType.Memo:
                        sResult = App.GetString("DejaMemos");
                        break;
                    case Database.BaseTable.RecordType.Category:
                        sResult = App.GetString("DejaCategories");
                        break;
                    case Database.BaseTable.RecordType.Expense:
                        sResult = App.GetString("DejaExpense");
                        break;
                    case Database.BaseTable.RecordType.History:
                        sResult = App.GetString("DejaHistory");
                        break;
                    case Database.BaseTable.RecordType.Deal:
                        sResult = App.GetString("DejaDeals");
                        break;
                    // Types without a case show their enum member name, or the bare number when
                    // the value matches no member.
                    default:
                        sResult = recordType.ToString();
                        break;
                }
            }
            else
            {
                switch (recordType)
                {
                    case Database.BaseTable.RecordType.Contact:
                        sResult = App.GetString("Contacts");
                        break;
                    case Database.BaseTable.RecordType.Event:
                    case Database.BaseTable.RecordType.EventCanceled:
                    case Database.BaseTable.RecordType.EventChanged:
                        sResult = App.GetString("Calendar");
                        break;
                    case Database.BaseTable.RecordType.Task:
                        sResult = App.GetString("Tasks");
                        break;
                    case Database.BaseTable.RecordType.Memo:
                        sResult = App.GetString("Memos");
                        break;
                    case Database.BaseTable.RecordType.Category:
                        sResult = App.GetString("Categories");
                        break;
                    case Database.BaseTable.RecordType.Expense:
                        sResult = App.GetString("Expense");
                        break;
                    case Database.BaseTable.RecordType.History:
                        sResult = App.GetString("History");
                        break;
                    case Database.BaseTable.RecordType.Deal:
                        sResult = App.GetString("Deals");
                        break;
                    // This fallback matches the one in the other key set, so unmapped types read
                    // the same whichever set is chosen.
                    default:
                        sResult = recordType.ToString();
                        break;
                }
            }

            // Only Event and Task have completed labels, and these replace the result whichever
            // key set was used. For example, a completed Task with UseDejaName true gets the
            // "CompletedTasks" string, not "DejaTasks". EventCanceled and EventChanged keep their
            // calendar label.
            if(bCompleted && IncludeCompleted)
            {
                // we want to show if it's completed or not
                switch (recordType)
                {
                    case Database.BaseTable.RecordType.Event:
                        sResult = App.GetString("CompletedCalendar");
                        break;

                    case Database.BaseTable.RecordType.Task:
                        sResult = App.GetString("CompletedTasks");
                        break;
                }
      
            }

            // The result is a string from App.GetString, or the enum's text for types without a
            // case.
            return sResult;
        }
    }

}
