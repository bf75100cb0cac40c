/*
 * Shows task records in an editable data grid by supplying the task-specific pieces that
 * BaseDataGridPage asks for through overrides: navigation targets, field names, grid columns,
 * import/export mappings and the saving of filters, sort order, column widths and last selection
 * in Prefs.Tasks. LoadRecords builds one filter string with '?' placeholders and a matching
 * positional argument list from the private setting, category filter, search text and owner
 * filter, then reads the rows from App.DB.Tasks. Saves, deletions, owner changes and project
 * changes write through App.DB.Tasks and then raise the record-changed, added or deleted
 * notifications. Prefs.Tasks.PriorityStyle decides how priority appears in the grid, its option
 * list and the import/export format.
 */
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using static QuaviRex.Prefs.BasePrefs;

namespace QuaviRex.Pages.TaskPages
{
	/// <summary>
	/// Interaction logic for TaskDataGridPage.xaml
	/// </summary>
	public partial class TaskDataGridPage : BaseDataGridPage
	{
		/// <summary>
		/// Relative page URI that other pages can navigate to; SelfUri also returns it.
		/// </summary>
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/TaskPages/TaskDataGridPage.xaml", UriKind.Relative);

		/// <summary>
		/// Log tag passed to every Log.d and Log.e call on this page.
		/// </summary>
		private const string TAG = "TaskDataGridPage";

		/// <summary>
		/// PageRecordType is set right after InitializeComponent, and the project command is
		/// created here so it already exists once the constructor returns.
		/// </summary>
		public TaskDataGridPage()
		{
			InitializeComponent();

			this.PageRecordType = BaseTable.RecordType.Task;

			ChangeProjectCommand = new FunctionCommand(() =>
			{
				OnChangeProject();
			});
		}

		/// <summary>
		/// Runs OnChangeProject, which applies a new project name to the selected task or tasks.
		/// </summary>
		public ICommand ChangeProjectCommand { get; set; }

		protected override Uri SelfUri => NAVIGATE_URI;

		protected override DataGrid DataGridControl => this.DataGridRecords;

		protected override TopBarControl TopBarControlFull => this.TopBarOptionControlFull;

		protected override TopBarControl TopBarControlPartial => this.TopBarOptionControl;

		protected override Uri NavigationUriListPage => TaskListPage.NAVIGATE_URI;

		protected override Uri EditPageUri => TaskEditPage.NAVIGATE_URI;

		protected override Uri ViewPageUri => TaskViewPage.NAVIGATE_URI;

		/// <summary>
		/// "autoid" is the same column that GetFields marks with IsIDField and that the
		/// import/export list maps as "Unique ID".
		/// </summary>
		protected override string IDField { get { return "autoid"; } }

		/// <summary>
		/// These owner column names are the ones LoadRecords passes to Users.AddUserFilterToQuery
		/// and the ones SetOwnersForRecord writes.
		/// </summary>
		protected override string UserField { get { return PARAMETER_USER_ID; } }
		protected override string MultiUserField { get { return PARAMETER_MULTIUSER_ID; } }
		/// <summary>
		/// ImportRecord fills this single-category column from the first entry of the multiCategory
		/// column when an import supplies only the list.
		/// </summary>
		protected override string CategoryField { get { return "clxcategory"; } }
		protected override string MultiCategoryField { get { return "multiCategory"; } }

		protected override string PageDisplayName { get { return App.GetString("DejaTasks"); } }

		protected override ExpandShrinkControl ExpandShrinkControl => ExpandShrinkButtons;

		/// <summary>
		/// Reads and writes go straight to Prefs.Tasks, so the chosen grid fields carry over
		/// between sessions.
		/// </summary>
		protected override string GridSelectedFields
		{
			get
			{
				return Prefs.Tasks.GridFieldList;
			}
			set
			{
				Prefs.Tasks.GridFieldList = value;
			}
		}

		protected override SearchListControl SearchControl => SearchListControl;

		protected override CategoryFilterButton CategoryFilterButton => CategoryFilterButtonControl;
		protected override string NoteField => PARAMETER_NOTE;

		/// <summary>
		/// The stored user and category filters are restored before base.OnLoaded runs, so the base
		/// load already sees them. A blank stored user filter leaves _UserFilterIds unchanged.
		/// </summary>
		protected override void OnLoaded()
		{
            if (!string.IsNullOrWhiteSpace(Prefs.Tasks.UserFilter))
            {
				// Load the tasks user filter
				_UserFilterIds = Prefs.Tasks.UserFilter;
			}
			CategoryFilterList = CategoryFilterPrefToList(Prefs.Tasks.CategoryFilter);

			base.OnLoaded();

			UpdatePriorityConverter("PriorityConverter",false);
		}

		/// <summary>
		/// Each fragment's arguments are appended right after its text, because the '?'
		/// placeholders are filled by position. Example: with private entries hidden and one
		/// category selected the filter becomes "(private=?) AND (&lt;category&gt;)" with args
		/// ["0", &lt;category args&gt;]; a search then wraps it again as "((private=?) AND
		/// (&lt;category&gt;)) AND (&lt;search&gt;)".
		/// </summary>
		protected override DataTable LoadRecords()
		{
			string sCategory, sSearch;
			string sExternalFilter = "";
			List<string> listArgs = new List<string>();
			List<string> listArgsTemp;

			// The private clause comes first, so its "0" is always the first argument when it
			// applies.
			if (App.CurrentApp.HidePrivateActive || App.CurrentApp.MaskPrivateActive)
            {
				// Don't show private tasks if we are hiding or masking private entries
				sExternalFilter = "private=?";
				listArgs.Add("0");
            }

			// The category clause is added only when the table returns a non-empty clause and a
			// non-null argument list; the And/Or multi-category mode is passed as a boolean.
			if (CategoryFilterList != null && CategoryFilterList.Count > 0)
			{
				// Add the category selections
				sCategory = App.DB.Tasks.GetSelectCategoryFilter("multiCategory", CategoryFilterList, out listArgsTemp, Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
				if (!String.IsNullOrEmpty(sCategory) && listArgsTemp != null)
				{
					if (sExternalFilter.Length > 0)
					{
						sExternalFilter = "(" + sExternalFilter + ") AND (";
					}
					else
					{
						sExternalFilter = sExternalFilter + "(";
					}
					sExternalFilter = sExternalFilter + sCategory + ")";
					listArgs.AddRange(listArgsTemp);
				}
			}

			// The limit stays 0 unless a search clause is added, and then SEARCH_LIMIT is used. A
			// search needs at least two characters, so a one-character search is ignored. When
			// category search is set to the selected categories and a filter is active, the search
			// is limited to those categories.
			int nSearchLimit = 0;
			// Add the search criteria
			if (!String.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
			{
				// Refer to temporary lists for adding the search values so we can maintain proper index order ourselves
				sSearch = Tasks.BuildSearchSelection(Prefs.Tasks.SearchField, SearchText, out listArgsTemp,
					Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory && CategoryFilterList?.Count > 0 ? CategoryFilterList.ToArray() : null
					);
				if (!string.IsNullOrEmpty(sSearch))
				{
					// Same wrapping as the category step: an existing filter is put in parentheses
					// and joined with AND.
					if (sExternalFilter != null && sExternalFilter.Length > 0)
					{ sExternalFilter = "(" + sExternalFilter + ") AND ("; } else { sExternalFilter = "("; }
					sExternalFilter = sExternalFilter + sSearch + ")";
					listArgs.AddRange(listArgsTemp);
					nSearchLimit = SEARCH_LIMIT;
				}
			}

            // The owner filter is added last and changes both the filter text and the argument
            // list by ref, only when the product supports multiple users and the preference
            // enables it.
            if (Product.IsMultiUserSupported && this.Prefs.App.MultiUserEnabled)
			{
				Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, "private", App.CurrentUserID, this.Prefs.App.MultiUserMultipleOwners, ref sExternalFilter, ref listArgs);
			}

			return App.DB.Tasks.GetRecords(Tasks.Fields.ALL_FIELDS, sExternalFilter, listArgs.ToArray(), null, null, nSearchLimit);
		}

		/// <summary>
		/// Built on first read and cached: the Alpha priority style uses AllAlpha, the other styles
		/// use All. The cached list stays as it is if the preference changes later while this page
		/// exists.
		/// </summary>
		public List<StatusOption> StatusOptions
		{
			get
			{
				if (_StatusOptions == null)
				{
					if (Prefs.Tasks.PriorityStyle == TasksPrefs.PriorityStyleOption.Alpha)
					{ _StatusOptions = StatusOption.AllAlpha; }
					else
					{ _StatusOptions = StatusOption.All; }
				}
				return _StatusOptions;
			}
		}
		private List<StatusOption> _StatusOptions = null;


		/// <summary>
		/// Alpha leaves the list null because in the Alpha style GetFields shows priority as a text
		/// column bound to priorityString. Basic uses the three-level list and Numeric the
		/// five-level list.
		/// </summary>
		public List<PriorityOption> PriorityOptions
		{
			get
			{
				if (_PriorityOptions == null)
				{
					switch (Prefs.Tasks.PriorityStyle)
					{
						case TasksPrefs.PriorityStyleOption.Alpha:
							break;

						case TasksPrefs.PriorityStyleOption.Basic:
							_PriorityOptions = PriorityOption.All3;
							break;

						case TasksPrefs.PriorityStyleOption.Numeric:
							_PriorityOptions = PriorityOption.All5;
							break;
					}
				}
				return _PriorityOptions;
			}
		}
		private List<PriorityOption> _PriorityOptions = null;

		/// <summary>
		/// modifiedHH is stamped only when there is something to save. Because Dictionary.Add
		/// throws when the key is already there, callers must not put modifiedHH in values
		/// themselves.
		/// </summary>
		protected override void SaveRecord(long lID, Dictionary<string, object> values)
        {
			if (values.Count > 0)
            {
				values.Add("modifiedHH", BaseTable.ToDateTime(DateTime.UtcNow));	// Times in the database are in UTC format
			}
			// An ID above zero means an existing record; zero or negative means a new one. The add
			// branch reports the new record's ID.
			if (lID > 0)
            {
				App.DB.Tasks.UpdateRecord(lID, values);
				OnRecordChanged(BaseTable.RecordType.Task, lID);
			}
            else
            {
				lID = App.DB.Tasks.AddRecord(values);
				OnRecordAdded(BaseTable.RecordType.Task, lID);
			}
		}
		/// <summary>
		/// The list is refreshed before the deleted notification is raised.
		/// </summary>
		protected override void OnDeleteRecord(long lID)
		{
			Log.d(TAG, "OnDeleteRecord(" + lID + ")");
			App.DB.Tasks.DeleteRecord(lID);
			RefreshList();
			OnRecordDeleted(BaseTable.RecordType.Task, lID);
		}
		/// <summary>
		/// Returns the subject of the record, or an empty string when the query returns no table or
		/// no row; the delete confirmation message uses it.
		/// </summary>
		protected override string GetRecordDisplayString(long lID)
		{
			string sRet = "";

			using (DataTable dtResult = App.DB.Tasks.GetRecord(lID))
            {
				if (dtResult != null)
				{
					DataRow rowRecord = dtResult.Rows.Count > 0 ? dtResult.Rows[0] : null;
					if (rowRecord != null)
					{
						sRet = (string)rowRecord[PARAMETER_SUBJECT];
					}
					rowRecord = null;
				}
			}
			return sRet;
		}
		/// <summary>
		/// All deletions share one transaction, and each notification is raised inside it before
		/// the commit. An empty list only begins and commits an empty transaction.
		/// </summary>
		protected override void OnDeleteRecords(List<long> listIds)
		{
			Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");

			App.DB.BeginTransaction();
			foreach (long id in listIds)
			{
				App.DB.Tasks.DeleteRecord(id);
				OnRecordDeleted(BaseTable.RecordType.Task, id);
			}
			App.DB.CommitTransaction();

		}

		/// <summary>
		/// Stores List as the last-used view for tasks before the base class swaps the view.
		/// </summary>
		protected override void OnGridListSwap(bool bAllowGridListSwapOnSizeChange, bool bLargerView = false)
        {
			App.Prefs.Tasks.LastListView = BasePrefs.LastListViewOption.List;
			base.OnGridListSwap(bAllowGridListSwapOnSizeChange, bLargerView);
        }

        /// <summary>
        /// Starts from the base fields, or from an empty list when the base returns null, then adds
        /// the task columns. The priority column depends on the style; a style outside the three
        /// handled cases adds no priority column.
        /// </summary>
        protected override List<FieldInfo> GetFields()
        {
			List<FieldInfo> listFields = base.GetFields();
			if (listFields == null)
			{
				listFields = new List<FieldInfo>();
			}

			// Priority field is based on the preference set for task priority style
			switch (Prefs.Tasks.PriorityStyle)
			{
				case TasksPrefs.PriorityStyleOption.Alpha:
					{
						listFields.Add(FieldInfo.FieldInfoText(App.GetString("Priority"), "priorityString"));
					}
					break;

				case TasksPrefs.PriorityStyleOption.Basic:
					{
						// Basic and Numeric use the same combo bound to "priority"; the string
						// "PriorityOptions" matches this page's property, which holds the list for
						// the style.
						listFields.Add(FieldInfo.FieldInfoCombo(App.GetString("Priority"), "priority", "PriorityOptions", "Value"));
					}
					break;

				case TasksPrefs.PriorityStyleOption.Numeric:
					{
						listFields.Add(FieldInfo.FieldInfoCombo(App.GetString("Priority"), "priority", "PriorityOptions", "Value"));
					}
					break;

				default:
					break;
			}
			listFields.Add(FieldInfo.FieldInfoText(App.GetString("Subject"), PARAMETER_SUBJECT));
			// The note column goes through StringLimitConverter with MaxNoteLength, which limits
			// the note text the grid displays.
			listFields.Add(FieldInfo.FieldInfoText(App.GetString("Note"), PARAMETER_NOTE, (IValueConverter)this.FindResource("StringLimitConverter"), MaxNoteLength, false));
			listFields.Add(FieldInfo.FieldInfoDate(App.GetString("StartDate"), "startDate2"));
			listFields.Add(FieldInfo.FieldInfoDate(App.GetString("DueDate"), "startTimestamp"));
			listFields.Add(FieldInfo.FieldInfoText(App.GetString("Location"), "location"));
			listFields.Add(FieldInfo.FieldInfoCheck(App.GetString("Complete"), "completed"));
			listFields.Add(FieldInfo.FieldInfoDateTime(App.GetString("Alarm"), "alarmDateTime"));
			// "StatusOptions" matches this page's property; TaskStatusConverter converts between
			// the stored status and the combo entry.
			listFields.Add(FieldInfo.FieldInfoCombo(App.GetString("Status"), "status", "StatusOptions", "StatusString", (IValueConverter)this.FindResource("TaskStatusConverter"), 1));
			listFields.Add(FieldInfo.FieldInfoNumber(App.GetString("PercentComplete"), "percentComplete", 0, 100));
			listFields.Add(FieldInfo.FieldInfoDateTime(App.GetString("Modified"), "modifiedHH"));
			listFields.Add(FieldInfo.FieldInfoDateTime(App.GetString("Created"), "createDate"));
			listFields.Add(FieldInfo.FieldInfoText(App.GetString("Category"), "multiCategory", (IValueConverter)this.FindResource("SemicolonListConverter")));
			listFields.Add(FieldInfo.FieldInfoCheck(App.GetString("Private"), "private"));
			listFields.Add(FieldInfo.FieldInfoText(App.GetString("Project"), "project"));
			// The recurrence column is built from two fields, rrule and startTimestamp, through a
			// multi-value converter.
			listFields.Add(FieldInfo.FieldInfoText(App.GetString("RecurrenceInfo"), "rrule", "startTimestamp", (IMultiValueConverter)this.FindResource("RRuleToDisplayConverter"), 1));
            listFields.Add(FieldInfo.FieldInfoText(App.GetString("Contacts"), "multiContactNames", (IValueConverter)this.FindResource("SemicolonListConverter")));
            // The unique ID column is flagged as the ID field, and the row-number column is added
            // after it.
            FieldInfo fieldAutoID = FieldInfo.FieldInfoText(App.GetString("UniqueID"), "autoid");
            fieldAutoID.IsIDField = true;
            listFields.Add(fieldAutoID);
            listFields.Add(FieldInfo.FieldInfoRowNumber());
            return listFields;
        }


        protected override string GetDeleteConfirmationMessage(long lID)
		{
			return App.GetString("DeleteConfirmationTask", GetRecordDisplayString(lID));
		}

		/// <summary>
		/// Only the count goes into the message, unlike the single-record message, which shows the
		/// subject.
		/// </summary>
		protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
        {
			return App.GetString("DeleteConfirmationTaskMultiple",listIDs.Count.ToString());
		}
		/// <summary>
		/// The converters are built once and shared by the entries below. Priority is exported as
		/// the priorityString text in the Alpha style and otherwise as a number through a
		/// PriorityConverter set to the current style with UseSymbol off. Category and contact
		/// lists go through the semicolon converter.
		/// </summary>
		protected override List<ImportExportHelper.FieldInfo> GetImportExportFieldList()
		{
			List<ImportExportHelper.FieldInfo> listResult = base.GetImportExportFieldList();

			if (listResult == null)
			{
				listResult = new List<ImportExportHelper.FieldInfo>();
			}

			QuaviRex.Converters.PriorityConverter converterPriority = new QuaviRex.Converters.PriorityConverter();
			converterPriority.PriorityStyle = this.Prefs.Tasks.PriorityStyle;
			converterPriority.UseSymbol = false;
			QuaviRex.Converters.SemicolonListConverter converterSemicolon = new QuaviRex.Converters.SemicolonListConverter();

			listResult.Add(new Helpers.ImportExportHelper.FieldInfo(PARAMETER_SUBJECT, Helpers.ImportExportHelper.FieldFormatType.String, "Subject"));
			listResult.Add(new Helpers.ImportExportHelper.FieldInfo(PARAMETER_NOTE, Helpers.ImportExportHelper.FieldFormatType.String, "Notes"));
			if (this.Prefs.Tasks.PriorityStyle == TasksPrefs.PriorityStyleOption.Alpha)
			{
				listResult.Add(new Helpers.ImportExportHelper.FieldInfo("priorityString", Helpers.ImportExportHelper.FieldFormatType.String, "Priority"));
			}
			else
			{
				listResult.Add(new Helpers.ImportExportHelper.FieldInfo("priority", Helpers.ImportExportHelper.FieldFormatType.Number, "Priority", converterPriority));
			}
			// "Due Date" maps to startTimestamp, the same column the grid shows as DueDate.
			listResult.Add(new Helpers.ImportExportHelper.FieldInfo("startTimestamp", Helpers.ImportExportHelper.FieldFormatType.DateNoonUtc, "Due Date"));
			listResult.Add(new Helpers.ImportExportHelper.FieldInfo("startDate2", Helpers.ImportExportHelper.FieldFormatType.DateNoonUtc, "Start Date"));
			listResult.Add(new Helpers.ImportExportHelper.FieldInfo("location", Helpers.ImportExportHelper.FieldFormatType.String, "Location"));
			listResult.Add(new Helpers.ImportExportHelper.FieldInfo("completed", Helpers.ImportExportHelper.FieldFormatType.TrueFalse, "Complete"));
			listResult.Add(new Helpers.ImportExportHelper.FieldInfo("alarmDateTime", Helpers.ImportExportHelper.FieldFormatType.DateTimeUtc, "AlarmTime"));
			listResult.Add(new Helpers.ImportExportHelper.FieldInfo("multiCategory", Helpers.ImportExportHelper.FieldFormatType.String, "Categories", converterSemicolon));
			listResult.Add(new Helpers.ImportExportHelper.FieldInfo("status", Helpers.ImportExportHelper.FieldFormatType.String, "Status"));
			listResult.Add(new Helpers.ImportExportHelper.FieldInfo("percentComplete", Helpers.ImportExportHelper.FieldFormatType.Number, "% Complete"));
			listResult.Add(new Helpers.ImportExportHelper.FieldInfo("private", Helpers.ImportExportHelper.FieldFormatType.TrueFalse, "Private"));
			listResult.Add(new Helpers.ImportExportHelper.FieldInfo("multiContactNames", Helpers.ImportExportHelper.FieldFormatType.String, "Contacts", converterSemicolon));
			listResult.Add(new Helpers.ImportExportHelper.FieldInfo("project", Helpers.ImportExportHelper.FieldFormatType.String, "Project"));
			listResult.Add(new Helpers.ImportExportHelper.FieldInfo("rrule", Helpers.ImportExportHelper.FieldFormatType.String, "RRule"));
			listResult.Add(new Helpers.ImportExportHelper.FieldInfo("recurrenceStartDate", Helpers.ImportExportHelper.FieldFormatType.DateTimeUtc, "RecurrenceStartDate"));
			listResult.Add(new Helpers.ImportExportHelper.FieldInfo("autoid", Helpers.ImportExportHelper.FieldFormatType.String, "Unique ID", null, new string[] { App.GetString("UniqueID") }, true, true));

			return listResult;
		}

		/// <summary>
		/// A null record returns false. When multiple users are enabled and owners default to the
		/// current user, a record that names no owner is given the current user.
		/// </summary>
		protected override bool ImportRecord(Dictionary<string, object> record)
		{
			if (record == null) { return false; }

			if (Prefs.App.MultiUserEnabled && Prefs.App.MultiUserDefaultOwnerToUser)
			{
				// Default the owner to the current user if we are using multiple users and the import value didn't specify a user
				if (!record.ContainsKey(PARAMETER_USER_ID))
				{
					record[PARAMETER_USER_ID] = App.CurrentUserID;
				}
			}

			// One timestamp is used both for modifiedHH and, when the record is added, for
			// createDate.
			DateTime dtNow = DateTime.Now;
			record["modifiedHH"] = BaseTable.ToDateTime(dtNow);

			// When only the category list is imported, the single-category column gets its first
			// entry.
			if (record.ContainsKey("multiCategory") && !record.ContainsKey("clxcategory"))
			{
				record["clxcategory"] = BaseTable.FirstInList(record["multiCategory"] as string);
			}

			// Resolve contacts from import (or add them if needed)
			string sMultiContactIds = record.ContainsKey("multiContactIds") ? record["multiContactIds"] as string : "";
            string sMultiContactNames = record.ContainsKey("multiContactNames") ? record["multiContactNames"] as string : "";
            // Contact names and IDs are resolved together; the result replaces both in the record.
            App.DB.ResolveContacts(sMultiContactNames,sMultiContactIds, out sMultiContactNames, out sMultiContactIds);
            record["multiContactIds"] = sMultiContactIds;
            record["multiContactNames"] = sMultiContactNames;

			// When a matching record exists its deleted flag is cleared, so a soft-deleted match
			// comes back. It is updated only when IsChanged reports a difference, and an unchanged
			// record still counts as a successful import. If UpdateRecord returns false, the code
			// falls through and adds the record as a new one.
			long? lExistingID = GetIDFromImportFields(record, true);
			if (lExistingID != null && lExistingID >= 0)
			{
				// This is already in the database, update it instead of adding it
				record["clxdeleted"] = 0L;
				if (App.DB.Tasks.IsChanged((long)lExistingID, record))
				{
					if (App.DB.Tasks.UpdateRecord((long)lExistingID, record))
					{ return true; }
				}
				else
				{
					// Unchanged, don't mark it modified and update it
					Log.d(TAG, "ImportRecord() Record not changed, ignoring");
					return true;
				}
			}

			// createDate is set only on the add path; success means AddRecord returned an ID above
			// zero.
			record["createDate"] = BaseTable.ToDateTime(dtNow);
			return (App.DB.Tasks.AddRecord(record) > 0);
		}

		/// <summary>
		/// Adds the two task search choices after any base options; their values are the
		/// SearchFieldOption enum cast to long, which OnSearchIDChanged casts back.
		/// </summary>
		public override List<BaseOption<long>> GetSearchOptions()
		{
			List<BaseOption<long>> listResult = base.GetSearchOptions();
			if (listResult == null)
			{
				listResult = new List<BaseOption<long>>();
			}
			listResult.Add(new BaseOption<long>(App.GetString("SearchSubject"),(long)TasksPrefs.SearchFieldOption.Subject));
			listResult.Add(new BaseOption<long>(App.GetString("SearchSubjectNotes"), (long)TasksPrefs.SearchFieldOption.SubjectNotes));
			return listResult;
		}

		protected override void OnSearchIDChanged()
		{
			// The preference is written only when the selection differs from the stored value.
			if (SelectedSearchID != (long)Prefs.Tasks.SearchField)
			{
				Prefs.Tasks.SearchField = (TasksPrefs.SearchFieldOption)SelectedSearchID;
			}
			base.OnSearchIDChanged();
		}

        /// <summary>
        /// The base handles the sort first, then the field and direction are stored in the task
        /// preferences.
        /// </summary>
        protected override void SaveSort(string sField, SortDirectionOption sortDirection)
        {
			base.SaveSort(sField, sortDirection);

			Prefs.Tasks.GridSortField = sField;
			Prefs.Tasks.GridSortDirection = sortDirection;
		}
        /// <summary>
        /// The stored task preferences overwrite whatever the base call returned, and the method
        /// always reports success.
        /// </summary>
        public override bool LoadSort(out string sField, out SortDirectionOption sortDirection)
        {
			base.LoadSort(out sField, out sortDirection);

			sField = Prefs.Tasks.GridSortField;
			sortDirection = Prefs.Tasks.GridSortDirection;
			return true;
		}

        /// <summary>
        /// The updated user filter is stored so OnLoaded can restore it next time.
        /// </summary>
        protected override void OnUserFilterIdsChanged()
        {
			base.OnUserFilterIdsChanged();

			Prefs.Tasks.UserFilter = UserFilterIds;
		}

        /// <summary>
        /// A stored selection is restored only on the first load, not on a refresh, when the stored
        /// ID is non-zero, the page is neither a picker nor floating, nothing is selected yet and
        /// no search text is set.
        /// </summary>
        protected override void OnRecordsLoaded()
        {
            base.OnRecordsLoaded();

            // On the first loading, and unless we are floating, we may select a stored record id
            if (!RefreshingList && Prefs.Tasks.ListLastRecordID != 0 && !IsPicker && DataGridControl.SelectedItem == null && !IsFloating && string.IsNullOrEmpty(SearchText))
            {
                DataGridControl.SelectedValue = Prefs.Tasks.ListLastRecordID;
                ScrollToSelectedIndex();
            }
        }

        /// <summary>
        /// The last record ID is stored under the same conditions OnRecordsLoaded uses to restore
        /// it, so a picker, a floating window or a search result never replaces it. Column widths
        /// are stored every time.
        /// </summary>
        public override void SaveGridPageInfo()
        {
            base.SaveGridPageInfo();

            if (!IsPicker && !IsFloating && string.IsNullOrEmpty(SearchText))
            {
                // When we are picking or floating (a separate window with it's own state)
                // then no need to store the last record id accessed
                Prefs.Tasks.ListLastRecordID = SelectedRecordID;
            }
            Prefs.Tasks.GridColumnWidths = ColumnWidthsToPreference(ColumnWidths);
        }

        /// <summary>
        /// Column widths are loaded from the task preferences after the base step runs.
        /// </summary>
        protected override void LoadFieldWidths()
        {
            base.LoadFieldWidths();

			ColumnWidths = PreferenceToColumnWidths(Prefs.Tasks.GridColumnWidths);
		}

        /// <summary>
        /// The updated category filter is stored so OnLoaded can restore it next time.
        /// </summary>
        protected override void OnCategoryFilterListChanged()
        {
			base.OnCategoryFilterListChanged();

			Prefs.Tasks.CategoryFilter = CategoryFilterListToPref(CategoryFilterList);
		}

        /// <summary>
        /// New records get the active category filter as their categories only when no default task
        /// category is set. Example: the filter ["Work", "-"] passes a normalized list holding just
        /// "Work".
        /// </summary>
        protected override PageParameters GetAddRecordParameters()
        {
            PageParameters result = base.GetAddRecordParameters();
			if (result == null) { result = new PageParameters(); }

			if (CategoryFilterList != null && CategoryFilterList.Count > 0 && Prefs.Tasks.DefaultCategory == "")
			{
				// pass the preset category(ies)
				List<string> listCategories = new List<string>(CategoryFilterList);
				if (listCategories != null && listCategories.Count > 0)
				{
					listCategories.Remove("-");    // Not usable for adding an entry
				}
				result[PARAMETER_CATEGORIES] = BaseTable.NormalizeList(listCategories);
			}
			return result;
        }

        #region Reporting

        protected override string ReportName
        {
			get
            {
				return App.GetString("TaskReport");
            }
        }

		/// <summary>
		/// Resolves contacts for task records through the shared helper, with the progress text key
		/// for tasks.
		/// </summary>
		protected override void OnResolveContacts(bool bAllContacts)
		{
			base.OnResolveContacts(bAllContacts);
			OnResolveContacts(App.DB.Tasks, "UpdatingTasksCount", bAllContacts);
		}


        #endregion

		/// <summary>
		/// The list is refreshed before the prompt shows how many records were restored.
		/// </summary>
		protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
		{
			base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);
			int nRestoreCount = App.DB.Tasks.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
			RefreshList();
			DialogPrompt.Show(App.GetString("RestoredXRecords", nRestoreCount.ToString()), DialogPrompt.PromptType.OK);
		}

		/// <summary>
		/// An empty owner list returns before the base call. Otherwise the first owner becomes the
		/// primary user, and all owners, each with Notify off, are encoded into the multi-user
		/// column. Example: owners [7, 3] give user ID 7 and a multi-user value holding both 7 and
		/// 3.
		/// </summary>
		protected override void SetOwnersForRecord(long lID, List<long> listOwnerIds)
		{
			if (listOwnerIds.Count==0)
            {
				return;
            }

			base.SetOwnersForRecord(lID, listOwnerIds);

			// Update this entry to use the first owner in the list
			List<MultiUserOwnerInfo> listOwners = new List<MultiUserOwnerInfo>();
			foreach (long userid in listOwnerIds)
			{
				MultiUserOwnerInfo owner = new MultiUserOwnerInfo();
				owner.UserID = userid;
				owner.Notify = false;
				listOwners.Add(owner);
			}
			Dictionary<string, object> values = new Dictionary<string, object>();
			values[PARAMETER_USER_ID] = listOwnerIds[0];
			values[PARAMETER_MULTIUSER_ID] = BaseTable.ToMultiUserID(listOwners);
			values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow);

			App.DB.Tasks.UpdateRecord(lID, values);
			OnRecordChanged(BaseTable.RecordType.Task, lID);
		}
		/// <summary>
		/// A multi-selection takes priority over the single SelectedRecordID. With nothing selected
		/// the list stays empty, the dialog still opens, and ChangeProject then logs an error and
		/// returns. The current project fills the dialog only when exactly one task is selected.
		/// </summary>
		private void OnChangeProject()
        {
			Log.d(TAG, "OnChangeProject()");
			List<long> listSelectedIds = new List<long>();
			if (SelectedRecordIDs != null && SelectedRecordIDs.Count > 0)
            {
				listSelectedIds.AddRange(SelectedRecordIDs);
            }
            else if (SelectedRecordID != 0)
            {
				listSelectedIds.Add(SelectedRecordID);
            }

			string sProjectName = null;
			if (listSelectedIds.Count==1)
            {
				// get the current project name for the single selection
				using (DataTable dt = App.DB.Tasks.GetRecord(listSelectedIds[0], new string[] { "project" }))
				{
					if (dt != null && dt.Rows.Count > 0)
					{
						sProjectName = dt.Rows[0]["project"] as string;
					}
				}
			}

			var result = DialogTextInput.Show(this.ParentWindow, App.GetString("Project"), sProjectName);
			if (result != null && result.Result)
            {
				ChangeProject(listSelectedIds,result.Data);
            }
        }
		/// <summary>
		/// The same values dictionary is reused for every ID, so each task gets the same project
		/// and the same modified time. Updates are committed in batches of 50: for 120 IDs the
		/// commits come after the 50th, the 100th and, at the end, the 120th update.
		/// </summary>
		private void ChangeProject(List<long> listIds, string sProjectName)
        {
			if (listIds==null || listIds.Count==0)
            {
				Log.e(TAG, "ChangeProject() failed, invalid id list");
				return;
            }
			Log.d(TAG, "ChangeProject(" + sProjectName + ") " + listIds.Count + " records");

			DateTime dtModified = DateTime.Now;
			Dictionary<string, object> values = new Dictionary<string, object>();
			values["project"] = sProjectName;
			values["modifiedHH"] = BaseTable.ToDateTime(dtModified);

			bool bTransaction = false;
			int nTransaction = 0;

			foreach (long lID in listIds)
			{
				if (!bTransaction)
				{
					App.DB.BeginTransaction();
					bTransaction = true;
					nTransaction = 0;
				}

				App.DB.Tasks.UpdateRecord(lID,values);
				OnRecordChanged(BaseTable.RecordType.Task, lID);
				nTransaction++;
				if (bTransaction && nTransaction>=50)
                {
					App.DB.CommitTransaction();
					bTransaction = false;
					nTransaction = 0;
				}
			}
			if (bTransaction)
            {
				App.DB.CommitTransaction();
			}
			// The list is reloaded only when a project column is present; otherwise the rows are
			// not reloaded.
			if (IsColumn("project"))
            {
				RefreshList();
			}

		}
    }
}
