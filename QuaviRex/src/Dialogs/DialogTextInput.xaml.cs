/*
 * Shows a modal input dialog with one or two text fields and up to two optional combo boxes, and
 * returns what the user entered. Every static Show overload fills a DialogTextInputParameters and
 * ends in Show(parameters), which copies those values into bindable properties, runs ShowDialog
 * and returns a DialogTextInputResult that is never null. OK or Return produce a true result
 * holding the current text and combo selections, while Cancel or Escape produce a false result
 * with all data null. Visibility of the second row and of each combo is derived from whether its
 * message or options are set. ShowDurationInput builds a unit combo on top of this and converts
 * the entry into minutes.
 */
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Options;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace QuaviRex.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogTextInput.xaml
    /// </summary>
    public partial class DialogTextInput : BaseDialog
    {
        private const string TAG = "DialogTextInput";
        /// <summary>
        /// Starts collapsed; only the TextMessage2 setter changes it.
        /// </summary>
        private Visibility _VisibilityRow2 = Visibility.Collapsed;
        private string _TextMessage;
        private string _TextData;
        private string _TextMessage2;
        private string _TextData2;
        /// <summary>
        /// Affects only keystroke filtering in TextBoxData2_PreviewTextInput, not the returned
        /// string.
        /// </summary>
        public bool IsData2Numeric;
        /// <summary>
        /// Typed as object so any collection can be bound; a null value hides the combo.
        /// </summary>
        private object _ComboOptions;

        private string _ComboBelowDescription;
        private object _ComboBelowOptions;

        /// <summary>
        /// On cancel every member except Result is null, so callers should check Result first.
        /// </summary>
        public class DialogTextInputResult
        {
            public bool Result;
            public string Data;
            public string Data2;
            public object OptionSelected;
            public object OptionBelowSelected;

            public DialogTextInputResult(bool bResult, string sData, string sData2, object oOptionSelected, object oOptionBelowSelected)
            {
                Result = bResult;
                Data = sData;
                Data2 = sData2;
                OptionSelected = oOptionSelected;
                OptionBelowSelected = oOptionBelowSelected;
            }
        }

        public class DialogTextInputParameters
        {
            public Window Owner;
            public string Message;
            public string Data;
            public string Message2;
            public string Data2;
            public bool IsData2Numeric;
            public bool ComboRightOfData = true;
            public object ComboOptions;
            public object ComboOptionSelected;
            public DataTemplate ComboItemTemplate;
            public string ComboBelowDescription;
            public object ComboBelowOptions;
            public object ComboBelowOptionSelected;
            public DataTemplate ComboBelowItemTemplate;
            public bool ShowTextInput1 = true;
            public bool VerticalOrientation = false;
        }

        /// <summary>
        /// Stays null until OK, Cancel, Escape or Return sets it; Show turns a null into a false
        /// result.
        /// </summary>
        public DialogTextInputResult Result { get; set; }

        public string TextMessage
        {
            get { return _TextMessage; }
            set 
            {
                _TextMessage = value;
                OnPropertyChanged("TextMessage");
            }
        }

        public string TextData
        {
            get { return _TextData; }
            set 
            {
                _TextData = value;
                OnPropertyChanged("TextData");
            }
        }

        public string TextMessage2
        {
            get { return _TextMessage2; }
            set
            {
                _TextMessage2 = value;
                OnPropertyChanged("TextMessage2");
                // A null or empty second message hides the whole second row, and any non-empty
                // text shows it.
                VisibilityRow2 = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string TextData2
        {
            get { return _TextData2; }
            set
            {
                _TextData2 = value;
                OnPropertyChanged("TextData2");
            }
        }

        /// <summary>
        /// Has no backing field, so the ComboOptions setter raises its change notice as well.
        /// </summary>
        public Visibility ComboOptionVisibility
        {
            get
            {
                if (ComboOptions == null)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        public object ComboOptions
        {
            get { return _ComboOptions; }
            set {
                _ComboOptions = value;
                OnPropertyChanged("ComboOptions");
                // Without this notice the combo would stay hidden after options are assigned.
                OnPropertyChanged("ComboOptionVisibility");
            }
        }

        /// <summary>
        /// Raises no change notice, so it must be set before the dialog is shown; Show assigns it
        /// before ComboOptions.
        /// </summary>
        public object ComboOptionSelected { get; set; }

        public DataTemplate ComboItemTemplate { get; set; }

        public Visibility VisibilityRow2
        {
            get { return _VisibilityRow2; }
            set 
            { 
                _VisibilityRow2 = value;
                OnPropertyChanged("VisibilityRow2");
            }
        }

        public static readonly DependencyProperty ShowTextInput1Property = DependencyProperty.Register("ShowTextInput1", typeof(bool), typeof(DialogTextInput), 
            new PropertyMetadata(true));
        /// <summary>
        /// Also decides which text box gets focus in AcrylicWindow_Loaded.
        /// </summary>
        public static readonly DependencyProperty VerticalOrientationProperty = DependencyProperty.Register("VerticalOrientation", typeof(bool), typeof(DialogTextInput), 
            new PropertyMetadata(false));

        public bool ShowTextInput1
        {
            get { return (bool)GetValue(ShowTextInput1Property); }
            set { SetValue(ShowTextInput1Property, value); }
        }

        public bool VerticalOrientation
        {
            get { return (bool)GetValue(VerticalOrientationProperty); }
            set { SetValue(VerticalOrientationProperty, value); }
        }

        public string ComboBelowDescription
        {
            get { return _ComboBelowDescription; }
            set
            {
                _ComboBelowDescription = value;
                OnPropertyChanged("ComboBelowDescription");
            }
        }

        public Visibility ComboBelowOptionVisibility
        {
            get
            {
                if (ComboBelowOptions == null)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        public object ComboBelowOptions
        {
            get { return _ComboBelowOptions; }
            set
            {
                _ComboBelowOptions = value;
                OnPropertyChanged("ComboBelowOptions");
                // Keeps the lower combo's visibility in step with its options, as ComboOptions
                // does for the upper combo.
                OnPropertyChanged("ComboBelowOptionVisibility");
            }
        }

        public object ComboBelowOptionSelected { get; set; }

        public DataTemplate ComboBelowItemTemplate { get; set; }

        public DialogTextInput()
        {
            InitializeComponent();
            // Bindings resolve against this dialog's own properties.
            DataContext = this;
        }

        private void SaveCancelMoreControl_Cancel(object sender, RoutedEventArgs e)
        {
            Result = new DialogTextInputResult(false, null, null, null, null);
            Close();
        }

        private void SaveCancelMoreControl_OK(object sender, RoutedEventArgs e)
        {
            Result = new DialogTextInputResult(true, TextData, TextData2, ComboOptionSelected, ComboBelowOptionSelected);
            Close();
        }

        /// <summary>
        /// Focuses the text box that matches the orientation and selects its whole text, so typing
        /// replaces the preset value; the null checks cover a box that does not exist.
        /// </summary>
        private void AcrylicWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (TextBoxData != null && VerticalOrientation == false)
            {
                TextBoxData.Focus();
                TextBoxData.SelectAll();
            }
            if (TextBoxDataVertical != null && VerticalOrientation == true)
            {
                TextBoxDataVertical.Focus();
                TextBoxDataVertical.SelectAll();
            }
        }

        /// <summary>
        /// Escape cancels and Return accepts; setting Handled stops the key from being processed
        /// further.
        /// </summary>
        private void AcrylicWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Result = new DialogTextInputResult(false, null, null, null, null);
                Close();
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                // Pushes the typed text into TextData before it is read, so text entered since the
                // last source update is not lost when Return closes the dialog.
                TextBoxData.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                Result = new DialogTextInputResult(true, TextData, TextData2, ComboOptionSelected, ComboBelowOptionSelected);
                Close();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Single message and text field, with no second row and no combo.
        /// </summary>
        public static DialogTextInputResult Show(Window owner, string sMessage, string sData)
        {
            return Show(owner, sMessage, sData, null, null, null, null, null, true);
        }

        public static DialogTextInputResult Show(Window owner, string sMessage, string sData, string sMessage2, string sData2)
        {
            return Show(owner, sMessage, sData, sMessage2, sData2, null, null, null, true);
        }

        /// <summary>
        /// Converts the number to text and turns on numeric-only typing for the second field.
        /// </summary>
        public static DialogTextInputResult Show(Window owner, string sMessage, string sData, string sMessage2, long lData2)
        {
            DialogTextInputParameters parameters = new DialogTextInputParameters();
            parameters.Owner = owner;
            parameters.Message = sMessage;
            parameters.Data = sData;
            parameters.Message2 = sMessage2;
            parameters.Data2 = lData2.ToString();
            parameters.IsData2Numeric = true;

            return Show(parameters);
        }

        /// <summary>
        /// Passing false for bShowTextInput1 sets ShowTextInput1 to false.
        /// </summary>
        public static DialogTextInputResult Show(Window owner, string sMessage, string sData, string sMessage2, string sData2, 
            object oComboOptions, object oComboOptionSelected, DataTemplate comboItemTemplate, bool bShowTextInput1 = true)
        {
            DialogTextInputParameters parameters = new DialogTextInputParameters();
            parameters.Owner = owner;
            parameters.Message = sMessage;
            parameters.Data = sData;
            parameters.Message2 = sMessage2;
            parameters.Data2 = sData2;
            parameters.ComboOptions = oComboOptions;
            parameters.ComboOptionSelected = oComboOptionSelected;
            parameters.ComboItemTemplate = comboItemTemplate;
            parameters.ShowTextInput1 = bShowTextInput1;

            return Show(parameters);
        }

        public static DialogTextInputResult Show(DialogTextInputParameters parameters)
        {
            // Starts as null; it is filled from dlg.Result once the dialog closes.
            DialogTextInputResult result = null;
            DialogTextInput dlg = new DialogTextInput();
            if (parameters.Owner != null)
                dlg.Owner = parameters.Owner;
            dlg.TextMessage = parameters.Message;
            dlg.TextData = parameters.Data;

            dlg.ComboItemTemplate = parameters.ComboItemTemplate;
            dlg.ComboOptionSelected = parameters.ComboOptionSelected;
            // Set after the template and the selected item so that, when the setter announces the
            // options and their visibility, the selection is already in place.
            dlg.ComboOptions = parameters.ComboOptions;

            dlg.ComboBelowDescription = parameters.ComboBelowDescription;
            dlg.ComboBelowItemTemplate = parameters.ComboBelowItemTemplate;
            dlg.ComboBelowOptionSelected = parameters.ComboBelowOptionSelected;
            dlg.ComboBelowOptions = parameters.ComboBelowOptions;

            // This setter also decides whether the second row is visible.
            dlg.TextMessage2 = parameters.Message2;
            dlg.TextData2 = parameters.Data2;
            dlg.IsData2Numeric = parameters.IsData2Numeric;

            dlg.ShowTextInput1 = parameters.ShowTextInput1;
            dlg.VerticalOrientation = parameters.VerticalOrientation;

            // Blocks until the window closes.
            dlg.ShowDialog();
            result = dlg.Result;
            // Closing through the title bar leaves Result null, so a false result is returned in
            // its place.
            if (result == null)
                result = new DialogTextInputResult(false, null, null, null, null);
            return result;
        }

        /// <summary>
        /// Returns minutes, because each option's value is that unit's size in minutes. Example:
        /// entering 2 with Hours gives 2 × 60 = 120. Cancel returns -1, while OK with unparsable
        /// text returns 0, because TryParse sets its output to 0 on failure. The existing value is
        /// shown as a plain number with Minutes preselected, so it is read as minutes.
        /// </summary>
        public static long ShowDurationInput(Window owner, string sMessage = null, long lExistingValue = 0)
        {
            List<BaseOption<long>> options = new List<BaseOption<long>>();
            options.Add(new BaseOption<long>(App.GetString("Minutes"), 1));
            options.Add(new BaseOption<long>(App.GetString("Hours"), 60));
            options.Add(new BaseOption<long>(App.GetString("Days"), 60 * 24));
            options.Add(new BaseOption<long>(App.GetString("Weeks"), 60 * 24 * 7));

            if (sMessage == null)
                sMessage = App.GetString("Duration");

            long lReturn = 0;
            DialogTextInputResult result = Show(owner, sMessage, lExistingValue.ToString(), null, null, options, options[0], null);
            if (result != null && result.Result == true)
            {
                if (long.TryParse(result.Data, out lReturn))
                {
                    // With no unit selected, the number is returned unscaled, as minutes.
                    if (result.OptionSelected != null)
                    {
                        lReturn = lReturn * ((BaseOption<long>)result.OptionSelected).Value;
                    }
                }
            }
            else
            {
                lReturn = -1;
            }
            return lReturn;
        }

        /// <summary>
        /// Filters keystrokes only when IsData2Numeric is set, passing the full long range to
        /// VerifyNumber.
        /// </summary>
        private void TextBoxData2_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                if (IsData2Numeric == true)
                    tb.VerifyNumber(e, long.MinValue, long.MaxValue);
            }
        }
    }
}
