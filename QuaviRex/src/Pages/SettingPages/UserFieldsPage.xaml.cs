/*
 * Hosts the settings page for the contact custom fields: it shows one editable label per field
 * slot, stores the labels and per-field type settings in the userfields table, and can swap the
 * data of two custom fields across every contact. Labels are loaded into CustomLabels when the
 * page loads or the userfields table changes, and are written back by SaveLabels when the page
 * unloads, unless the hosting DialogWindow was cancelled. Field type and droplist edits are kept
 * in CustomFieldInfoList, keyed by the 1-based user index, until SaveLabels writes the entries
 * marked Modified. The swap runs from the dialog's custom button: it saves the page first, backs
 * up the database, then rewrites contacts and labels on a background task.
 */
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Options;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using static QuaviRex.Database.Userfields;
using System.Threading.Tasks;

namespace QuaviRex.Pages.SettingPages
{
    /// <summary>
    /// Interaction logic for UserFieldsPage.xaml
    /// </summary>
    public partial class UserFieldsPage : BaseSettingsPage
    {
        /// <summary>
        /// Used by ShowDialog to load this page into a DialogWindow, and returned as SelfUri.
        /// </summary>
        public readonly static Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/UserFieldsPage.xaml", UriKind.Relative);
        private const string TAG = "UserFieldsPage";

        protected override Uri SelfUri => NAVIGATE_URI;
        /// <summary>
        /// Returning null means this page has no top bar of its own.
        /// </summary>
        protected override TopBarControl TopBarControl => null;
        protected override string PageDisplayName => App.GetString("SettingsUserFields");

        /// <summary>
        /// Backing field for CustomLabels, holding one label per slot. It is replaced as a whole by
        /// LoadLabels and edited in place through the bindings.
        /// </summary>
        ObservableCollection<string> _CustomLabels;
        public ObservableCollection<string> CustomLabels
        {
            get
            {
                return _CustomLabels;
            }
            set
            {
                _CustomLabels = value;
                // The property is replaced rather than refilled, so the change notification is
                // what makes the bound text boxes show the reloaded labels.
                OnPropertyChanged("CustomLabels");
            }
        }

        /// <summary>
        /// Pending field type and droplist changes, keyed by 1-based user index (1 to 20 from the
        /// config buttons). An entry is created the first time GetCustomInfo reads a slot. Entries
        /// marked Modified are written by SaveLabels, which then clears the flag.
        /// </summary>
        Dictionary<int, CustomFieldInfo> CustomFieldInfoList = new Dictionary<int, CustomFieldInfo>();

        /// <summary>
        /// Cached settings for one custom field. RecordID is the userfields autoid and Index is the
        /// 1-based user index. Modified marks whether FieldType and DroplistValues still need
        /// writing.
        /// </summary>
        private class CustomFieldInfo
        {
            public long RecordID { get; set; }
            public int Index { get; set; } = -1;
            public FieldType FieldType { get; set; }
            public string DroplistValues { get; set; }
            public bool Modified { get; set; }

        }

        public UserFieldsPage()
        {
            InitializeComponent();
            // Binding against the page itself lets the XAML reach CustomLabels directly.
            DataContext = this;

            // Any change to the userfields table calls MonitorForDBCallback, which reloads the
            // labels.
            AddDBTableMonitor("userfields");
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            LoadLabels();
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            // Saving on unload means closing the dialog with OK commits the edits with no separate
            // save handler. SaveLabels itself skips the write when the dialog result is false.
            SaveLabels();
        }

        void LoadLabels()
        {
            Log.d(TAG, $"LoadLabels()");
            CustomLabels = UserLabelList;
        }

        void Refresh()
        {
            Log.d(TAG, $"Refresh()");
            LoadLabels();
        }

        protected override void MonitorForDBCallback(List<string> listTables)
        {
            base.MonitorForDBCallback(listTables);
            // A reload here replaces CustomLabels, so label edits not yet saved are lost.
            // InitializeDropdownOptions calls SkipNextRefresh before its own write for this
            // reason.
            LoadLabels();
        }

        /// <summary>
        /// Builds a fresh list on every read. It starts with USERFIELD_MAX placeholders named
        /// "Custom n" and puts the localized defaults over the first 20. Every stored row with a
        /// non-blank name then overrides its slot. Column 2 holds the 1-based user index and column
        /// 1 the name, so a row with userindex 3 fills slot 2. A userindex of 0 stays 0 and fills
        /// slot 0. Indexes outside the list are ignored.
        /// </summary>
        private static ObservableCollection<string> UserLabelList
        {
            get
            {
                int index = 0;
                ObservableCollection<string> labelList = new ObservableCollection<string>();
                string label = null;
                while (labelList.Count < Userfields.Fields.USERFIELD_MAX)
                {
                    labelList.Add("Custom " + (labelList.Count + 1).ToString());
                }

                labelList[0] = App.GetString("Custom1");
                labelList[1] = App.GetString("Custom2");
                labelList[2] = App.GetString("Custom3");
                labelList[3] = App.GetString("Custom4");
                labelList[4] = App.GetString("Custom5");
                labelList[5] = App.GetString("Custom6");
                labelList[6] = App.GetString("Custom7");
                labelList[7] = App.GetString("Custom8");
                labelList[8] = App.GetString("Custom9");
                labelList[9] = App.GetString("Custom10");
                labelList[10] = App.GetString("Custom11");
                labelList[11] = App.GetString("Custom12");
                labelList[12] = App.GetString("Custom13");
                labelList[13] = App.GetString("Custom14");
                labelList[14] = App.GetString("Custom15");
                labelList[15] = App.GetString("Custom16");
                labelList[16] = App.GetString("Custom17");
                labelList[17] = App.GetString("Custom18");
                labelList[18] = App.GetString("Custom19");
                labelList[19] = App.GetString("Custom20");

                // Rows are applied in table order, so if two rows share a userindex the later
                // row's name is the one kept.
                using (DataTable dt = App.DB.Userfields.GetRecords())
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        index = (int)(long)dr[2];
                        if (index > 0)
                            index--;
                        label = dr[1] as string;
                        if (!string.IsNullOrWhiteSpace(label) && index < labelList.Count && index >= 0)
                            labelList[index] = label;
                    }
                }
                return (labelList);
            }
        }

        /// <summary>
        /// Writes the edited labels and any pending field type and droplist changes to the
        /// userfields table. The steps are: read the stored rows, compare them slot by slot with
        /// CustomLabels, then insert or update as needed. GetCustomInfo also calls it to create
        /// rows that are missing, and OnUserFieldsCustom calls it before a swap.
        /// </summary>
        void SaveLabels()
        {

            if (CustomLabels == null || CustomLabels.Count == 0)
            {
                Log.d(TAG, "SaveLabels() No custom labels set");
                return;
            }

            // Only save Labels if True == DialogResult
            bool save = true;
            // Outside a DialogWindow the labels are always saved. Inside one, they are saved only
            // when its Result is true.
            if (ParentWindow is DialogWindow)
                save = (ParentWindow as DialogWindow).Result;

            if (!save)
            {
                Log.d(TAG, "SaveLabels() Dialog result is false");
                return;
            }
         
            Log.d(TAG, $"SaveLabels()");
            int index = 0;
            string label = null;
            long recordID = 0;

            Dictionary<string, object> nvPairs = new Dictionary<string, object>();
            // Both arrays are indexed by 0-based slot. A record ID of 0, the array default, means
            // no stored row was found for that slot, and the loop below then inserts one.
            string[] indexLabels = new string[Userfields.Fields.USERFIELD_MAX];
            long[] indexRecordID = new long[Userfields.Fields.USERFIELD_MAX];

            using (DataTable dt = App.DB.Userfields.GetRecords())
            {
                foreach (DataRow dr in dt.Rows)
                {
                    index = (int)(long)dr[2];
                    if (index > 0)
                        index--;
                    label = dr[1] as string;
                    recordID = (long)dr[0];
                    if (index >= 0 && index < Userfields.Fields.USERFIELD_MAX)
                    {
                        indexLabels[index] = label;
                        indexRecordID[index] = recordID;
                    }
                }
            }

            // Update changed labels
            int i = 0;
            // Only the first USERFIELD_MAX labels are considered, even if the collection holds
            // more.
            int validLabelCount = CustomLabels.Count;
            if (validLabelCount > Userfields.Fields.USERFIELD_MAX)
                validLabelCount = Userfields.Fields.USERFIELD_MAX;

            // Update FieldNames as needed
            for (i = 0; i < validLabelCount; i++)
            {
                // A slot is written when its stored name is blank or differs from the edited label
                // (an ordinal, case-sensitive compare). A missing row is inserted with userindex i
                // + 1 even if the new label is blank. An existing row is updated only with a
                // non-blank label, so clearing a text box keeps the stored name.
                if (string.IsNullOrWhiteSpace(indexLabels[i]) || !string.Equals(indexLabels[i], CustomLabels[i]))
                {
                    nvPairs.Clear();
                    nvPairs[PARAMETER_NAME] = CustomLabels[i];
                    if (indexRecordID[i] == 0)
                    {
                        nvPairs["userindex"] = (long)(i + 1);
                        App.DB.Userfields.AddRecord(nvPairs);
                    }
                    else if (!string.IsNullOrWhiteSpace(CustomLabels[i]))
                        App.DB.Userfields.UpdateRecord(indexRecordID[i], nvPairs);
                }
            }

            // Update fieldtype and fieldvalues for modified custom fields
            foreach (var customFieldInfo in CustomFieldInfoList.Values)
            {
                if (customFieldInfo.Modified)
                {
                    nvPairs.Clear();
                    nvPairs["fieldtype"] = (long)customFieldInfo.FieldType;
                    nvPairs["fieldvalues"] = customFieldInfo.DroplistValues;
                    // Each modified entry is written by its cached RecordID. Clearing Modified
                    // afterwards stops a later save from writing the same values again.
                    App.DB.Userfields.UpdateRecord(customFieldInfo.RecordID, nvPairs);
                    customFieldInfo.Modified = false;
                }
            }
        }

        public static void ShowDialog(Window owner)
        {
            // The window sizes to its content, with 900 by 550 as its size argument.
            DialogWindow dialogWindow = new DialogWindow(NAVIGATE_URI, App.GetString("SettingsUserFields"), null, SizeToContent.WidthAndHeight, new Size(900, 550));
            if (owner != null)
                dialogWindow.Owner = owner;

            dialogWindow.BottomBar = DialogWindow.BottomBarMode.OKCancelCustom;

            dialogWindow.CustomButtonText = App.GetString("Swap");
            dialogWindow.CloseOnEscape = true;
            // The handler is static and gets no page reference. It finds the page again through
            // the window that raised the click.
            dialogWindow.CustomClicked += OnUserFieldsCustom;

            dialogWindow.ShowDialog();

        }

        // Swap textbox field and a textarea field
        private static void OnUserFieldsCustom(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, $"OnUserFieldsCustom()");

            // Build list of available custom fields
            List<BaseOption<long>> listCustomFields = new List<BaseOption<long>>();
            int index = 1;
            foreach (string s in UserLabelList)
            {
                // Option values are 1-based and match the userindex column, so choosing the third
                // label gives value 3.
                listCustomFields.Add(new BaseOption<long>(s, index++));
            }

            DialogPrompt.ShowParameters dialogParams = new DialogPrompt.ShowParameters();
            dialogParams.Message = App.GetString("SwapFields");
            dialogParams.ComboDescription = App.GetString("FirstField");
            dialogParams.ComboDescription2 = App.GetString("SecondField");
            dialogParams.ComboOptions = listCustomFields;
            dialogParams.ComboOptions2 = listCustomFields;
            dialogParams.ComboOptionSelected = listCustomFields[0];
            // The first two fields are preselected. If the same field is chosen in both boxes,
            // each contact row is written back with its own values and the labels are left as they
            // were.
            dialogParams.ComboOptionSelected2 = listCustomFields[1];
            dialogParams.Prompt = DialogPrompt.PromptType.OKCancel;

            if (DialogPrompt.Show(dialogParams) == DialogPrompt.PromptResult.OK)
            {

                // A second confirmation is required before any data is changed.
                if (DialogPrompt.Show(string.Format("{0}\r\n\r\n{1}", App.GetString("SwappingFieldsMessage1"), App.GetString("SwappingFieldsMessage2")), DialogPrompt.PromptType.OKCancel) == DialogPrompt.PromptResult.OK)
                {
                    int iUserFieldFirst = (int)(dialogParams.ComboOptionSelected as BaseOption<long>).Value;
                    int iUserFieldSecond = (int)(dialogParams.ComboOptionSelected2 as BaseOption<long>).Value;

                    Window parent = Window.GetWindow(sender as DependencyObject);
                    if (parent is DialogWindow)
                    {
                        UserFieldsPage page = (parent as DialogWindow).PageDialog as UserFieldsPage;

                        // The current edits are saved first, so the labels read next are the ones
                        // shown on screen.
                        if (page != null)
                            page.SaveLabels();
                    }
                    // Labels are read again after the save, so an edited label moves with its data.
                    ObservableCollection<string> listLabels = UserLabelList;

                    // The delay box is shown modally below and closed in the continuation. That
                    // keeps the UI blocked until the background work has finished.
                    DialogDelayBox dlgDelay = new DialogDelayBox(App.GetString("CreatingBackup"), parent);
                    Task.Run(() =>
                    {
                        // Doublecheck a backup was done
                        BackupHelper.BackupDatabase(null, true);

                        dlgDelay.Message = App.GetString("SwappingFields");

                        // Do the swap
                        List<string> listFields = new List<string>();
                        // Only the autoid and the two name and value column pairs are read,
                        // because those are the only columns the swap rewrites.
                        listFields.Add("autoid");
                        listFields.Add(Contacts.Fields.GetCustomName(iUserFieldFirst));
                        listFields.Add(Contacts.Fields.GetCustomValue(iUserFieldFirst));
                        listFields.Add(Contacts.Fields.GetCustomName(iUserFieldSecond));
                        listFields.Add(Contacts.Fields.GetCustomValue(iUserFieldSecond));

                        // One timestamp is taken before the loop, so every contact rewritten by
                        // this swap gets the same modifiedHH value.
                        DateTime dtNow = DateTime.Now;
                        bool bStarted = false;
                        int iTransactionWrites = 0;
                        // Writes are grouped into transactions of at most 50 updates. For example,
                        // 120 contacts are committed after the 50th and 100th updates, and the
                        // remaining 20 by the commit after the loop.
                        const int MAX_TRANSACTION_WRITES = 50;
                        using (DataTable dt = App.DB.Contacts.GetRecords(listFields.ToArray(), null, null, null))
                        {
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dt.Rows)
                                {
                                    long lAutoID = (long)dr["autoid"];
                                    string first_name = dr[Contacts.Fields.GetCustomName(iUserFieldFirst)] as string;
                                    string first_value = dr[Contacts.Fields.GetCustomValue(iUserFieldFirst)] as string;
                                    string second_name = dr[Contacts.Fields.GetCustomName(iUserFieldSecond)] as string;
                                    string second_value = dr[Contacts.Fields.GetCustomValue(iUserFieldSecond)] as string;

                                    Dictionary<string, object> nvPairsUpdate = new Dictionary<string, object>();
                                    // Each field takes the other field's name and value, so the
                                    // name and value of a contact field stay together.
                                    nvPairsUpdate[Contacts.Fields.GetCustomName(iUserFieldFirst)] = second_name;
                                    nvPairsUpdate[Contacts.Fields.GetCustomValue(iUserFieldFirst)] = second_value; ;
                                    nvPairsUpdate[Contacts.Fields.GetCustomName(iUserFieldSecond)] = first_name;
                                    nvPairsUpdate[Contacts.Fields.GetCustomValue(iUserFieldSecond)] = first_value;
                                    nvPairsUpdate["modifiedHH"] = BaseTable.ToDateTime(dtNow, true);

                                    if (!bStarted)
                                    {
                                        App.DB.BeginTransaction();
                                        bStarted = true;
                                    }
                                    App.DB.Contacts.UpdateRecord(lAutoID, nvPairsUpdate);
                                    iTransactionWrites++;
                                    if (iTransactionWrites >= MAX_TRANSACTION_WRITES)
                                    {
                                        App.DB.CommitTransaction();
                                        iTransactionWrites = 0;
                                        bStarted = false;
                                    }
                                }
                            }
                        }
                        // Commits the last partial batch. No transaction is left open when the row
                        // count is an exact multiple of 50 or there are no rows.
                        if (bStarted)
                            App.DB.CommitTransaction();

                        // Update userfields names
                        Dictionary<string, object> nvPairs = null;

                        nvPairs = new Dictionary<string, object>();
                        // The label lists are 0-based and the user indexes 1-based, hence the - 1.
                        // The row for the second field gets the first field's label, and the
                        // reverse, so each label follows its data.
                        nvPairs[PARAMETER_NAME] = listLabels[iUserFieldFirst - 1];
                        App.DB.Userfields.UpdateRecords("userindex=?", new string[] { iUserFieldSecond.ToString() }, nvPairs);

                        nvPairs = new Dictionary<string, object>();
                        nvPairs[PARAMETER_NAME] = listLabels[iUserFieldSecond - 1];
                        App.DB.Userfields.UpdateRecords("userindex=?", new string[] { iUserFieldFirst.ToString() }, nvPairs);


                    })
                    .ContinueWith((T) =>
                    {
                        // The continuation runs on the UI synchronization context captured when it
                        // was created, so it can close the dialog and update the page.
                        dlgDelay.Close();
                    
                        if (parent is DialogWindow)
                            ((parent as DialogWindow).PageDialog as UserFieldsPage).Refresh();

                        // T.IsFaulted reports an exception thrown anywhere in the background work,
                        // and it picks the failure message.
                        DialogPrompt.Show(App.GetString(T.IsFaulted ? "SwapFailed" : "SwapComplete"), DialogPrompt.PromptType.OK);
                    }

                    , TaskScheduler.FromCurrentSynchronizationContext());

                    dlgDelay.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Each config button passes its 1-based field number, which is also the userindex key used
        /// by GetCustomInfo and CustomFieldInfoList.
        /// </summary>
        private void ButtonCustom1Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(1);
        }

        private void ButtonCustom2Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(2);
        }

        private void ButtonCustom3Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(3);
        }

        private void ButtonCustom4Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(4);
        }

        private void ButtonCustom5Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(5);
        }

        private void ButtonCustom6Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(6);
        }

        private void ButtonCustom7Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(7);
        }

        private void ButtonCustom8Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(8);
        }

        private void ButtonCustom9Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(9);
        }

        private void ButtonCustom10Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(10);
        }

        private void ButtonCustom11Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(11);
        }

        private void ButtonCustom12Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(12);
        }

        private void ButtonCustom13Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(13);
        }

        private void ButtonCustom14Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(14);
        }

        private void ButtonCustom15Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(15);
        }

        private void ButtonCustom16Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(16);
        }

        private void ButtonCustom17Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(17);
        }

        private void ButtonCustom18Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(18);
        }

        private void ButtonCustom19Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(19);
        }

        private void ButtonCustom20Config_Click(object sender, RoutedEventArgs e)
        {
            ConfigCustomField(20);
        }

        void ConfigCustomField(int iIndex)
        {
            Log.d(TAG, $"ConfigCustomField({iIndex})");

            // Every config button goes through ConfigCustomFieldNew.
            ConfigCustomFieldNew(iIndex);
        }

        /// <summary>
        /// Reads the field's info, asks before turning it into a droplist, then opens the droplist
        /// editor. It stops if either of the first two steps fails.
        /// </summary>
        void ConfigCustomFieldOld(int iIndex)
        {
            long recordID = 0;
            FieldType fieldType = FieldType.Text;
            string droplistValues = null;

            if (!GetCustomInfo(iIndex, out recordID, out fieldType, out droplistValues))
                return;

            if (!InitializeDropdownOptions(recordID, fieldType, droplistValues, true))
                return;
            ShowDroplistConfig(recordID);
        }

        /// <summary>
        /// Shows a combo of field types for one custom field, with a Settings side button that
        /// opens the droplist editor. On OK, the chosen type is recorded in CustomFieldInfoList for
        /// SaveLabels to write. Nothing reaches the database here except any default droplist
        /// values that InitializeDropdownOptions seeds.
        /// </summary>
        void ConfigCustomFieldNew(int iIndex)
        {
            long lRecordID = 0;
            FieldType fieldType = FieldType.Text;
            string sDroplistValues = null;

            if (!GetCustomInfo(iIndex, out lRecordID, out fieldType, out sDroplistValues))
                return;

            DialogPrompt.ShowParameters dialogParams = new DialogPrompt.ShowParameters();
            dialogParams.ComboDescription = App.GetString("FieldType");
            dialogParams.Prompt = DialogPrompt.PromptType.OKCancel;
            dialogParams.ParentWindow = ParentWindow;

            List<BaseOption<long>> listFieldTypes = new List<BaseOption<long>>();
            listFieldTypes.Add(new BaseOption<long>(App.GetString("FieldTypeText"), (long)FieldType.Text));
            listFieldTypes.Add(new BaseOption<long>(App.GetString("FieldTypeDropdown"), (long)FieldType.Dropdown));
            listFieldTypes.Add(new BaseOption<long>(App.GetString("FieldTypeBoolean"), (long)FieldType.Boolean));
            listFieldTypes.Add(new BaseOption<long>(App.GetString("FieldTypeDate"), (long)FieldType.Date));
            listFieldTypes.Add(new BaseOption<long>(App.GetString("FieldTypeDateTime"), (long)FieldType.DateTime));
            listFieldTypes.Add(new BaseOption<long>(App.GetString("FieldTypeMultiLineText"), (long)FieldType.MultiLineText));

            dialogParams.ComboOptions = listFieldTypes;

            // Preselects the field's current type. If no option matches the stored type, nothing
            // is preselected.
            foreach (var fieldTypeOption in listFieldTypes)
            {
                if (fieldTypeOption.Value == (long)fieldType)
                {
                    dialogParams.ComboOptionSelected = fieldTypeOption;
                    break;
                }
            }

            dialogParams.ComboSideButton = App.GetString("Settings");
            // The Settings button does something only while Dropdown is selected. It seeds
            // defaults if needed and opens the editor, which updates the cache entry when it
            // returns OK.
            dialogParams.ComboSideButtonCallback = (sender, args) =>
            {
                FieldType selectedFieldType = (FieldType)(int)(dialogParams.ComboOptionSelected as BaseOption<long>).Value;
                if (selectedFieldType == FieldType.Dropdown)
                {
                    InitializeDropdownOptions(lRecordID, fieldType, sDroplistValues, false);
                    ShowDroplistConfig(lRecordID);
                }
            };

            // Keeps the side button enabled only while Dropdown is the selected type.
            dialogParams.ComboOptionSelectedCallback = (sender, args) =>
            {
                FieldType selectedFieldType = (FieldType)(int)(dialogParams.ComboOptionSelected as BaseOption<long>).Value;
                dialogParams.ComboSideButtonEnabled = selectedFieldType == FieldType.Dropdown;
            };

            // Start out with side button enabled depending on current indicator
            dialogParams.ComboSideButtonEnabled = fieldType == FieldType.Dropdown;

            if (DialogPrompt.Show(dialogParams) == DialogPrompt.PromptResult.OK)
            {
                FieldType selectedFieldType = (FieldType)(int)(dialogParams.ComboOptionSelected as BaseOption<long>).Value;
                if (selectedFieldType == FieldType.Dropdown)
                {
                    // Choosing Dropdown and pressing OK without opening Settings still seeds
                    // default values when none exist; the seeded values are taken into the pending
                    // entry unless Settings gave values, so the save does not blank them.
                    InitializeDropdownOptions(lRecordID, fieldType, sDroplistValues, false);
                    // This lookup relies on GetCustomInfo having already put an entry for iIndex
                    // in CustomFieldInfoList, which it does whenever it returns true.
                    using (DataTable dt = App.DB.Userfields.GetRecord(lRecordID))
                        if (dt != null && dt.Rows.Count > 0 && string.IsNullOrEmpty(CustomFieldInfoList[iIndex].DroplistValues))
                            CustomFieldInfoList[iIndex].DroplistValues = dt.Rows[0]["fieldvalues"] as string;
                }

                // A new type is only recorded when it differs from the type read at the start.
                // Droplist edits made through Settings are marked Modified by ShowDroplistConfig.
                if (fieldType != selectedFieldType)
                {
                    CustomFieldInfo customFieldInfo = null;
                    if (CustomFieldInfoList.ContainsKey(iIndex))
                        customFieldInfo = CustomFieldInfoList[iIndex];
                    else
                    {
                        customFieldInfo = new CustomFieldInfo();
                        customFieldInfo.RecordID = lRecordID;
                        customFieldInfo.Index = iIndex;
                        customFieldInfo.DroplistValues = null;
                        CustomFieldInfoList[iIndex] = customFieldInfo;
                    }
                    customFieldInfo.FieldType = selectedFieldType;
                    customFieldInfo.Modified = true;
                }
            }
        }

        /// <summary>
        /// Makes sure a field about to become a droplist has values. When the old type is not
        /// Dropdown, or the existing ';'-separated list is empty, it writes the default values for
        /// the record. It returns false only when bShowPromptIfNeeded is set and the user answers
        /// No. In every other case it returns true, whether or not anything was written.
        /// </summary>
        bool InitializeDropdownOptions(long lRecordID, FieldType oldFieldType, string sExistingDroplistValues, bool bShowPromptIfNeeded)
        {
            bool bSuccess = true;
            // Collect droplist values
            List<string> listDroplistValues = Utility.StringToList(sExistingDroplistValues, ";");

            // Initialize Dropdown list if needed
            if (oldFieldType != FieldType.Dropdown || listDroplistValues == null || listDroplistValues.Count == 0)
            {
                DialogPrompt.PromptResult promptResult = DialogPrompt.PromptResult.Yes;
                if (bShowPromptIfNeeded)
                    promptResult = DialogPrompt.Show(App.GetString("ConvertCustomFieldToDropList"), DialogPrompt.PromptType.YesNo);
                if (promptResult == DialogPrompt.PromptResult.Yes)
                {
                    // Initialize with default droplist values
                    App.DB.Userfields.AddDefaultFieldValues(lRecordID);
                    // This page's own write does not reload the labels over unsaved edits.
                    SkipNextRefresh();
                    bSuccess = true;
                }
                else
                {
                    bSuccess = false;
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Opens the droplist editor for one userfields record. On OK, it copies the returned type
        /// and values into the matching CustomFieldInfoList entry and marks it Modified. The key is
        /// the user index found through RecordIDFromIndex. If no entry exists for that index, the
        /// result is not cached.
        /// </summary>
        void ShowDroplistConfig(long lUserFieldID)
        {
            Log.d(TAG, $"ShowDroplistConfig()");

            FieldType fieldType = FieldType.Text;
            string sDroplistValues = null;
            if (UserFieldsEditPage.ShowAsDialog(ParentWindow, lUserFieldID, out fieldType, out sDroplistValues))
            {
                int index = RecordIDFromIndex(lUserFieldID);
                if (CustomFieldInfoList.ContainsKey(index))
                {
                    CustomFieldInfo customFieldInfo = CustomFieldInfoList[index];
                    customFieldInfo.DroplistValues = sDroplistValues;
                    customFieldInfo.FieldType = fieldType;
                    customFieldInfo.Modified = true;
                }

            }
        }

        /// <summary>
        /// Returns the record ID, field type and droplist values for a 1-based user index. It looks
        /// in CustomFieldInfoList first, then in the database, and caches what it reads. On failure
        /// it returns false with 0, Text and an empty string.
        /// </summary>
        bool GetCustomInfo(int iIndex, out long lRecordID, out FieldType fieldType, out string sDroplistValues)
        {
            bool bSuccess = false;
            Log.d(TAG, $"GetCustomInfo({iIndex})");

            // In-memory lookup
            if (CustomFieldInfoList.ContainsKey(iIndex))
            {
                CustomFieldInfo customFieldInfo = CustomFieldInfoList[iIndex];
                lRecordID = customFieldInfo.RecordID;
                fieldType = customFieldInfo.FieldType;
                sDroplistValues = customFieldInfo.DroplistValues;
                return true;
            }


            lRecordID = 0;
            fieldType = FieldType.Text;
            sDroplistValues = "";

            // If retrieving values from the database, first attempt to retrieve.  
            // If unsuccessful, update the database with updated labels and try again.
            for (int i = 0; i < 2; i++)
            {
                using (DataTable dt = App.DB.Userfields.GetRecords("userindex=?", new string[] { iIndex.ToString() }))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        DataRow dr = dt.Rows[0];
                        if (dr != null)
                        {
                            lRecordID = (long)dr["autoid"];
                            // The field type is stored as a 64-bit integer, so it is unboxed as
                            // long before the conversion to the enum.
                            fieldType = (FieldType)(int)(long)dr["fieldtype"];
                            sDroplistValues = dr["fieldvalues"] as string;
                            bSuccess = true;
                        }
                    }
                }

                // retrieve from database was successful or second attempt is being made
                if (bSuccess || i == 1)
                    break;
      
                // It may be the first time this feature is used for a database, so update the database with updated labels and try again.
                SaveLabels();
            }

            if (bSuccess)
            {
                // Save in the in-memory Custom Field List
                CustomFieldInfo customFieldInfo = new CustomFieldInfo();
                customFieldInfo.Index = iIndex;
                customFieldInfo.RecordID = lRecordID;
                customFieldInfo.FieldType = fieldType;
                customFieldInfo.DroplistValues = sDroplistValues;
                CustomFieldInfoList[iIndex] = customFieldInfo;
            }

            return bSuccess;
        }

        /// <summary>
        /// Despite its name, it maps a userfields autoid to its user index. It checks cached
        /// entries first, then the database, and returns 0 when no record matches.
        /// </summary>
        int RecordIDFromIndex(long lRecordID)
        {
            // Try local storage
            foreach (var customFieldInfo in CustomFieldInfoList.Values)
            {
                if (customFieldInfo.RecordID == lRecordID)
                    return customFieldInfo.Index;
            }
    
            // Try Database
            using (DataTable dt = App.DB.Userfields.GetRecords("autoid=?", new string[] { lRecordID.ToString() }))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    if (dr != null)
                        return (int)(long)dr["userindex"];
                }
            }
            return 0;
        }
    }



}
