/*
 * Lets the user edit a saved query filter: the record is loaded from and written to
 * App.DB.Filters, and a context menu inserts field names or picked date values at the text box
 * cursor. LoadParameters reads the record type the filter applies to into FilterRecordType. That
 * value decides both the default record-type field and which field names the menu offers.
 * SaveRecord validates the query, fills owner and timestamp fields, adds or updates the row, and
 * then saves attachments. Menu clicks flow through ItemFieldContextMenu_Click into
 * InsertTextInTextBox, which rebuilds the box text around the selection start.
 */
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages.ContactPages;
using System.Data;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Pages.FilterPages
{
    public partial class FilterEditPage : BaseEditPage
    {
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/FilterPages/FilterEditPage.xaml", System.UriKind.Relative);
        private const string TAG = "FilterEditPage";

        /// <summary>
        /// Set only by LoadParameters from the record-type parameter; if that parameter is absent
        /// it keeps the enum's default value, and the context menu then offers only the two date
        /// entries and a separator.
        /// </summary>
        private BaseTable.RecordType FilterRecordType;

        /// <summary>
        /// Marker tags for the two menu entries that open a picker instead of inserting a field
        /// name; ItemFieldContextMenu_Click compares the clicked item's Tag against them.
        /// </summary>
        private const string MENU_VALUE_INSERT_DATE_VALUE = "!DATE!";
        private const string MENU_VALUE_INSERT_DATETIME_VALUE = "!DATETIME!";

        override protected Uri SelfUri
        {
            get { return NAVIGATE_URI; }
        }

        override protected TopBarControl TopBarControl
        {
            get { return null; }
        }

        override protected string PageDisplayName
        {
            get { return App.GetString("QueryFilter"); }
        }

        override protected SaveCancelMoreControl SaveCancelMore
        {
            get { return SaveCancelMoreControl; }
        }

        override protected Control FocusInitial
        {
            get { return TextBoxName; }
        }

        override protected TextBox TemplateNameControl
        {
            get { return null; }
        }

        override protected TextBox NoteFieldControl
        {
            get { return null; }
        }

        override protected bool SupportsRecordTemplates
        {
            get
            {
                return false;
            }
        }

        public FilterEditPage()
            : base()
        {
            InitializeComponent();
        }

        override protected DataTable LoadRecord()
        {
            return App.DB.Filters.GetRecord(RecordID);
        }

        override public void SaveRecord()
        {
            Log.d(TAG, "SaveRecord() (" + ChangedFields.Count.ToString() + " changed fields, (IsChanged=" + IsChanged.ToString() + "))");
            // A new record is saved only when at least one field was set, and an existing one
            // whenever IsChanged is true; the attachment save further down runs either way.
            if (IsChanged || (IsRecordNew && ChangedFields.Count > 0))
            {
                // Validate filter
                if (ChangedFields.ContainsKey("query"))
                {
                    // The query text is replaced by whatever Filters.ValidateFilter returns before
                    // it reaches the database.
                    ChangedFields["query"] = Filters.ValidateFilter(ChangedFields["query"] as string);
                }

                // Only a new record gets the current user as owner, and only when both multi-user
                // preferences are on and no owner was already set, for example by
                // InitializeDefaultValues.
                if (RecordID == 0 && Prefs.App.MultiUserEnabled && Prefs.App.MultiUserDefaultOwnerToUser && !ChangedFields.ContainsKey(PARAMETER_USER_ID))
                    ChangedFields[PARAMETER_USER_ID] = App.CurrentUserID;

                ChangedFields["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
                // A record with no creation date, or one copied from another, takes the same
                // timestamp as modifiedHH, so its created and modified values match.
                if (GetFieldLong("createDate") == 0 || IsCopiedRecord)
                    ChangedFields["createDate"] = ChangedFields["modifiedHH"];

                // Captured before AddRecord, because AddRecord assigns RecordID and the zero test
                // could no longer tell an insert from an update afterwards.
                bool bNewRecord = (RecordID == 0);
                LogChangedFields();
                if (RecordID == 0)
                    RecordID = App.DB.Filters.AddRecord(ChangedFields);
                else
                    App.DB.Filters.UpdateRecord(RecordID, ChangedFields);

                if (bNewRecord)
                    OnRecordAdded(BaseTable.RecordType.Filter, RecordID);
                else
                    OnRecordChanged(BaseTable.RecordType.Filter, RecordID);
            }

            // Runs even when no field changed; the filter record is touched only when
            // SaveAttachmentItems returns true.
            if (SaveAttachmentItems(PageRecordType, RecordID, AttachmentList.ToList()))
                App.DB.Filters.TouchRecord(RecordID);
        }

        override protected string GetRecordDisplayString(long lID)
        {
            // Stays empty when the lookup returns no table or the table has no rows.
            string sDisplayText = "";
            using (DataTable table = App.DB.Filters.GetRecord(lID))
            {
                if (table != null)
                {
                    DataRow record = (table.Rows.Count > 0) ? table.Rows[0] : null;
                    if (record != null)
                    {
                        sDisplayText = (String)record[PARAMETER_NAME];
                    }
                    record = null;
                }
            }
            return sDisplayText;
        }

        override protected void DeleteRecord()
        {
            // An unsaved record with RecordID 0 has no row to delete, but OnRecordDeleted still
            // runs with ID 0.
            if (RecordID != 0)
            {
                App.DB.Filters.DeleteRecord(RecordID);
            }
            OnRecordDeleted(BaseTable.RecordType.Filter, RecordID);
        }

        override protected bool InitializeDefaultValuesForDataRow(DataRow row)
        {
            // set defaults values in event record is blank
            base.InitializeDefaultValuesForDataRow(row);
            // Base defaults are applied first, then those from the Filters table; only the result
            // of the second call is returned.
            return InitializeDefaultValuesFromDB(row, App.DB.Filters.DefaultValues);
        }

        override protected string GetDeleteConfirmationMessage(long lID)
        {
            return App.GetString("DeleteConfirmationFilter", GetRecordDisplayString(lID));
        }

        override protected void InitializeDefaultValues()
        {
            base.InitializeDefaultValues();

            // Set owner so user can sort their own filters at the list
            if (Parameters != null && Parameters.Contains(PARAMETER_USER_ID))
                SetField(PARAMETER_USER_ID, Parameters.GetString(PARAMETER_USER_ID));
            else if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled && Prefs.App.MultiUserDefaultOwnerToUser)
                SetField(PARAMETER_USER_ID, App.CurrentUserID);

            // An owner passed in the page parameters wins over the multi-user default. The record
            // type comes from FilterRecordType, so LoadParameters must already have run or the
            // enum's default value is stored.
            SetField(PARAMETER_RECORD_TYPE, (long)FilterRecordType);
        }

        /// <summary>
        /// Built on the first read of FieldContextMenu and cached. Its entries depend on
        /// FilterRecordType at that moment, so a later change of the type does not rebuild it.
        /// </summary>
        System.Windows.Controls.ContextMenu _FieldContextMenu = null;
        public System.Windows.Controls.ContextMenu FieldContextMenu
        {
            get
            {
                if (_FieldContextMenu == null)
                {
                    _FieldContextMenu = new System.Windows.Controls.ContextMenu();

                    AddFieldToContextMenu(_FieldContextMenu, MENU_VALUE_INSERT_DATE_VALUE, App.GetString("MenuInsertDateValue"));
                    AddFieldToContextMenu(_FieldContextMenu, MENU_VALUE_INSERT_DATETIME_VALUE, App.GetString("MenuInsertDateTimeValue"));
                    AddSeparatorToContextMenu(_FieldContextMenu);

                    // Contact filters list the template contact fields plus three fixed columns,
                    // and task filters get the list from AddTaskFieldsToContextMenu. Any other
                    // type keeps just the two date entries and the separator.
                    if (FilterRecordType == BaseTable.RecordType.Contact)
                    {
                        foreach (var field in TemplateHelper.ContactFields)
                        {
                            AddFieldToContextMenu(_FieldContextMenu, field.Field, field.DisplayName);
                        }
                        AddFieldToContextMenu(_FieldContextMenu, "hasAttachment", "hasAttachment");
                        AddFieldToContextMenu(_FieldContextMenu, "modifiedHH", App.GetString("Modified"));
                        AddFieldToContextMenu(_FieldContextMenu, "createDate", App.GetString("Created"));
                    }
                    else if (FilterRecordType == BaseTable.RecordType.Task)
                    {
                        AddTaskFieldsToContextMenu();
                    }
                }
                return _FieldContextMenu;
            }
        }

        private void AddFieldToContextMenu(System.Windows.Controls.ContextMenu contextMenu, string sField, string sDisplayName)
        {
            if (contextMenu == null)
                return;
            // Blank field names are skipped, so no menu entry carries an empty Tag.
            if (String.IsNullOrWhiteSpace(sField))
                return;

            System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem();
            item.Header = sDisplayName;
            item.Click += ItemFieldContextMenu_Click;
            // The column name travels in Tag; ItemFieldContextMenu_Click reads it back to decide
            // what to insert.
            item.Tag = sField;
            contextMenu.Items.Add(item);
        }

        private void AddSeparatorToContextMenu(System.Windows.Controls.ContextMenu contextMenu)
        {
            if (contextMenu == null)
                return;

            contextMenu.Items.Add(new System.Windows.Controls.Separator());
        }

        private void ItemFieldContextMenu_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.TextBox textBox = null;
            System.Windows.Controls.ContextMenu contextMenu = null;
            System.Windows.Controls.MenuItem item = null;
            string sField = null;
            item = sender as System.Windows.Controls.MenuItem;
            if (item != null)
            {
                sField = item.Tag as string;
                // The text box to edit is the control the context menu was opened on, reached
                // through the menu's PlacementTarget; if the item's parent is not a ContextMenu,
                // textBox stays null.
                contextMenu = item.Parent as System.Windows.Controls.ContextMenu;
            }
            if (contextMenu != null)
                textBox = contextMenu.PlacementTarget as System.Windows.Controls.TextBox;

            // The date entries open their picker even without a text box, since
            // InsertTextInTextBox ignores a null box; field names are inserted unquoted with
            // surrounding spaces.
            if (String.Equals(sField, MENU_VALUE_INSERT_DATE_VALUE))
            {
                AddDateValueToTextBox(textBox);
            }
            else if (String.Equals(sField, MENU_VALUE_INSERT_DATETIME_VALUE))
            {
                AddDateTimeValueToTextBox(textBox);
            }
            else
            {
                if (textBox != null)
                    AddFieldToTextBox(textBox, sField);
            }

        }

        private void AddFieldToTextBox(TextBox textBox, string sField)
        {
            InsertTextInTextBox(textBox, sField, true, false);
        }

        /// <summary>
        /// Splits the text at SelectionStart and rebuilds it as the part before, optional padding
        /// and quotes, the value, and the rest, then places the cursor right after the value.
        /// Example with spacing: text a=b, cursor at 1 and value name give a name =b, with the
        /// cursor at 6 just after name. With quoting, no quote is added where the text before
        /// already ends in one or the text after already starts with one, so inserting inside
        /// existing quotes does not double them.
        /// </summary>
        private void InsertTextInTextBox(TextBox textBox, string sValue, bool bSpaceBeforeAndAfter, bool bQuotedValue)
        {
            if (textBox == null)
                return;
            if (string.IsNullOrWhiteSpace(sValue))
                return;

            // Find the new cursor insert position.  That will be the original selection start position plus the characters inserted
            string sStart = null;
            string sEnd = null;
            string sResult = null;
            int iNewSelectionStart = 0;
            if (textBox.SelectionStart >= 0)
            {
                sStart = textBox.Text.Substring(0, textBox.SelectionStart);
                sEnd = textBox.Text.Substring(textBox.SelectionStart);
            }
            else
            {
                sStart = "";
                sEnd = textBox.Text;
            }
            sResult = sStart;
            if (bSpaceBeforeAndAfter)
            {
                if (sResult.Length > 0 && !char.IsWhiteSpace(sResult[sResult.Length - 1]))
                    sResult += " ";
            }
            if (bQuotedValue)
            {
                if (sResult.Length == 0 || !sResult[sResult.Length - 1].Equals('\''))
                    sResult += "'";
            }
            sResult += sValue;
            if (bQuotedValue)
            {
                if (String.IsNullOrEmpty(sEnd) || !sEnd.StartsWith("'"))
                    sResult += "'";
            }
            // Taken before the trailing space is added, so with quoting the cursor lands after the
            // closing quote, and with spacing it lands before the added space.
            iNewSelectionStart = sResult.Length;
            if (bSpaceBeforeAndAfter)
            {
                if (!String.IsNullOrEmpty(sEnd) && !char.IsWhiteSpace(sEnd[0]))
                    sResult += " ";
            }
            sResult += sEnd;

            textBox.Text = sResult;
            textBox.SelectionStart = iNewSelectionStart;
        }

        private void AddDateValueToTextBox(System.Windows.Controls.TextBox textBox)
        {
            DialogDatePicker dialog = new DialogDatePicker();
            dialog.ShowDialog();
            if (dialog.Result)
            {
                DateTime date = dialog.Date;
                // Inserts the value BaseTable.ToDateTime gives for the picked date, as text inside
                // single quotes and with no extra spacing; nothing is inserted when the dialog's
                // Result is false.
                InsertTextInTextBox(textBox, BaseTable.ToDateTime(date, true).ToString(), false, true);
            }
        }

        private void AddDateTimeValueToTextBox(System.Windows.Controls.TextBox textBox)
        {
            DialogDateTimePicker dialog = new DialogDateTimePicker();
            // End time and all-day choices are hidden so the dialog yields a single StartTime,
            // which is then inserted the same way as a date.
            dialog.ShowEndTime = false;
            dialog.ShowAllday = false;
            dialog.ShowDialog();
            if (dialog.Result)
            {
                DateTime time = dialog.StartTime;
                InsertTextInTextBox(textBox, BaseTable.ToDateTime(time, true).ToString(), false, true);
            }
        }

        override protected void LoadParameters()
        {
            base.LoadParameters();
            if (Parameters != null && Parameters.Contains(PARAMETER_RECORD_TYPE))
            {
                // Without a record-type parameter FilterRecordType is left unchanged, and
                // InitializeDefaultValues and FieldContextMenu use it as it stands.
                FilterRecordType = (BaseTable.RecordType)Parameters.GetLong(PARAMETER_RECORD_TYPE);
            }
        }

        protected void AddTaskFieldsToContextMenu()
        {
            // Writes straight into _FieldContextMenu, so it only adds items when called from the
            // FieldContextMenu getter after the menu exists; with a null menu each call returns
            // without effect.
            AddFieldToContextMenu(_FieldContextMenu, PARAMETER_SUBJECT, App.GetString("Subject"));
            AddFieldToContextMenu(_FieldContextMenu, PARAMETER_NOTE, App.GetString("Note"));
            AddFieldToContextMenu(_FieldContextMenu, "clxcategory", App.GetString("Category"));
            AddFieldToContextMenu(_FieldContextMenu, "multiCategory", App.GetString("Categories"));
            // The priority entry inserts priorityString under the alpha priority style and the
            // numeric priority column otherwise.
            if (Prefs.Tasks.PriorityStyle == QuaviRex.Prefs.TasksPrefs.PriorityStyleOption.Alpha)
                AddFieldToContextMenu(_FieldContextMenu, "priorityString", App.GetString("Priority"));
            else
                AddFieldToContextMenu(_FieldContextMenu, "priority", App.GetString("Priority"));
            AddFieldToContextMenu(_FieldContextMenu, "startTimestamp", App.GetString("DueDate"));
            AddFieldToContextMenu(_FieldContextMenu, "location", App.GetString("Location"));
            AddFieldToContextMenu(_FieldContextMenu, "completed", App.GetString("Complete"));
            AddFieldToContextMenu(_FieldContextMenu, "status", App.GetString("Status"));
            AddFieldToContextMenu(_FieldContextMenu, "percentComplete", App.GetString("PercentComplete"));
            AddFieldToContextMenu(_FieldContextMenu, "startDate2", App.GetString("StartDate"));
            AddFieldToContextMenu(_FieldContextMenu, "private", App.GetString("Private"));
            AddFieldToContextMenu(_FieldContextMenu, "multiContactNames", App.GetString("Contacts"));
            AddFieldToContextMenu(_FieldContextMenu, "project", App.GetString("Project"));
            AddFieldToContextMenu(_FieldContextMenu, "hasAttachment", "hasAttachment");
            AddFieldToContextMenu(_FieldContextMenu, "modifiedHH", App.GetString("Modified"));
            AddFieldToContextMenu(_FieldContextMenu, "createDate", App.GetString("Created"));
        }
    }
}
