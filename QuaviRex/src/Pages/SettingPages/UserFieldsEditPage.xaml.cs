/*
 * Edits the list of droplist values for one user field record, whose ID arrives in the page
 * parameters and whose stored values are loaded from the database when the page loads. The values
 * live in an observable collection bound to the list view. Add, edit and delete go through a
 * text-input dialog or a yes/no prompt, strip commas, skip duplicates and keep sorted order.
 * ShowAsDialog hosts the page in a modal window and, when it closes with a true result, reads back
 * a field type and a semicolon-joined value string. A separate handler writes the list to the
 * record, adds default values in the database and reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuaviRex.Controls;
using static QuaviRex.Database.Userfields;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;

namespace QuaviRex.Pages.SettingPages
{
    /// <summary>
    /// Interaction logic for UserFieldsEditPage.xaml
    /// </summary>
    public partial class UserFieldsEditPage : BasePage
    {
        /// <summary>
        /// Tag passed to Log.d and Log.e by every log call here.
        /// </summary>
        private const string TAG = "SettingsTemplates";

        /// <summary>
        /// Serves as SelfUri and is also the page ShowAsDialog hands to the DialogWindow.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/UserFieldsEditPage.xaml", UriKind.Relative);
        protected override Uri SelfUri => NAVIGATE_URI;
        protected override TopBarControl TopBarControl => null;
        protected override string PageDisplayName => App.GetString("SettingsUserFields");

        protected ListView ListControl
        {
            get { return ListViewRecords; }
        }

        /// <summary>
        /// Backing store bound to the list view; Add, Insert and Remove raise collection
        /// notifications, and the setter also raises a property change when the whole collection is
        /// replaced.
        /// </summary>
        private ObservableCollection<string> _ListValues = new ObservableCollection<string>();
        public ObservableCollection<string> ListValues
        {
            get { return _ListValues; }
            set
            {
                _ListValues = value;
                OnPropertyChanged("ListValues");
            }
        }

        /// <summary>
        /// A dialog-hosted page is shown fully opaque; otherwise the base page decides.
        /// </summary>
        public override double OpacityPage
        {
            get
            {
                if (IsDialog)
                {
                    return 1.0;
                }
                return base.OpacityPage;
            }
        }

        /// <summary>
        /// Zero means no record, in which case LoadRecord loads nothing.
        /// </summary>
        public long RecordID { get; set; }

        public ICommand DeleteCommand { get; set; }
        public ICommand EditCommand { get; set; }
        public ICommand AddCommand { get; set; }

        public UserFieldsEditPage()
        {
            InitializeComponent();
            DataContext = this;

            // These commands call the same handlers as the SaveAddEditDelete_* events, so keyboard
            // commands and buttons behave alike.
            DeleteCommand = new FunctionCommand(() => { OnDeleteSelection(); });
            EditCommand = new FunctionCommand(() => { OnEditSelected(); });
            AddCommand = new FunctionCommand(() => { OnAddRecord(); });

            AddDBTableMonitor("userfields");
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            ListControl.Focus();
            LoadRecord();
        }

        protected override void LoadParameters()
        {
            base.LoadParameters();

            // Without parameters RecordID keeps its current value, zero unless set elsewhere; a
            // missing ID also yields zero.
            if (Parameters != null)
            {
                RecordID = Parameters.GetLong(PARAMETER_ID, 0);
            }
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With nothing selected this passes null, which OnEditRecord logs as an error and
            // ignores.
            OnEditRecord(ListControl.SelectedItem as string);
        }

        private void OnDeleteSelection()
        {
            // Copies the selected strings into a separate list, so the removals that follow work
            // on a fixed set of values.
            List<string> listValues = new List<string>();
            foreach (object item in ListControl.SelectedItems)
            {
                if (item is string)
                {
                    listValues.Add((string)item);
                }
            }
            OnDeleteRecords(listValues);
        }

        private void OnEditSelected()
        {
            string sValue = ListControl.SelectedItem as string;
            if (sValue != null)
            {
                OnEditRecord(sValue);
            }
        }

        private void OnAddRecord()
        {
            // Starts with empty text; a null result or a false Result counts as a cancel and
            // changes nothing.
            DialogTextInput.DialogTextInputResult langResult = DialogTextInput.Show(ParentWindow, App.GetString("Value"), "");
            if (langResult != null && langResult.Result)
            {
                // A value that is already present after normalizing is not added a second time.
                string sValue = NormalizeValue(langResult.Data);
                if (!ListValues.Contains(sValue))
                {
                    AddItemSorted(sValue);
                }
                OnPropertyChanged("ListValues");
            }
        }

        private void OnEditRecord(string sValue)
        {
            if (sValue == null)
            {
                Log.e(TAG, "OnEditRecord() failed, invalid value");
                return;
            }

            DialogTextInput.DialogTextInputResult langResult = DialogTextInput.Show(ParentWindow, App.GetString("Value"), sValue);
            if (langResult != null && langResult.Result)
            {
                string sNewValue = NormalizeValue(langResult.Data);
                // The old value is removed before the new one is checked, so renaming onto an
                // existing entry merges them: editing "a" to "b" in [a, b] leaves [b].
                ListValues.Remove(sValue);
                if (!ListValues.Contains(sNewValue))
                {
                    AddItemSorted(sNewValue);
                }
                OnPropertyChanged("ListValues");
            }
        }

        private void OnDeleteRecord(string sValue)
        {
            if (sValue == null)
            {
                return;
            }

            // The single-value prompt names the value it will delete.
            DialogPrompt.PromptResult result = DialogPrompt.Show(App.GetString("DeleteConfirmation", sValue), DialogPrompt.PromptType.YesNo);
            if (result == DialogPrompt.PromptResult.Yes)
            {
                ListValues.Remove(sValue);
                OnPropertyChanged("ListValues");
            }
        }

        private void OnDeleteRecords(List<string> listValues)
        {
            if (listValues == null || listValues.Count == 0)
            {
                return;
            }

            // One value reuses the single prompt, which shows the value; two or more get one
            // prompt showing only the count.
            if (listValues.Count == 1)
            {
                OnDeleteRecord(listValues[0]);
                return;
            }

            DialogPrompt.PromptResult result = DialogPrompt.Show(App.GetString("DeleteConfirmationMultiple", listValues.Count.ToString()), DialogPrompt.PromptType.YesNo);
            if (result == DialogPrompt.PromptResult.Yes)
            {
                // Remove drops the first matching entry and ignores values no longer in the list.
                for (int a = 0; a < listValues.Count; a++)
                {
                    ListValues.Remove(listValues[a]);
                }
                OnPropertyChanged("ListValues");
            }
        }

        private void Close()
        {
            // Setting DialogResult true is what makes ShowAsDialog report success and read the
            // results back, for both OK and Escape.
            ParentWindow.DialogResult = true;
            ParentWindow.Close();
        }

        public static Size DefaultSize
        {
            // Both dimensions are positive, so ShowAsDialog picks SizeToContent.Manual.
            get { return new Size(450, 400); }
        }

        private void SaveAddEditDelete_OK(object sender, EventArgs e)
        {
            Close();
        }

        private void SaveAddEditDelete_Add(object sender, EventArgs e)
        {
            OnAddRecord();
        }

        private void SaveAddEditDelete_Edit(object sender, EventArgs e)
        {
            OnEditSelected();
        }

        private void SaveAddEditDelete_Delete(object sender, EventArgs e)
        {
            OnDeleteSelection();
        }

        public static bool ShowAsDialog(Window owner, long lUserFieldID, out FieldType fieldType, out string sDroplistValues)
        {
            bool result = false;

            Size size = DefaultSize;
            // Both sizes positive gives Manual; only width positive sizes height to content; only
            // height positive sizes width; neither sizes both.
            SizeToContent sizeToContent = (size.Width > 0 && size.Height > 0) ? SizeToContent.Manual : ((size.Width > 0) ? SizeToContent.Height : ((size.Height > 0) ? SizeToContent.Width : SizeToContent.WidthAndHeight));
            PageParameters parameters = new PageParameters();
            // LoadParameters reads PARAMETER_ID back into RecordID on the hosted page.
            parameters[PARAMETER_IS_DIALOG] = 1L;
            parameters[PARAMETER_ID] = lUserFieldID;

            DialogWindow dlg = new DialogWindow(NAVIGATE_URI, App.GetString("SettingsUserFields"), parameters, sizeToContent, size);

            // An explicit owner wins; otherwise the main window, if any, owns the dialog.
            if (owner != null)
            {
                dlg.Owner = owner;
            }
            else if (App.CurrentApp.MainWindow != null)
            {
                dlg.Owner = App.CurrentApp.MainWindow;
            }

            dlg.CenterWindowIfNearEdge = true;
            dlg.ShowInTaskbar = true;
            dlg.HideTitleBarOnDeactivate = false;
            // ShowDialog returns a nullable bool; null leaves result false.
            if (dlg.ShowDialog() is bool b)
            {
                result = b;
            }

            // Both out values get defaults first, so they are assigned on every path, including
            // cancel.
            fieldType = FieldType.Text;
            sDroplistValues = null;

            if (result)
            {
                // If the hosted page is not this type, the defaults Text and null stay.
                UserFieldsEditPage dialog = dlg.PageDialog as UserFieldsEditPage;
                if (dialog != null)
                {
                    fieldType = dialog.ResultFieldType;
                    sDroplistValues = dialog.ResultDroplist;
                }
            }

            return result;
        }

        private void BasePage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                OnEscape();
                // Marking the key handled keeps Escape from reaching other handlers after the
                // window closes.
                e.Handled = true;
            }
        }

        protected void OnEscape()
        {
            Close();
        }

        private void Refresh()
        {
            OnPropertyChanged("ListValues");
        }

        /// <summary>
        /// Removes every comma and passes null through unchanged; "1,000" becomes "1000".
        /// </summary>
        private string NormalizeValue(string sValue)
        {
            if (sValue == null)
            {
                return sValue;
            }

            sValue = sValue.Replace(",", "");
            return sValue;
        }

        private void LoadRecord()
        {
            if (RecordID == 0)
            {
                return;
            }

            // Only the first row is used; fieldvalues is split on ";", and a non-string column
            // value passes null to the split.
            using (DataTable tableRecords = App.DB.Userfields.GetRecord(RecordID))
            {
                if (tableRecords != null && tableRecords.Rows.Count > 0)
                {
                    DataRow row = tableRecords.Rows[0];
                    if (row != null)
                    {
                        List<string> listValues = Utility.StringToList(row["fieldvalues"] as string, ";");
                        // The list is replaced only when the split yields a list, so a null result
                        // keeps the current values; the stored order is kept as is, which
                        // AddItemSorted relies on being sorted.
                        if (listValues != null)
                        {
                            ListValues.Clear();
                            foreach (string value in listValues)
                            {
                                ListValues.Add(value);
                            }
                        }
                    }
                }
            }
        }

        public string ResultDroplist
        {
            get
            {
                // Works on a sorted copy, so the bound collection is not reordered.
                List<string> listValues = new List<string>();
                foreach (string value in ListValues)
                {
                    listValues.Add(value);
                }
                listValues.Sort();
                string s = Utility.ListToString(listValues, ";");
                if (s == null)
                {
                    s = "";
                }
                // An empty string in the list adds an extra leading ";" to the joined string.
                if (listValues.Contains(""))
                {
                    s = ";" + s;
                }
                return s;
            }
        }

        public FieldType ResultFieldType
        {
            get
            {
                // Any value at all makes the field a dropdown; an empty list makes it text.
                if (ListValues != null && ListValues.Count > 0)
                {
                    return FieldType.Dropdown;
                }
                return FieldType.Text;
            }
        }

        private void SaveRecord()
        {
            // Builds the same sorted, joined string and field type as ResultDroplist and
            // ResultFieldType, then writes both columns to the record.
            FieldType nFieldType = FieldType.Text;
            List<string> listValues = new List<string>();
            foreach (string value in ListValues)
            {
                listValues.Add(value);
            }
            listValues.Sort();

            Dictionary<string, object> dictionaryValues = new Dictionary<string, object>();

            if (listValues.Count > 0)
            {
                nFieldType = FieldType.Dropdown;
            }
            string sValues = Utility.ListToString(listValues, ";");
            if (sValues == null)
            {
                sValues = "";
            }
            if (listValues.Contains(""))
            {
                sValues = ";" + sValues;
            }

            // The enum is stored as a long in the fieldtype column.
            dictionaryValues["fieldtype"] = (long)nFieldType;
            dictionaryValues["fieldvalues"] = sValues;

            // A failed update is only logged; nothing is raised and the in-memory list stays as it
            // is.
            if (App.DB.Userfields.UpdateRecord(RecordID, dictionaryValues))
            {
                Log.d(TAG, "SaveRecord()");
            }
            else
            {
                Log.e(TAG, "SaveRecord() failed to save");
            }
        }

        /// <summary>
        /// Precondition: ListValues is already sorted, or the insert position is meaningless.
        /// </summary>
        private void AddItemSorted(string sValue)
        {
            if (ListValues == null)
            {
                return;
            }

            if (ListValues.Count == 0)
            {
                ListValues.Add(sValue);
                return;
            }

            bool added = false;
            // The count is read once, which is sound because the loop breaks right after
            // inserting.
            for (int a = ListValues.Count, i = 0; i < a; i++)
            {
                // Inserts before the first entry not less than the new value: "banana" into
                // [apple, cherry] goes at index 1.
                if (sValue.CompareTo(ListValues[i]) <= 0)
                {
                    ListValues.Insert(i, sValue);
                    added = true;
                    break;
                }
            }
            if (!added)
            {
                ListValues.Add(sValue);
            }
        }

        private void SaveAddEditDelete_Other(object sender, EventArgs e)
        {
            Log.d(TAG, "SaveAddEditDelete_Other()");

            // Saving first puts the current list into the record before the database adds its
            // default values to it; the reload then replaces the in-memory list with what the
            // record now holds.
            SaveRecord();
            SkipNextRefresh();
            App.DB.Userfields.AddDefaultFieldValues(RecordID);
            LoadRecord();
        }
    }
}
