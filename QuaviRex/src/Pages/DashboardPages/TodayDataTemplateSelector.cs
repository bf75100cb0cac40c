/*
 * Chooses the display template for each row of a dashboard "today" list from the row's record
 * type, so records of different kinds can share one list yet each gets its own layout. The seven
 * template properties are assigned from outside, and any left unset makes its record kind get
 * null.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Pages.DashboardPages {
    public class TodayDataTemplateSelector : DataTemplateSelector{
        public DataTemplate ContactTemplate { get; set; }
        public DataTemplate EventTemplate { get; set; }
        public DataTemplate TaskTemplate { get; set; }
        public DataTemplate MemoTemplate { get; set; }
        public DataTemplate HistoryTemplate { get; set; }
        public DataTemplate ExpenseTemplate { get; set; }
        public DataTemplate DealTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container) {

            if (item is System.Data.DataRowView rowView) {
                // The column value is unboxed as a long before it is cast to the enum, so a value
                // of any other boxed type, including DBNull, throws InvalidCastException here.
                Database.BaseTable.RecordType recordType = (Database.BaseTable.RecordType)(long)rowView.Row["recordType"];
                if (recordType == Database.BaseTable.RecordType.Contact) {
                    return ContactTemplate;
                }
                else if (recordType == Database.BaseTable.RecordType.Event || recordType == Database.BaseTable.RecordType.Anniversary || recordType == Database.BaseTable.RecordType.Birthday || recordType == Database.BaseTable.RecordType.Holiday) {
                    // Anniversary, birthday and holiday records reuse the event layout.
                    return EventTemplate;
                }
                else if (recordType == Database.BaseTable.RecordType.Task) {
                    return TaskTemplate;
                }
                else if (recordType == Database.BaseTable.RecordType.Memo) {
                    return MemoTemplate;
                }
                else if (recordType == Database.BaseTable.RecordType.History) {
                    return HistoryTemplate;
                }
                else if (recordType == Database.BaseTable.RecordType.Expense) {
                    return ExpenseTemplate;
                }
                else if (recordType == Database.BaseTable.RecordType.Deal) {
                    return DealTemplate;
                }
            }

            // Items that are not data rows, and record types not listed above, fall through to
            // null.
            return null;
        }
    }
}
