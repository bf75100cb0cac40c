/*
 * Provides the edit page for a single category record, loading and saving it through
 * App.DB.Categories, then spreading some changes out to other data. SaveRecord stamps the dates,
 * normalizes the name, blocks duplicate new categories and asks before merging a rename into an
 * existing category. After writing the row, it renames the category in the database and, for
 * existing records, pushes a changed color onto matching internal events. CategoryNameOriginal is
 * captured in OnRecordLoaded and read by SaveRecord, so a record must be loaded before a rename
 * can count as a merge. The private-marking commands count records on a background task and then
 * prompt and update through continuations on TaskSchedulerUI.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using QuaviRex.Dialogs;
using System.Windows.Documents;
using System.Data;
using QuaviRex.Database;
using System.Threading.Tasks;
using QuaviRex.Options;
using System.ComponentModel;
using QuaviRex.Controls;
using System.Text;

#pragma warning disable 1591

namespace QuaviRex.Pages.CategoryPages
{
	public partial class CategoryEditPage : BaseEditPage
	{
		private const string TAG = "CategoryEditPage";

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/CategoryPages/CategoryEditPage.xaml", UriKind.Relative);
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        /// <summary>
        /// This page supplies no top bar, save/cancel control or template-name box, and it does not
        /// support record templates.
        /// </summary>
        protected override TopBarControl TopBarControl { get { return null; } }
        protected override SaveCancelMoreControl SaveCancelMore { get { return null; } }
        /// <summary>
        /// Keyboard focus starts in the name box when the page opens.
        /// </summary>
        protected override Control FocusInitial { get { return TextBoxName; } }
        protected override TextBox TemplateNameControl { get { return null; } }

        protected override string PageDisplayName { get { return App.GetString("DejaCategories"); } }
        protected override bool SupportsRecordTemplates { get { return false; } }

        // Used when editing a category to determine if a 'name' change is actually a 'merge'.
        private string CategoryNameOriginal = null;

        // Color list for drop-down select and/or picker-pager.
        private List<ColorOption> _ColorList = null;

        /// <summary>
        /// Constructor.
        /// </summary>
		public CategoryEditPage()
		{
            InitializeComponent();

			// Every add, change and delete notification from this page reports the category record
			// type.
			PageRecordType = BaseTable.RecordType.Category;
        }

        protected override DataTable LoadRecord()
        {
            return App.DB.Categories.GetRecord(RecordID);
        }

        public override void SaveRecord()
        {
            base.SaveRecord();
            // base.SaveRecord runs first, so ChangedFields and IsChanged are already up to date
            // when they are logged and tested here.
            Log.d(TAG, "SaveRecord() (" + ChangedFields.Count + " changed fields, (IsChanged=" + IsChanged + "))");

            if (!IsSaveAllowed)
            {
                Log.d(TAG, "SaveRecord() Saving not allowed, skipping");
                return;
            }

            // Captured before any write so the color propagation further down can still tell a new
            // record from an existing one.
            bool bIsNewRecord = IsRecordNew;

            // A copied record that is still new is saved as soon as it has any changed fields,
            // even when IsChanged is false.
            if (IsChanged || (IsRecordNew && ChangedFields.Count > 0 && IsCopiedRecord))
            {
                // createDate is set only when it is 0 or missing, and it then gets the same UTC
                // timestamp as modifiedHH.
                ChangedFields["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow);
                if (GetFieldLong("createDate", 0) == 0)
                    ChangedFields["createDate"] = ChangedFields["modifiedHH"];

                // Normalize category names that contain a ";".
                if (ChangedFields.ContainsKey("clxcategory"))
                {
                    string s = GetFieldString("clxcategory", null);
                    if (s != null && s.IndexOf(";") >= 0)
                    {
                        // Names without a ";" are stored exactly as typed; only names that contain
                        // one go through NormalizeCategoryName.
                        s = Categories.NormalizeCategoryName(s);
                        ChangedFields["clxcategory"] = s;
                    }
                }

                string
                    sNewName = GetFieldString(1, null);

                // If it's a new category, don't allow a duplicate.
                if (RecordID == 0 && !string.IsNullOrEmpty(sNewName) && App.DB.Categories.IsCategory(sNewName))
                {
                    Log.d(TAG, "SaveRecord() Category already exists, not adding: " + sNewName);
                    DialogPrompt.Show(
                        App.GetString("CategoryAlreadyExists", sNewName), DialogPrompt.PromptType.OK);
                    return;
                }

                // See if the name was changed - trigger a category merge 'prompt'.
                bool
                    bCategoryMerged = !string.IsNullOrEmpty(CategoryNameOriginal) && !string.IsNullOrEmpty(sNewName) && !string.Equals(CategoryNameOriginal, sNewName, StringComparison.InvariantCultureIgnoreCase);

                // The merge prompt appears only when the new name already exists. A rename to an
                // unused name keeps bCategoryMerged true and goes straight to ChangeCategoryName
                // without asking.
                if (bCategoryMerged && App.DB.Categories.IsCategory(sNewName))
                    if (DialogPrompt.Show(App.GetString("MergeCategoryConfirmation", CategoryNameOriginal, sNewName),
                        DialogPrompt.PromptType.YesNo) != DialogPrompt.PromptResult.Yes)
                    {
                        Log.d(TAG, "SaveRecord() User declined category merge, keeping original name");
                        bCategoryMerged = false;
                        sNewName = CategoryNameOriginal;
                        // Declining writes the old name back into ChangedFields, so the row is
                        // saved under its original name while other edits, such as color, are
                        // still saved.
                        ChangedFields["clxcategory"] = CategoryNameOriginal;
                    }

                // Add new records that are changed OR are newly added (even if blank, so it doesn't prompt again)
                bool
                    bIsNewRecordAdded = (RecordID == 0);

                if (RecordID == 0)
                    RecordID = App.DB.Categories.AddRecord(ChangedFields);
                else
                    App.DB.Categories.UpdateRecord(RecordID, ChangedFields);

                if (bIsNewRecordAdded)
                    OnRecordAdded(BaseTable.RecordType.Category, RecordID);
                else
                    OnRecordChanged(BaseTable.RecordType.Category, RecordID);

                // The rename across the database runs only after the category row itself has been
                // written.
                if (bCategoryMerged)
                    App.DB.ChangeCategoryName(CategoryNameOriginal, sNewName);

                // If the color changed, update the color of all events in this category.
                if ((ChangedFields.ContainsKey("colorIndex") || ChangedFields.ContainsKey("color")) && !bIsNewRecord && ChangedFields.ContainsKey("color"))
                {
                    long
                        lColorInt = Categories.ToColorInt(ChangedFields["color"] as string);

                    Dictionary<string, object>
                        values = new Dictionary<string, object>();

                    values["colorInt"] = lColorInt;
                    // This stamp uses local time, while modifiedHH above uses DateTime.UtcNow.
                    values["internal_modifiedHH"] = BaseTable.ToDateTime(DateTime.Now);

                    string
                        sColumn = "clxcategory=?";

                    string[]
                        argsEventCategories = new string[] { sNewName };

                    // When field 5 holds 100, the update targets events whose category is the
                    // empty string instead of events carrying the category name.
                    if (GetFieldLong(5, 0) == 100)
                        argsEventCategories = new string[] { "" };

                    App.DB.InternalEvents.UpdateRecords(sColumn, argsEventCategories, values);
                }
            }
        }


        private void ButtonColor_Click(object sender, RoutedEventArgs e)
        {
            DialogColorPicker dialog = new DialogColorPicker();

            // The picker is owned by the parent window only when there is one; otherwise it opens
            // without an owner.
            if (ParentWindow != null)
                dialog.Owner = ParentWindow;

            dialog.ShowDialog();
            // Nothing changes when the picker is cancelled.
            if (dialog.Result)
            {
                // The index goes into field 6 and the matching color string into field 2, both
                // taken from the same Categories.Colors entry, so they stay in step.
                SetField(6, dialog.SelectedColorIndex);
                SetField(2, Categories.ToColor(Categories.Colors[dialog.SelectedColorIndex]));

                // These notifications let bound controls refresh the new index and color without
                // reloading the record.
                OnPropertyChanged("colorIndex");
                OnPropertyChanged("color");
            }
        }

        /// <summary>
        /// Reads the record straight from the database rather than from the page's fields. It
        /// returns an empty string when the lookup yields no table or no rows.
        /// </summary>
        protected override string GetRecordDisplayString(long lID)
        {
            string sName = "";

            using (DataTable dataTable = App.DB.Categories.GetRecord(lID))
            {
                DataRow row = dataTable != null && dataTable.Rows.Count > 0 ? dataTable.Rows[0] : null;

                if (row != null)
                    sName = (string)row["clxcategory"];
            }

            return sName;
        }

        protected override void DeleteRecord()
        {
            // The database delete is skipped for an unsaved record with RecordID 0, but
            // OnRecordDeleted is still raised.
            if (RecordID != 0)
                App.DB.Categories.DeleteRecord(RecordID);

            OnRecordDeleted(BaseTable.RecordType.Category, RecordID);
        }

        protected override bool InitializeDefaultValuesForDataRow(DataRow row)
        {
            base.InitializeDefaultValuesForDataRow(row);

            // Default values come from App.DB.Categories.DefaultValues after the base defaults are
            // applied, and the helper's result is returned.
            return InitializeDefaultValuesFromDB(row, App.DB.Categories.DefaultValues);
        }

        protected override void InitializeDefaultValues()
        {
            base.InitializeDefaultValues();
            
            // Random color - ignore category number 'color option'.
            int
                nColorIndex = -1;

            Random
                rand = new Random();

            // Index -1 forces at least one draw. Next has an exclusive upper bound, so draws fall
            // between 0 and Colors.Length - 1, and the no-category index is drawn again. This loop
            // needs at least one color index other than DEFAULT_COLORINDEX_NOCATEGORY, or it never
            // ends.
            while (nColorIndex < 0 || nColorIndex == Categories.DEFAULT_COLORINDEX_NOCATEGORY)
                nColorIndex = rand.Next(0, Categories.Colors.Length);

            SetFieldLong("colorIndex", nColorIndex);
            // Field 2 receives the color string for the drawn index, matching what the color
            // picker writes.
            SetFieldString(2, Categories.ToColor(Categories.Colors[nColorIndex]));

            // New categories start out enabled for contacts, calendar, expenses, history, memos
            // and tasks.
            SetFieldLong("isContact", 1);
            SetFieldLong("isCalendar", 1);
            SetFieldLong("isExpense", 1);
            SetFieldLong("isHistory", 1);
            SetFieldLong("isMemo", 1);
            SetFieldLong("isTask", 1);
        }

        protected override string GetDeleteConfirmationMessage(long lID)
        {
            // The category name is looked up again from the database by ID for the message.
            return App.GetString("DeleteConfirmationCategory", GetRecordDisplayString(lID));
        }

        #region Custom Binding Properties/Methods

        /// <summary>
        /// Color list for dropdown select OR colorpicker/pager.
        /// </summary>
        public List<ColorOption> ColorList
        {
            get
            {
                // The list is built on first access and then cached for the life of the page, so
                // later changes to Categories.Colors do not show up here.
                if (_ColorList == null)
                {
                    _ColorList = new List<ColorOption>();

                    // Right now, hardcoded for the colors in the database.
                    for (int i = 0; i < Categories.Colors.Length; i++)
                        _ColorList.Add(new ColorOption(Categories.GetColorName(i), i, Categories.Colors[i]));
                }

                return _ColorList;
            }
        }

        protected override void OnRecordLoaded()
        {
            base.OnRecordLoaded();

            // Only records already in the database get an original name; new records leave it
            // null, which turns off merge detection in SaveRecord.
            if (RecordID > 0)
                CategoryNameOriginal = GetFieldString(1, null);
        }

        public static Size DefaultSize
        {
            // The width is 300 and the height is 0.
            get { return new Size(300, 0); }
        }

        /// <summary>
        /// mark existing records private button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonMarkExistingRecordsPrivate_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonMarkExistingRecordsPrivate_Click()");
            MarkCategoryRecordsPrivatePrompt();
        }


        /// <summary>
        /// Prompts to see if the user wants to mark existing records (by category)
        /// that are considered 'private' are marked as such.
        /// These will not automatically send to the web.
        /// </summary>
        private void MarkCategoryRecordsPrivatePrompt()
        {
            // Read-only users get no prompt and no background work is started.
            if (IsUserReadOnly == true) return;

            Log.d(TAG, "MarkCategoryRecordsPrivatePrompt()");

            string
                sCategory = GetFieldString("clxcategory", null);

            Task
                .Run(() =>
                {
                    Dictionary<BaseTable.RecordType, List<long>>
                        recordIDObjsPrivate = App.DB.GetRecordIDsInCategory(sCategory, false, App.CurrentUserID);
                    
                    Dictionary<BaseTable.RecordType, List<long>>
                        recordIDObjsNotPrivate = null;

                    int
                        nRecordCountPrivate = 0;

                    foreach (BaseTable.RecordType e in recordIDObjsPrivate.Keys)
                    {
                        List<long> ids = recordIDObjsPrivate[e];
                        if (ids != null)
                            nRecordCountPrivate += ids.Count;
                    }

                    // The second query, with the true flag, runs only when no records are left to
                    // mark private, so it finds the records that can be unmarked instead.
                    if (nRecordCountPrivate == 0)
                        recordIDObjsNotPrivate = App.DB.GetRecordIDsInCategory(sCategory, true, App.CurrentUserID);

                    // Index 0 is always the private query result. Index 1 is null unless the
                    // second query ran.
                    return new List<Dictionary<BaseTable.RecordType, List<long>>> { recordIDObjsPrivate, recordIDObjsNotPrivate };
                })
                .ContinueWith(task =>
                {
                    // The counts are worked out again here because the background task returns
                    // only the dictionaries, not its totals.
                    int
                        nRecordCountPrivate = 0,
                        nRecordCountNotPrivate = 0;

                    List<Dictionary<BaseTable.RecordType, List<long>>>
                        result = task.Result;

                    Dictionary<BaseTable.RecordType, List<long>>
                        recordIDObjsPrivate = result[0],
                        recordIDObjsNotPrivate = result[1];

                    foreach (BaseTable.RecordType e in recordIDObjsPrivate.Keys)
                    {
                        List<long> ids = recordIDObjsPrivate[e];
                        if (ids != null)
                            nRecordCountPrivate += ids.Count;
                    }

                    if (recordIDObjsNotPrivate != null)
                        foreach (BaseTable.RecordType e in recordIDObjsNotPrivate.Keys)
                        {
                            List<long> ids = recordIDObjsNotPrivate[e];
                            if (ids != null)
                                nRecordCountNotPrivate += ids.Count;
                        }

                    // Marking takes priority. If 3 records can be marked, the user is asked to
                    // mark those 3, and the unmark branch is reached only when that count is 0.
                    if (nRecordCountPrivate > 0)
                    {
                        if (DialogPrompt.Show(App.GetString("MarkCategoryRecordsPrivateConfirmation", nRecordCountPrivate.ToString()), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes)
                            MarkCategoryRecordsPrivate(recordIDObjsPrivate, true);
                    }
                    else if (nRecordCountNotPrivate > 0)
                    {
                        if (DialogPrompt.Show(
                            App.GetString("UnmarkCategoryRecordsPrivateConfirmation1") + "\n\n" +
                            App.GetString("UnmarkCategoryRecordsPrivateConfirmation2", nRecordCountNotPrivate.ToString()),
                            DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes
                            )
                            MarkCategoryRecordsPrivate(recordIDObjsNotPrivate, false);
                    }
                    else
                    {
                        // This message appears when both queries found no records.
                        DialogPrompt.Show(App.GetString("AllRecordsAlreadyMarkedPrivate"), DialogPrompt.PromptType.OK);
                    }

                },
                TaskSchedulerUI);

        }


        /// <summary>
        /// Marks a bunch of records as private (or not)
        /// </summary>
        /// <param name="records"></param>
        /// <param name="bPrivate"></param>
        private void MarkCategoryRecordsPrivate(Dictionary<BaseTable.RecordType, List<long>> records, bool bPrivate)
        {
            // A null dictionary or a read-only user ends the call before any background work
            // starts.
            if (IsUserReadOnly == true) return;
            if (records == null) return;
            Log.d(TAG, "MarkCategoryRecordsPrivate()");

            Task
                .Run(() =>
                {
                    DateTime
                        now = DateTime.Now;

                    foreach (BaseTable.RecordType e in records.Keys)
                    {
                        List<long> ids = records[e];
                        if (ids != null)
                            foreach (long id in ids)
                            {
                                BaseTable
                                    table = App.DB.GetTable(e);

                                // Records whose table does not implement IPrivateField are skipped
                                // and left as they are.
                                if (table != null && table is IPrivateField)
                                {
                                    IPrivateField
                                        privateField = (IPrivateField)table;

                                    Dictionary<string, object>
                                        dProperties = new Dictionary<string, object>();

                                    // Mark the record private (but we need to update the modified date so it resubmits to the website)
                                    string
                                        sPrivateField = privateField.GetPrivateField(),
                                        sModifiedField = table.GetModifiedField();

                                    // A table with a blank private field name is skipped. The
                                    // modified stamp is written only together with the private
                                    // flag and only when the table names a modified field.
                                    if (!string.IsNullOrWhiteSpace(sPrivateField))
                                    {
                                        // The flag is stored as a long, 1 for private and 0 for
                                        // not private.
                                        dProperties[sPrivateField] = bPrivate ? 1L : 0L;
                                        if (!string.IsNullOrWhiteSpace(sModifiedField))
                                            dProperties[sModifiedField] = BaseTable.ToDateTime(now);
                                        table.UpdateRecord(id, dProperties);
                                    }
                                }
                            }
                    }
                    return;
                })
                .ContinueWith(task =>
                {
                    // The continuation runs on TaskSchedulerUI, so the dialog opens on the UI
                    // thread after the whole loop has finished.
                    DialogPrompt.Show(App.GetString("PrivateRecordsMarkedSuccessfully"), DialogPrompt.PromptType.OK);
                },
                TaskSchedulerUI);


        }

        #endregion

        /// <summary>
        /// Describes one entry of ColorList, pairing the display name and color index from
        /// BaseOption with a color and a brush that bindings can use.
        /// </summary>
        public class ColorOption : BaseOption<long>
        {
            /// <summary>
            /// Brush representing the display color for binding
            /// </summary>
            public SolidColorBrush ColorBrush { get; set; }

            /// <summary>
            /// Color representing the display color
            /// </summary>
            public Color Color { get; set; } = Colors.Transparent;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="sName"></param>
            /// <param name="lIndex"></param>
            /// <param name="color"></param>
            public ColorOption(string sName, long lIndex, Color color)
                : base(sName, lIndex)
            {
                Color = color;
                // The brush is created once from the constructor's color, so setting Color later
                // does not change ColorBrush.
                ColorBrush = new SolidColorBrush(color);
            }
        }
    }
}
