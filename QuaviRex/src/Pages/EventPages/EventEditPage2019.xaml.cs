/*
 * Binds the shared event-editing logic in EventEditPage to this page's concrete controls: each
 * override hands the base class a specific text box, rich note editor or save/cancel bar from the
 * XAML. Loading runs the base setup before the subject box receives autocomplete data. A separate
 * multi-value converter folds a minute duration and an all-day flag into one quick-option number,
 * in which 1440 marks an all-day event.
 */
using QuaviRex.Controls;
using QuaviRex.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using static QuaviRex.App;
using Control = System.Windows.Controls.Control;

namespace QuaviRex.Pages.EventPages
{
    // Events are Appointments and All Day Events now.

    public partial class EventEditPage2019 : EventEditPage
    {
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/EventPages/EventEditPage2019.xaml", UriKind.Relative);

        private const string TAG = "EventEditPage2019";
        
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        /// <summary>
        /// Returns null, so this page gives the base class no top bar control.
        /// </summary>
        protected override TopBarControl TopBarControl { get { return null; } }
        protected override string PageDisplayName { get { return App.GetString("DejaCalendar"); } }
        protected override SaveCancelMoreControl SaveCancelMore { get { return SaveCancelMoreControl; } }
        protected override Control FocusInitial { get { return TextBoxSubject; } }
        protected override TextBox TemplateNameControl { get { return TextBoxTemplate; } }
        protected override TextBox NoteFieldControl { get { return TextBoxNote; } }
        protected override RichTextBox RichNoteFieldControl { get { return RichTextBoxNote; } }
        protected override HtmlEditControls RichNoteFieldEditControl { get { return RichTextBoxEditControls; } }
        public static Size DefaultSize { get { return new Size(600, 0d); } }

        public EventEditPage2019() : base()
        {
            InitializeComponent();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();  // Must call first.

            // The subject box gets the delimited most-recently-used subject list only when
            // autocomplete is enabled in general preferences.
            if (Prefs.General.UseAutocomplete)
            {
                TextBoxSubject.AutoCompleteItemsDelimited = Prefs.Events.MRUSubject;
            }
        }
    }

    public class DurationMinutesQuickoptionConverter : IMultiValueConverter
    {
        // This only works in simple cases, for example it assumes that only one
        // item has a TRUE value at any given time.
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxes defensively: a value of another type or null counts as a zero duration and a
            // false flag.
            long value0 = values[0] is long ? (long)values[0] : 0;
            bool value1 = values[1] is bool ? (bool)values[1] : false;

            object ret = value0;

            // The all-day flag wins only when no explicit duration is set. For example, (0, true)
            // gives 1440, (30, true) gives 30, and (0, false) gives 0.
            if (value0 == 0)
            {
                if (value1) ret = (long)1440; // All Day Event
            }

            return ret;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            object[] ret = new object[2];

            // The value must be a boxed long, or this cast throws.
            long valueLong = (long)value;

            // Reverses Convert: 1440 becomes (0, true), and any other value, such as 60, becomes
            // (60, false).
            if (valueLong == 1440)
            {
                ret[0] = (long)0;
                ret[1] = true;
            }
            else
            {
                ret[0] = valueLong;
                ret[1] = false;
            }

            return ret;
        }
    }
}
