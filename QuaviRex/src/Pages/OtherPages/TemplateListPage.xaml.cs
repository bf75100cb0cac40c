/*
 * Lists saved templates as a page or as a picker dialog, and creates, renames, deletes and updates
 * them. Show opens the page in a DialogWindow with a record type, a data string and picker flags.
 * LoadParameters copies the record type and data string into CurrentRecordType and ExistingData.
 * LoadRecords filters on that record type and on the grid-settings template type. A new template
 * stores ExistingData, the dialog's custom Update button writes it over the selected template, and
 * on an OK close Show passes the selected ID to the caller's handler.
 */
using System;
using QuaviRex.Database;
using QuaviRex.Helpers;
using QuaviRex.Controls;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using QuaviRex.Dialogs;
using System.Linq;

namespace QuaviRex.Pages.OtherPages
{
    public partial class TemplateListPage : BaseListPage
    {
		private const string			TAG = "TemplateListPage";

		public static readonly Uri		NAVIGATE_URI			= new Uri("/Pages/OtherPages/TemplateListPage.xaml", UriKind.Relative);

		/// <summary>
		/// These URIs are null, so creating and renaming go through the name prompt in AddRecord
		/// and OnEditRecord rather than by navigating to another page.
		/// </summary>
		protected override Uri			SelfUri					{ get { return NAVIGATE_URI; } }
		protected override Uri			ViewPageUri				{ get { return null; } }
		protected override Uri			EditPageUri				{ get { return null; } }
        protected override Uri			MiniListPageUri			{ get { return null; } }
		protected override Uri   		NavigationUriDataGridPage { get { return null; } }

		protected override ExpandShrinkControl ExpandShrinkControl	{ get { return ExpandShrinkButtons; } }
		protected override Grid			GridNoRecordsControl	{ get { return GridNoRecords; } }
		protected override string		PageDisplayName			{ get { return App.GetString("Templates"); } }

		protected override TopBarControl TopBarControlFull		{ get { return TopBarOptionControlFull; } }
		protected override TopBarControl TopBarControlPartial	{ get { return TopBarOptionControl; } }
		protected override ListView		ListControl				{ get { return ListViewRecords; } }
		protected override string		IDField					{ get { return Templates.Fields.ID; } }
		protected override string		UserField				{ get { return null; } }
		protected override string		MultiUserField			{ get { return null; } }
		protected override string		CategoryField			{ get { return null; } }
		protected override string		MultiCategoryField		{ get { return null; } }
		protected override Frame		ViewFrameControl		{ get { return RecordContentFrame; } }
		protected override Frame		ViewFrameControlList	{ get { return null; } }
		protected override GridSplitter	GridSplitterControl		{ get { return GridSplitterListRecord; } }
		protected override SearchListControl SearchControl		{ get { return SearchListControl; } }
		protected override CategoryFilterButton CategoryFilterButton { get { return CategoryFilterButtonControl; } }
		protected override Button		ButtonPrivateViewControl { get { return ButtonPrivateView; } }
		protected override Grid			GridPrivateViewControl { get { return GridPrivateView; } }
		protected override bool			LaunchListInSearchMode	{ get { return Prefs.Memos.LaunchListInSearchMode; } }

		protected override GridSplitter GridSplitterRightSideControl
		{
			get { return null; }
		}

		protected override bool			OpenViewOnSelection		{ get { return false; } }
		/// <summary>
		/// Name sorting is case-insensitive through SQLite's COLLATE NOCASE, and the two date sorts
		/// add the name column as a tie-breaker; with a direction of DESC the most-recent order
		/// reads "templates.modifiedHH DESC, " followed by the name column.
		/// </summary>
		private	string					SortOrderName			{ get { return Templates.Fields.NAME + " COLLATE NOCASE " + SelectedSortDirection; } }
		private string					SortOrderMostRecent		{ get { return "templates.modifiedHH " + SelectedSortDirection + ", " + Templates.Fields.NAME; } }
		private string					SortOrderCreateDate		{ get { return "templates.createDate " + SelectedSortDirection + ", " + Templates.Fields.NAME; } }

		/// <summary>
		/// Set only in LoadParameters; LoadRecords filters on it and AddRecord stores it as the new
		/// template's record type.
		/// </summary>
		private BaseTable.RecordType	CurrentRecordType		{ get; set; }
		/// <summary>
		/// The caller's data string, passed in by Show; AddRecord and OnUpdateWithCurrentData write
		/// it into the DATA column and skip it when blank.
		/// </summary>
		private string					ExistingData			{ get; set; }

		public TemplateListPage() : base()
		{
            InitializeComponent();

			MiniViewTitle = App.GetString("Templates");

			// AddRecord and OnEditRecord only set DBMonitorRefreshNextImmediately and never call
			// RefreshList, so they rely on this monitor to update the list after they write.
			AddDBTableMonitor("templates");
		}
		
		/// <summary>
		/// With bAllFields false, only the ID, the name column (read through PARAMETER_NAME) and
		/// the data column are selected.
		/// </summary>
		protected override DataTable LoadRecords(bool bAllFields = false)
		{
			string sGroupByField = null;
			List<string> fields = new List<string>();
			string sFilter = "";
			List<string> selectionArgs = new List<string>();
			int nLimit = 0;
			int nOffset = 0;

			if (bAllFields)
			{
				fields.AddRange(QuaviRex.Database.Templates.Fields.ALL_FIELDS);
			}
			else
			{
				fields.Add(Templates.Fields.ID);
				fields.Add(PARAMETER_NAME);
				fields.Add(Templates.Fields.DATA);
			}

			// Any sort ID other than 0 to 3 keeps this name sort, because the switch below has no
			// default case.
			SelectedSortField = SortOrderName;
            SelectedGroupConverter = null;
			SelectedGroupField = null;

			switch (SelectedSortByID)
			{
				// ID 0 passes a null sort field to GetRecords, so no sort order is given.
				case 0:
					SelectedSortField = null;
					break;
				case 1:
					SelectedSortField = SortOrderName;
					break;
				case 2:
					SelectedSortField = SortOrderMostRecent;
					break;
				case 3:
					SelectedSortField = SortOrderCreateDate;
					break;
			}

			// Only templates of the page's record type are listed; with RecordType.Unknown this
			// clause is skipped and every record type shows.
			if (CurrentRecordType != BaseTable.RecordType.Unknown)
			{
				if (sFilter.Length > 0)
				{
					sFilter = "(" + sFilter + ") AND ";
				}
				sFilter += "(" + Templates.Fields.RECORD_TYPE + "=?)";
				selectionArgs.Add(((long)CurrentRecordType).ToString());
			}

			// With a record type set, the filter becomes "((RECORD_TYPE=?)) AND
			// (TEMPLATE_TYPE=?)". selectionArgs is filled in the same order, first the record type
			// number and then the GridSettings number, so each argument lines up with its
			// placeholder.
			if (sFilter.Length > 0)
			{
				sFilter = "(" + sFilter + ") AND ";
			}
			sFilter += "(" + Templates.Fields.TEMPLATE_TYPE + "=?)";
			selectionArgs.Add(((long)Templates.TemplateType.GridSettings).ToString());

            AddSortFieldToFieldList(fields, SortDataField);

            return App.DB.Templates.GetRecords(fields.ToArray(), sFilter, selectionArgs.ToArray(), SelectedSortField, sGroupByField, nLimit, nOffset);
		}

		/// <summary>
		/// Returns an empty string when the ID has no record, and otherwise the row's name column;
		/// the delete confirmation message uses it.
		/// </summary>
		protected override string GetRecordDisplayString(long lID)
		{
            string sRecordDisplayString = "";
			using (DataTable record = App.DB.Templates.GetRecord(lID))
			{
				if (record != null)
				{
					DataRow row = (record.Rows.Count > 0 ? record.Rows[0] : null);
					if (row != null)
					{
                        sRecordDisplayString = (string)row[PARAMETER_NAME];
					}
					row = null;
				}
			}
            return sRecordDisplayString;
		}

		protected override void OnLoaded()
		{
			// These are set before base.OnLoaded runs, so the base load already works with the
			// saved template sort and direction.
			SelectedSortByID			= (int)Prefs.Templates.SortBy;
			SelectedGroupByID			= 0;
			SelectedSortDirection		= QuaviRex.Prefs.BasePrefs.ToSortDirection(Prefs.Templates.SortDirection);
			CategoryFilterList			= null;
			base.OnLoaded();
            // Only in dialog mode does the custom Update button exist, so only then is its click
            // handler hooked to OnUpdateWithCurrentData.
            if (ParentWindow is DialogWindow)
            {
                (ParentWindow as DialogWindow).CustomClicked += delegate(object sender, RoutedEventArgs e) { OnUpdateWithCurrentData(); };
            }
		}

        protected override void OnDeleteRecord(long lID)
        {
            base.OnDeleteRecord(lID);

			Log.d(TAG, "OnDeleteRecord(" + lID.ToString() + ")");
            // The row is deleted before the list refresh and before OnRecordDeleted, so both of
            // these see the record as already gone.
            App.DB.Templates.DeleteRecord(lID);
            RefreshList();
            OnRecordDeleted(BaseTable.RecordType.Template, lID);
        }

        protected override void OnDeleteRecords(List<long> listIds)
        {
            base.OnDeleteRecords(listIds);

			Log.d(TAG, "OnDeleteRecords(" + listIds.Count.ToString() + " records)");
			// All deletes run in one transaction, and each one notifies OnRecordDeleted. The list
			// refreshes once, after the commit, instead of once per record.
			App.DB.BeginTransaction();
            foreach (long lID in listIds)
            {
                App.DB.Templates.DeleteRecord(lID);
                OnRecordDeleted(BaseTable.RecordType.Template, lID);
            }
			App.DB.CommitTransaction();
			RefreshList();
        }

		#region - Events - Events -
		
		private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// In picker mode a double-click closes the dialog; Show reads SelectedRecordID
			// afterwards, and only when dialog.Result is true.
			if (IsDialog)
			{
				ParentWindow.Close();
			}
			else
			{
				Base_ListViewItem_MouseDoubleClick(sender, e);
			}
		}

		private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
            Base_ListViewItem_PreviewMouseLeftButtonDown(sender, e);
        }

		#endregion

		protected override void UpdateSearchingFieldText()
        {
            base.UpdateSearchingFieldText();
            SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchSubjectNotes"), null, null);
        }

        protected override string GetDeleteConfirmationMessage(long lID)
        {
            return App.GetString("DeleteConfirmationTemplate", GetRecordDisplayString(lID), null, null);
        }

        protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
        {
            // The multiple-delete prompt shows only the count, not the names.
            return App.GetString("DeleteConfirmationTemplateMultiple", listIDs.Count.ToString(), null, null);
        }

		public override List<QuaviRex.Options.SortByOption> GetSortByOptions()
		{
			List<QuaviRex.Options.SortByOption> listSortByOptions = base.GetSortByOptions();
			// The base list may be null, so a new list is made before the three template options
			// are added.
			if (listSortByOptions == null)
			{
				listSortByOptions = new List<QuaviRex.Options.SortByOption>();
			}
			// LoadRecords switches on SelectedSortByID by number (1 name, 2 most recent, 3 create
			// date), so these enum values must match those cases.
			listSortByOptions.Add(new QuaviRex.Options.SortByOption((int)QuaviRex.Prefs.TemplatePrefs.SortByOption.Name, App.GetString("Name")));
            listSortByOptions.Add(new QuaviRex.Options.SortByOption((int)QuaviRex.Prefs.TemplatePrefs.SortByOption.MostRecent, App.GetString("MostRecent")));
            listSortByOptions.Add(new QuaviRex.Options.SortByOption((int)QuaviRex.Prefs.TemplatePrefs.SortByOption.CreateDate, App.GetString("CreateDate")));
            return listSortByOptions;
		}

		protected override void OnSelectedSortDirectionChanged()
		{
			base.OnSelectedSortDirectionChanged();
			// The direction is saved to preferences at each change; OnLoaded turns it back into
			// SelectedSortDirection through the other ToSortDirection overload.
			Prefs.Templates.SortDirection = QuaviRex.Prefs.BasePrefs.ToSortDirection(SelectedSortDirection);
		}

		protected override void LoadParameters()
		{
			base.LoadParameters();

			if (Parameters != null)
			{
                // Each key is read only when it is present, so a missing key leaves the earlier
                // value in place.
                if (Parameters.Contains(PARAMETER_RECORD_TYPE))
				{
                    CurrentRecordType = (BaseTable.RecordType)Parameters.GetLong(PARAMETER_RECORD_TYPE, 0);
				}
                if (Parameters.Contains(PARAMETER_DATA_STRING))
				{
                    ExistingData = Parameters.GetString(PARAMETER_DATA_STRING, null);
				}
			}
		}

		protected override void AddTopBarOptions(TopBarHelper topBarHelper)
		{
			topBarHelper.Add(TopBarHelper.TOPBAR_ID_ADD);
			topBarHelper.Add(TopBarHelper.TOPBAR_ID_SEARCH);
			topBarHelper.Add(TopBarHelper.TOPBAR_ID_DELETE);

			// SortByOptions is stored on the page as well as passed to the top bar, together with
			// the current SelectedSortByID.
			SortByOptions = GetSortByOptions();
			topBarHelper.AddSortBy(SortByOptions, SelectedSortByID);
		}

		protected override void AddRecord(Uri uri, string sTitle)
		{
            // The uri and title arguments are not used; the user is asked for a name, and a null
            // or cancelled result adds nothing.
            DialogTextInput.DialogTextInputResult result = DialogTextInput.Show(ParentWindow, App.GetString("Name"), null);

            if (result != null && result.Result)
            {
                DateTime dtNow = DateTime.Now;

                Dictionary<string, object> templateValues = new Dictionary<string, object>();

                templateValues[Templates.Fields.NAME]			= result.Data;
                templateValues[Templates.Fields.MODIFIED_HH]		= BaseTable.ToDateTime(dtNow);
                templateValues[Templates.Fields.CREATEDATE]		= BaseTable.ToDateTime(dtNow);
                templateValues[Templates.Fields.RECORD_TYPE]	= (long)CurrentRecordType;
                templateValues[Templates.Fields.TEMPLATE_TYPE]	= (long)BaseTable.RecordType.Unknown;
				// The DATA column is written only when the caller passed non-blank data, so a
				// template made from the plain page has no data value set.
				if (String.IsNullOrWhiteSpace(ExistingData) == false)
				{
					templateValues[Templates.Fields.DATA]		= ExistingData;
				}

				// Set before the insert so that the table monitor's refresh for this write happens
				// at once.
				DBMonitorRefreshNextImmediately = true;

                App.DB.Templates.AddRecord(templateValues);
            }
		}

        /// <summary>
        /// Only the name and modification time change, and the data is left as it is. The prompt is
        /// filled from the loaded row, and starts empty when the ID is not among the loaded rows.
        /// </summary>
        protected override void OnEditRecord(long lID, long lID2, Uri uriEditPage, PageParameters parametersExtra, string sTitle)
        {
			string sExistingData = null;
			DataRow row = GetRecordRowByID(lID);
			if (row != null)
			{
				sExistingData = row[PARAMETER_NAME] as string;
			}

            DialogTextInput.DialogTextInputResult result = DialogTextInput.Show(ParentWindow, App.GetString("Name"), sExistingData);

            if (result != null && result.Result)
            {
                DateTime dtNow = DateTime.Now;

                Dictionary<string, object> templateValues = new Dictionary<string, object>();

                templateValues[Templates.Fields.NAME]			= result.Data;
                templateValues[Templates.Fields.MODIFIED_HH]		= BaseTable.ToDateTime(dtNow);

				DBMonitorRefreshNextImmediately = true;

                App.DB.Templates.UpdateRecord(lID, templateValues);
            }
        }

		/// <summary>
		/// Writes ExistingData over the selected template's DATA and updates its modification time.
		/// Nothing happens when no record is selected (a negative ID) or when ExistingData is
		/// blank.
		/// </summary>
		private void OnUpdateWithCurrentData()
		{
			Log.d(TAG, "OnUpdateWithCurrentData()");
			long lSelectedID = SelectedRecordID;
			if (lSelectedID >= 0)
			{
				if (String.IsNullOrWhiteSpace(ExistingData) == false)
				{
					DateTime dtNow = DateTime.Now;

					Dictionary<string, object> templateValues = new Dictionary<string, object>();

					templateValues[Templates.Fields.DATA]		= ExistingData;
					templateValues[Templates.Fields.MODIFIED_HH]	= BaseTable.ToDateTime(dtNow);

					App.DB.Templates.UpdateRecord(lSelectedID, templateValues);
				}
			}
		}

		public static void Show(Window parent, BaseTable.RecordType recordType, string sData, BasePage.RecordIDHandler resultHandler)
		{
			Log.d(TAG, "Show()");

			// Template and Unknown are refused, with only a log entry: the page needs a real
			// record type to filter and tag templates.
			if (recordType == BaseTable.RecordType.Template || recordType == BaseTable.RecordType.Unknown)
			{
				Log.e(TAG, "Show() Should specify a template of appropriate record type");
				return;
			}

			DialogWindow dialog = null;
			Uri uriPage = NAVIGATE_URI;
            PageParameters parameters = new PageParameters();
            Size size = GetFloatDefaultSizeStatic();
            SizeToContent sizeToContent = SizeToContent.Manual;
            string sSizer		= uriPage.ToString();

			// LoadParameters reads PARAMETER_RECORD_TYPE and PARAMETER_DATA_STRING from these; the
			// data key is left out when sData is blank, so ExistingData stays unset.
			parameters[PARAMETER_RECORD_TYPE]	= (long)recordType;
            parameters[PARAMETER_IS_DIALOG]		= true;
			if (String.IsNullOrWhiteSpace(sData) == false)
			{
				parameters[PARAMETER_DATA_STRING]	= sData;
			}
			parameters[PARAMETER_PICKER]		= 1L;

            dialog = new DialogWindow(
					uriPage,
                    App.GetString("Templates"),
                    parameters,
                    sizeToContent,
                    size,
                    sSizer);

			if (parent != null)
			{
				dialog.Owner = parent;
			}
            dialog.CenterWindowIfNearEdge = true;
			dialog.HideTitleBarOnDeactivate = false;
			
			// OK and Cancel, plus a custom button labelled Update that OnLoaded wires to
			// OnUpdateWithCurrentData.
			dialog.BottomBar = DialogWindow.BottomBarMode.OKCancelCustom;
			dialog.CustomButtonText = App.GetString("Update");

            // ShowDialog blocks until the window closes. After that the page instance is reached
            // through PageDialog to read the last selection.
            dialog.ShowDialog();
			if (dialog.Result)
			{
				long lTemplateID = (dialog.PageDialog as TemplateListPage).SelectedRecordID;
				if (resultHandler != null)
				{
					// The handler receives a null sender and the selected template ID, which is
					// passed even if it is negative.
					resultHandler.Invoke(null, new BasePage.RecordIDArgs(lTemplateID));
				}
			}
		}
	}
}
