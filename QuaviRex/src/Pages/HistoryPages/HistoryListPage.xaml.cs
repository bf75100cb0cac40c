/*
 * Lists history records and keeps the user's list settings. LoadRecords turns the chosen grouping,
 * sort, category filter, private hiding, search text, contact restriction, user filter and paging
 * offsets into one parameterized query against App.DB.Histories. The sort, group, direction,
 * search field, category and user filter choices are written back to Prefs.Histories, with
 * separate sort, group and direction values for mini mode, and OnLoaded reads them back. Delete,
 * category, owner, copy and restore actions act on records by ID, and the follow-up commands open
 * modal edit dialogs filled from the selected history. A contact ID passed as a page parameter
 * limits the list to that contact's histories, and RefreshList then makes sure a
 * contact-to-history cache is built first.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using QuaviRex.Options;
using QuaviRex.Prefs;
using QuaviRex.Database;
using QuaviRex.Helpers;
using System.ComponentModel;
using QuaviRex.Extensions;
using System.Linq;
using QuaviRex.Controls;
using QuaviRex.Dialogs;

namespace QuaviRex.Pages.HistoryPages
{
	/// <summary>
	/// Interaction logic for HistoryListPage.xaml
	/// </summary>
	public partial class HistoryListPage : BaseListPage
	{
		/// <summary>
		/// Tag passed to Log.d and Log.e so this page's log lines can be told apart.
		/// </summary>
		private const string TAG = "HistoryListPage";

		/// <summary>
		/// Relative URI that other pages use to navigate here; SelfUri returns the same value.
		/// </summary>
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/HistoryPages/HistoryListPage.xaml", UriKind.Relative);

		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		protected override Uri ViewPageUri { get { return HistoryViewPage.NAVIGATE_URI; } }
		protected override Uri EditPageUri { get { return HistoryEditPage.NAVIGATE_URI; } }
		protected override Uri MiniListPageUri { get { return null; } }
		protected override Uri NavigationUriDataGridPage { get { return HistoryDataGridPage.NAVIGATE_URI; } }

		/// <summary>
		/// These overrides hand the controls named in the XAML to the base list page; the ones
		/// returning null give it no control or page for that slot.
		/// </summary>
		protected override ExpandShrinkControl ExpandShrinkControl { get { return ExpandShrinkButtons; } }
		protected override Grid GridNoRecordsControl { get { return GridNoRecords; } }

		protected override string PageDisplayName { get { return App.GetString("DejaHistory"); } }
		protected override TopBarControl TopBarControlFull { get { return TopBarOptionControlFull; } }
		protected override TopBarControl TopBarControlPartial { get { return TopBarOptionControl; } }
		protected override ListView ListControl { get { return ListViewRecords; } }
		/// <summary>
		/// Column names the base class uses for the record key, the owner, the extra owners and the
		/// categories.
		/// </summary>
		protected override string IDField { get { return "_id"; } }
		protected override string UserField { get { return PARAMETER_USER_ID; } }
		protected override string MultiUserField { get { return PARAMETER_MULTIUSER_ID; } }
		protected override string CategoryField { get { return "category"; } }
		protected override string MultiCategoryField { get { return "multiCategory"; } }
		protected override Frame ViewFrameControl { get { return RecordContentFrame; } }
		protected override Frame ViewFrameControlList { get { return null; } }
		protected override GridSplitter GridSplitterControl { get { return GridSplitterListRecord; } }
		protected override SearchListControl SearchControl { get { return SearchListControl; } }
		protected override CategoryFilterButton CategoryFilterButton { get { return CategoryFilterButtonControl; } }
		protected override Button ButtonPrivateViewControl { get { return ButtonPrivateView; } }
		protected override Grid GridPrivateViewControl { get { return GridPrivateView; } }
		protected override bool LaunchListInSearchMode { get { return Prefs.Histories.LaunchListInSearchMode; } }
		protected override GridSplitter GridSplitterRightSideControl { get { return null; } }

		/// <summary>
		/// ORDER BY fragments for the sort choices. The subject terms use SQLite's COLLATE NOCASE,
		/// which compares ASCII letters without regard to case, and the timeStamp terms take
		/// SelectedSortDirectionOpposite instead of SelectedSortDirection.
		/// </summary>
		private string SortOrderSubject { get { return "subject COLLATE NOCASE " + SelectedSortDirection + ", " + GetSortTimeFieldUnsetAtEnd("timeStamp") + " " + SelectedSortDirectionOpposite; } }
		/// <summary>
		/// The trailing subject term has no direction, so SQL sorts it ascending whatever direction
		/// is selected.
		/// </summary>
		private string SortOrderDate	{ get { return GetSortTimeFieldUnsetAtEnd("timeStamp") + " " + SelectedSortDirectionOpposite + ", subject COLLATE NOCASE"; } }
		private string SortOrderCategory { get { return "category COLLATE NOCASE " + SelectedSortDirection + ", subject COLLATE NOCASE " + SelectedSortDirection + ", " + GetSortTimeFieldUnsetAtEnd("timeStamp"); } }
		/// <summary>
		/// The table-qualified column names keep these terms unambiguous if a table joined in by
		/// LoadRecords has a column with the same name.
		/// </summary>
		private string SortOrderMostRecent { get { return "history.modifiedHH " + SelectedSortDirectionOpposite + ", subject COLLATE NOCASE " + SelectedSortDirection + ", " + GetSortTimeFieldUnsetAtEnd("timeStamp"); } }
		private string SortOrderCreateDate { get { return "history.createDate " + SelectedSortDirectionOpposite + ", subject COLLATE NOCASE " + SelectedSortDirection + ", " + GetSortTimeFieldUnsetAtEnd("timeStamp"); } }

		/// <summary>
		/// -1 means no contact is selected and every history is eligible; LoadParameters sets a
		/// real ID when the page is opened for one contact.
		/// </summary>
		private long _SelectedContactID = -1;
		private long SelectedContactID
		{
			get { return _SelectedContactID; }
			set
			{
				// Any assignment, even of the same value, resets paging so the next partial load
				// replaces the list rather than appending to it, and scrolls back to the top.
				_SelectedContactID = value;

				HighestOffset = 0;
				LastOffset = 0;
				ClearPartialListNextLoad = true;

				ListControl.ScrollToTop();
			}
		}

		/// <summary>
		/// Follow-up commands; the constructor builds them, and each acts on SelectedRecordID at
		/// the moment it runs.
		/// </summary>
		public ICommand CreateFollowupEvent { get; set; }
		public ICommand CreateFollowupTask { get; set; }
		public ICommand CreateFollowupCall { get; set; }
		public ICommand CreateFollowupDeal { get; set; }

		public override string MRUSearch { get { return Prefs.Histories.MRUSearch; } set { Prefs.Histories.MRUSearch = value; } }

		protected override int Limit
		{
			get
			{
				// Mini mode loads at most 20 records at a time; every other mode keeps the base
				// limit.
				if(IsMiniMode)
				{
					return 20;
				}

				return base.Limit;
			}
		}

		public HistoryListPage()
		{
			// Has to run before FindResource below, because the named resources and controls come
			// from the XAML it loads.
			InitializeComponent();

			MiniViewTitle = App.GetString("History");
			PrivateDataTemplteSelector = (DataTemplateSelector)FindResource("MaskPrivateDataTemplateSelector");
			PrivateField = "private";
			PageRecordType = BaseTable.RecordType.History;
			// Registers the history table with the base page's database monitor.
			AddDBTableMonitor("history");

			// The lambdas read SelectedRecordID when the command runs, not when it is built.
			CreateFollowupEvent = new FunctionCommand(() =>
			{
				OnCreateFollowupEvent(SelectedRecordID);
			});

			CreateFollowupTask = new FunctionCommand(() =>
			{
				OnCreateFollowupTask(SelectedRecordID);
			});

			CreateFollowupCall = new FunctionCommand(() =>
			{
				OnCreateFollowupCall(SelectedRecordID);
			});

			CreateFollowupDeal = new FunctionCommand(() =>
			{
				OnCreateFollowupDeal(SelectedRecordID);
			});
		}

		/// <summary>
		/// The WHERE text builds up in search, with ? placeholders whose values go into args in the
		/// same order. Each new clause wraps the text so far in parentheses and joins it with AND,
		/// so clauses and their args must always be added together and in step. loadLimit and
		/// loadOffset stay 0 unless a search or partial loading sets them.
		/// </summary>
		protected override DataTable LoadRecords(bool bAllFields = false)
		{
			string joinQuery = null;
			List<string> fields = new List<string>();

			string search = "";
			List<string> args = new List<string>();

			bool bJoinCategory = false;
			bool bJoinContact = false;

			int loadLimit = 0;
			int loadOffset = 0;

			// Full loads take every column, while list loads take only the summary columns, with
			// the note passed through NotelineField with a length of 100.
			if(bAllFields)
			{
				fields.AddRange(Histories.Fields.ALL_FIELDS);
			}
			else
			{
				fields.Add("_id");
				fields.Add("category");
				fields.Add("multiCategory");
				fields.Add(PARAMETER_SUBJECT);
				fields.Add("timeStamp");
				fields.Add("type");
				fields.Add("result");
				fields.Add("location");
				fields.Add(BaseTable.NotelineField(PARAMETER_NOTE, 100));
				fields.Add("private");
				fields.Add(PARAMETER_USER_ID);
				fields.Add(PARAMETER_MULTIUSER_ID);
			}

			// Grouping is set up only when the list is not limited to one contact; otherwise the
			// group fields keep whatever values they already had.
			if(SelectedContactID == -1)
			{
				// Cleared here so that only the contact and date cases leave a single-value
				// converter set.
				SelectedGroupConverter = null;

				switch(SelectedGroupByID)
				{
				case 0: SelectedGroupField = null;
					break;

				case 1: SelectedGroupField = "location";
					break;

				// The category and contact groupings join another table, add its column under the
				// alias that the group field names, and set a flag so the join-aware sort helper
				// is used below.
				case 2: SelectedGroupField = App.DB.Histories.FieldCategoryJoined;
					joinQuery = App.DB.Histories.GetJoinCategory();
					fields.Add("categories.clxcategory AS " + App.DB.Histories.FieldCategoryJoined);
					bJoinCategory = true;
					break;

				case 3: SelectedGroupField = App.DB.Histories.FieldContactsJoined;
					joinQuery = App.DB.Histories.GetJoinContacts();
					fields.Add("contacts.displayText AS " + App.DB.Histories.FieldContactsJoined);
					bJoinContact = true;
					SelectedGroupConverter = (IValueConverter)FindResource("BlankToNoContactsConverter");
					break;

				case 4: SelectedGroupField = "timeStamp";
					SelectedGroupConverter = (IValueConverter)FindResource("DateOnlyConverterGroupHeader");
					break;

				// The type grouping uses two fields, which HistoryTypeConverter combines into one
				// header.
				case 5: SelectedGroupField = "type";
					SelectedGroupField2 = "result";
					SelectedGroupConverterMulti = (IMultiValueConverter)FindResource("HistoryTypeConverter");
					break;
				}
			}

			switch(SelectedSortByID)
			{
			// Sort choice 0 leaves SelectedSortField null, so no explicit sort order is built
			// here.
			case 0: SelectedSortField = null;
				break;

			case 1: SelectedSortField = SortOrderSubject;
				break;

			case 2: SelectedSortField = SortOrderDate;
				break;

			case 3: SelectedSortField = SortOrderCategory;
				break;

			case 4: SelectedSortField = SortOrderMostRecent;
				break;

			case 5: SelectedSortField = SortOrderCreateDate;
				break;
			}

			// With a join, the table's helper builds the sort from the field and direction;
			// without one, AddGroupByToSort works the group field into the sort.
			if(bJoinCategory)
			{
				SelectedSortField = App.DB.Histories.GetJoinCategorySort(SelectedSortField, SelectedSortDirection);
			}
			else if(bJoinContact)
			{
				SelectedSortField = App.DB.Histories.GetJoinContactsSort(SelectedSortField, SelectedSortDirection);
			}
			else
			{
				SelectedSortField = BaseTable.AddGroupByToSort(SelectedSortField, SelectedGroupField);
			}

			// The category filter is added here only when UseSearchInQuery is false. The And mode
			// flag is passed as true when the preference is MultiCategoryModeOption.And.
			if(!UseSearchInQuery && CategoryFilterList != null && CategoryFilterList.Count > 0)
			{
				string searchCategory = null;
				List<string> argsCategory = null;

				searchCategory = App.DB.Histories.GetSelectCategoryFilter("multiCategory", CategoryFilterList, out argsCategory, Prefs.Categories.MultiCategoryMode == QuaviRex.Prefs.CategoryPrefs.MultiCategoryModeOption.And);

				if(!string.IsNullOrEmpty(searchCategory) && argsCategory != null)
				{
					// search is still empty at this point, so in practice the result is "(" + the
					// category clause + ")".
					if(search.Length > 0)
					{
						search = "(" + search + ") AND (";
					}
					else
					{
						search += "(";
					}

					search += searchCategory + ")";
					args.AddRange(argsCategory);
				}
			}

			// Adds history.private=? with the argument "0" so private rows drop out while hiding
			// is active.
			if(App.CurrentApp.HidePrivateActive)
			{
				if(search.Length > 0)
				{
					search = "(" + search + ") AND ";
				}

				search += "(history.private=?)";
				args.Add("0");
			}

			if(SelectedContactID == -1 && SelectedGroupByID == (long)HistoryPrefs.GroupByOption.Date)
			{
				// Puts records with no time first in ascending order by putting them last. For
				// timeStamp null or 0, ifnull(nullif(...)) gives long.MaxValue and max picks it;
				// for timeStamp 5 both arguments are 5, so the key is 5. Rows without a time
				// therefore sort after all dated rows.
				SelectedSortField = "max(ifnull(timeStamp,0),ifnull(nullif(timeStamp,0)," + long.MaxValue + ")) ASC, " + SelectedSortField;
			}

			// Search text of a single character is ignored. Categories are passed to the search
			// builder only when the CategorySearch preference is SelectedCategory and a filter is
			// set.
			if(!string.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
			{
				string searchSearch = null;
				List<string> argsSearch = null;

				string[] categoryFilter = Prefs.Categories.CategorySearch == QuaviRex.Prefs.CategoryPrefs.CategorySearchOption.SelectedCategory && CategoryFilterList != null && CategoryFilterList.Count > 0 ? CategoryFilterList.ToArray() : null;

				searchSearch = Histories.BuildSearchSelection(Prefs.Histories.SearchField, SearchText, out argsSearch, categoryFilter);

				if(!string.IsNullOrEmpty(searchSearch))
				{
					if(search != null && search.Length > 0)
					{
						search = "(" + search + ") AND (";
					}
					else
					{
						search = "(";
					}

					search += searchSearch + ")";
					args.AddRange(argsSearch);

					// Caps a search load at SEARCH_LIMIT; the partial-loading step below can
					// overwrite this limit when its own conditions hold.
					loadLimit = SEARCH_LIMIT;
				}
			}

			// Adds the sort column to the selected fields; the category join uses
			// SortDataFieldSkip1 rather than SortDataField.
			AddSortFieldToFieldList(fields, bJoinCategory ? SortDataFieldSkip1 : SortDataField);

			if(SelectedContactID != -1)
			{
				// The contact's history IDs are written into the SQL as numbers, so no args are
				// added. For example, IDs 4 and 9 give "_id IN (4, 9)".
				List<long> histIds = App.DB.Histories.GetHistoryIdsByContact(SelectedContactID);
				if(histIds != null && histIds.Count > 0)
				{
					string lookup = "";

					foreach(long hl in histIds)
					{
						if(lookup.Length > 0)
						{
							lookup += ", ";
						}
						lookup += hl.ToString();
					}

					lookup = "_id IN (" + lookup + ")";

					if(!string.IsNullOrEmpty(search))
					{
						search = "(" + search + ") AND " + lookup;
					}
					else
					{
						search += lookup;
					}
				}
				else
				{
					// If the contact has no histories, or the lookup gives null, the clause _id=?
					// with "0" still limits the list, so only a record whose _id is 0 could match.
					string lookup = "_id=?";

					if(!string.IsNullOrEmpty(search))
					{
						search = "(" + search + ") AND " + lookup;
					}
					else
					{
						search = lookup;
					}
					args.Add("0");
				}
			}

			if(Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
			{
				// The user filter helper can change both the WHERE text and its args, so it is
				// given both by ref.
				Database.Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref search, ref args);
			}

			// Partial loading sets the limit and offset only for plain list loads, not for
			// in-query searches or reports.
			if(UsePartialListLoading && !UseSearchInQuery && !IsReport)
			{
				CalculateLoadRecordOffsets(out loadLimit, out loadOffset);
			}

			return App.DB.Histories.GetRecords(fields.ToArray(), search, args.ToArray(), SelectedSortField, joinQuery, loadLimit, loadOffset);
		}

		/// <summary>
		/// Returns the value in column 9 of the full record, so this depends on the column order
		/// that GetRecord returns. It returns "" when the record isn't found.
		/// </summary>
		protected override string GetRecordDisplayString(long lID)
		{
			string text = "";
			using(DataTable table = App.DB.Histories.GetRecord(lID))
			{
				DataRow row = (table != null && table.Rows.Count > 0 ? table.Rows[0] : null);
				if(row != null)
				{
					text = (string)row[9];
				}
			}
			return text;
		}

		protected override void OnDeleteRecord(long lID)
		{
			base.OnDeleteRecord(lID);
			Log.d(TAG, "OnDeleteRecord(" + lID + ")");

			App.DB.Histories.DeleteRecord(lID);

			// Clears the remembered selection so that OnRecordsLoaded doesn't try to select the
			// deleted record again.
			Prefs.Histories.ListLastRecordID = 0;

			RefreshList();

			OnRecordDeleted(BaseTable.RecordType.History, lID);
		}

		/// <summary>
		/// All the deletes run in one transaction, and the deletion notice for each record is sent
		/// inside it.
		/// </summary>
		protected override void OnDeleteRecords(List<long> listIds)
		{
			base.OnDeleteRecords(listIds);
			Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");

			App.DB.BeginTransaction();
			foreach(long id in listIds)
			{
				App.DB.Histories.DeleteRecord(id);
				OnRecordDeleted(BaseTable.RecordType.History, id);
			}
			App.DB.CommitTransaction();
		}

		private void ButtonListItemCategory_Click(object sender, RoutedEventArgs e)
		{
			long id = GetIDFromListItemControl((FrameworkElement)sender);
			DataRow row = GetRowFromListItemControl((FrameworkElement)sender);

			// Does nothing when the clicked item has no ID or no data row.
			if(id != 0 && row != null)
			{
				OnListItemCategory(id, row["multiCategory"] as string);
			}
		}

		protected override void UpdateCategory(long lRecordID, string sCategoryList)
		{
			base.UpdateCategory(lRecordID, sCategoryList);

			if(lRecordID != 0)
			{
				// The old categories are read from the database before UpdateRecord overwrites
				// them, because IsCategoryPrivate compares the old list with the new one.
				bool bPrivate = IsCategoryPrivate(BaseTable.ToList(GetCategories(lRecordID), ';'), BaseTable.ToList(sCategoryList, ';'));

				Dictionary<string, object> values = new Dictionary<string, object>();
				// Stores the full normalized list in multiCategory, its first entry in category,
				// and a new UTC modification time.
				values["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
				values["category"] = BaseTable.FirstInList(sCategoryList);
				values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

				if(bPrivate)
				{
					// A category change can only set private to 1 here; no path in this method
					// sets it back to 0. The open view page is also told to refresh at once.
					values["private"] = 1L;

					if(ViewPage != null)
					{
						ViewPage.DBMonitorRefreshNextImmediately = true;
					}
				}

				App.DB.Histories.UpdateRecord(lRecordID, values);

				OnRecordChanged(BaseTable.RecordType.History, lRecordID);
			}
		}

		protected override string GetCategories(long lRecordID)
		{
			// Stays null when the record doesn't exist or its multiCategory is not a string.
			string sCategoryList = null;

			using(DataTable table = App.DB.Histories.GetRecord(lRecordID, new string[] { "multiCategory" }))
			{
				if(table != null && table.Rows.Count > 0)
				{
					sCategoryList = table.Rows[0]["multiCategory"] as string;
				}
			}

			return sCategoryList;
		}

		private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Base_ListViewItem_MouseDoubleClick(sender, e);
		}

		private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Base_ListViewItem_PreviewMouseLeftButtonDown(sender, e);
		}

		protected override void UpdateSearchingFieldText()
		{
			base.UpdateSearchingFieldText();

			// Replaces the text set by the base class with the subject-and-notes search label.
			SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchSubjectNotes"));
		}

		protected override void OnGridListSwap(bool bAllowGridListSwapOnSizeChange)
		{
			// Records Grid as the last list view before the base class swaps views.
			App.Prefs.Histories.LastListView = BasePrefs.LastListViewOption.Grid;

			base.OnGridListSwap(bAllowGridListSwapOnSizeChange);
		}

		protected override string GetDeleteConfirmationMessage(long lID)
		{
			return App.GetString("DeleteConfirmationHistory", GetRecordDisplayString(lID));
		}

		protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
		{
			return App.GetString("DeleteConfirmationHistoryMultiple", listIDs.Count.ToString());
		}

		protected override List<GroupByOption> GetGroupByOptions()
		{
			// History options are added after any that the base class returns, in the order they
			// appear in the menu.
			List<GroupByOption> options = base.GetGroupByOptions();
			if(options == null)
			{
				options = new List<GroupByOption>();
			}

			options.Add(new GroupByOption((int)HistoryPrefs.GroupByOption.None, App.GetString("None")));
			options.Add(new GroupByOption((int)HistoryPrefs.GroupByOption.Location, App.GetString("Location")));
			options.Add(new GroupByOption((int)HistoryPrefs.GroupByOption.Category, App.GetString("Category")));
			options.Add(new GroupByOption((int)HistoryPrefs.GroupByOption.Contacts, App.GetString("Contacts")));
			options.Add(new GroupByOption((int)HistoryPrefs.GroupByOption.Date, App.GetString("Date")));
			options.Add(new GroupByOption((int)HistoryPrefs.GroupByOption.Type, App.GetString("HistoryType")));

			return options;
		}

		public override List<SortByOption> GetSortByOptions()
		{
			List<SortByOption> options = base.GetSortByOptions();
			if(options == null)
			{
				options = new List<SortByOption>();
			}

			options.Add(new SortByOption((int)HistoryPrefs.SortByOption.Subject, App.GetString("Subject")));
			options.Add(new SortByOption((int)HistoryPrefs.SortByOption.Date, App.GetString("Date")));
			options.Add(new SortByOption((int)HistoryPrefs.SortByOption.Category, App.GetString("Category")));
			options.Add(new SortByOption((int)HistoryPrefs.SortByOption.MostRecent, App.GetString("MostRecent")));
			options.Add(new SortByOption((int)HistoryPrefs.SortByOption.CreateDate, App.GetString("CreateDate")));

			return options;
		}

		protected override void OnLoaded()
		{
			if(IsMiniMode)
			{
				UsePartialListLoading = true;
			}

			// Selections are loaded from prefs before base.OnLoaded runs. Mini mode reads its own
			// sort, group and direction prefs but shares the search field.
			SelectedSortByID = (int)(IsMiniMode ? Prefs.Histories.MiniSortBy : Prefs.Histories.SortBy);
			SelectedGroupByID = (int)(IsMiniMode ? Prefs.Histories.MiniGroupBy : Prefs.Histories.GroupBy);
			SelectedSearchID = (int)Prefs.Histories.SearchField;
			SelectedSortDirection = BasePrefs.ToSortDirection(IsMiniMode ? Prefs.Histories.MiniSortDirection : Prefs.Histories.SortDirection);

			// "*" and "-" are the marker strings that CategoryFilterPrefToList and
			// CategoryFilterListToPref both use when converting the filter.
			CategoryFilterList = CategoryFilterPrefToList(Prefs.Histories.CategoryFilter, "*", "-");

			if(!string.IsNullOrWhiteSpace(Prefs.Histories.UserFilter))
			{
				// Assigns the backing field instead of the UserFilterIds property, and only when
				// the pref holds non-blank text.
				_UserFilterIds = Prefs.Histories.UserFilter;
			}

			base.OnLoaded();

			Log.d(TAG, "ZoomScale: " + ZoomScale);
		}

		protected override void OnSelectedSortByIDChanged()
		{
			base.OnSelectedSortByIDChanged();

			// Each change is stored in the mini or the full pref, matching where OnLoaded reads it
			// from.
			if(IsMiniMode)
			{
				Prefs.Histories.MiniSortBy = (HistoryPrefs.SortByOption)SelectedSortByID;
			}
			else
			{
				Prefs.Histories.SortBy = (HistoryPrefs.SortByOption)SelectedSortByID;
			}
		}

		protected override void OnSelectedSortDirectionChanged()
		{
			base.OnSelectedSortDirectionChanged();

			if(IsMiniMode)
			{
				Prefs.Histories.MiniSortDirection = BasePrefs.ToSortDirection(SelectedSortDirection);
			}
			else
			{

				Prefs.Histories.SortDirection = BasePrefs.ToSortDirection(SelectedSortDirection);
			}
		}

		protected override void OnSelectedGroupByIDChanged()
		{
			base.OnSelectedGroupByIDChanged();

			if(IsMiniMode)
			{
				Prefs.Histories.MiniGroupBy = (HistoryPrefs.GroupByOption)SelectedGroupByID;
			}
			else
			{
				Prefs.Histories.GroupBy = (HistoryPrefs.GroupByOption)SelectedGroupByID;
			}
		}

		protected override void OnSearchIDChanged()
		{
			// Writes the pref only when the value actually changed, before the base class reacts.
			if(SelectedSearchID != (int)Prefs.Histories.SearchField)
			{
				Prefs.Histories.SearchField = (HistoryPrefs.SearchFieldOption)SelectedSearchID;
			}

			base.OnSearchIDChanged();
		}

		protected override void LoadParameters()
		{
			base.LoadParameters();

			// A PARAMETER_ID parameter selects a contact, with 0 as the fallback given to GetLong;
			// without it the page shows every contact's histories. Either assignment resets paging
			// through the setter.
			if(Parameters != null && Parameters.Contains(PARAMETER_ID))
			{
				SelectedContactID = Parameters.GetLong(PARAMETER_ID, 0);
			}
			else
			{
				SelectedContactID = -1;
			}
		}

		protected override void OnParametersChanged()
		{
			base.OnParametersChanged();

			// Refreshes only once the page is loaded.
			if(IsLoaded)
			{
				RefreshList();
			}
		}

		protected override void OnCategoryFilterListChanged()
		{
			base.OnCategoryFilterListChanged();

			Prefs.Histories.CategoryFilter = CategoryFilterListToPref(CategoryFilterList, "*", "-");
		}

		protected override PageParameters GetAddRecordParameters()
		{
			PageParameters parameters = base.GetAddRecordParameters();

			if(parameters == null)
			{
				parameters = new PageParameters();
			}

			// A new history created from a contact's list is linked to that contact.
			if(SelectedContactID > 0)
			{
				parameters.Add(PARAMETER_LINKED_CONTACT_ID, SelectedContactID);
			}

			// Categories are filled in from the filter only when no default category is set. The
			// "-" marker is removed from a copy, so CategoryFilterList itself stays the same; for
			// example, ["Work", "-"] gives the list ["Work"]. List.Remove drops only the first
			// "-".
			if(CategoryFilterList != null && CategoryFilterList.Count > 0 && Prefs.Histories.DefaultCategory == "")
			{
				List<string> categories = new List<string>(CategoryFilterList);

				if(categories != null && categories.Count > 0)
				{
					categories.Remove("-");
				}

				parameters[PARAMETER_CATEGORIES] = BaseTable.NormalizeList(categories);
			}

			return parameters;
		}

		protected override void AddTopBarOptions(TopBarHelper topBarHelper)
		{
			base.AddTopBarOptions(topBarHelper);

			// In mini mode the generic add button is relabelled and given a history-specific icon.
			if(IsMiniMode)
			{
				TopBarOption option = topBarHelper.GetOption(TopBarHelper.TOPBAR_ID_ADD);
				if(option != null)
				{
					option.Image = (BitmapImage)FindResource("ImageAddHistory");
					option.Name = App.GetString("MenuAddHistory");
				}
			}
		}

		public override void SaveListPageInfo()
		{
			base.SaveListPageInfo();

			// Remembers the selection only on a normal page with no search text, the same kind of
			// page that OnRecordsLoaded restores it on.
			if(!IsPicker && !IsFloating && string.IsNullOrEmpty(SearchText))
			{
				Prefs.Histories.ListLastRecordID = SelectedRecordID;
			}
		}

		protected override void OnRecordsLoaded()
		{
			base.OnRecordsLoaded();

			// Restores the remembered record only if nothing is selected yet and the page is not a
			// picker, floating, searching or in mini mode.
			if(Prefs.Histories.ListLastRecordID != 0 && !IsPicker && ListControl.SelectedItem == null && !IsFloating && string.IsNullOrEmpty(SearchText) && !IsMiniMode)
			{
				ListControl.SelectedValue = Prefs.Histories.ListLastRecordID;
				ScrollToSelectedIndex();
			}
		}

		protected override Size GetEditDefaultSize()
		{
			return HistoryEditPage.DefaultSize;
		}

		public override long ListViewWidthPercent
		{
			get { return Prefs.Histories.ListViewWidth; }
			set
			{
				// Dashboard pages can change the width but never store it.
				if(!IsDashboard)
				{
					Prefs.Histories.ListViewWidth = value;
				}
			}
		}

		protected override void OnUserFilterIdsChanged()
		{
			base.OnUserFilterIdsChanged();

			Prefs.Histories.UserFilter = UserFilterIds;
		}

		protected override void OnCopyRecord(long lID)
		{
			base.OnCopyRecord(lID);

			string text = CopyRecord.HistoryToString(lID);
			if(!string.IsNullOrWhiteSpace(text))
			{
				ClipboardHelper.SetText(text);
			}
		}

		protected override void OnCopyRecords(List<long> listIds)
		{
			base.OnCopyRecords(listIds);

			string fullText = "";
			// Records are joined by a blank line, so texts A and B give "A\r\n\r\nB".
			foreach(long lID in listIds)
			{
				string text = CopyRecord.HistoryToString(lID);
				if(fullText.Length > 0)
				{
					fullText += "\r\n\r\n";
				}
				fullText += text;
			}

			if(!string.IsNullOrWhiteSpace(fullText))
			{
				ClipboardHelper.SetText(fullText);
			}
		}

		protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
		{
			base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);

			// Set before the restore so the monitor refreshes right away when the restored rows
			// appear.
			DBMonitorRefreshNextImmediately = true;

			int restored = App.DB.Histories.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);

			DialogPrompt.Show(App.GetString("RestoredXRecords", restored.ToString()), DialogPrompt.PromptType.OK);
		}

		protected override void SetOwnersForRecord(long lID, List<long> listOwnerIds)
		{
			// An empty owner list returns at once, before the base class is called and without any
			// update.
			if(listOwnerIds.Count == 0)
			{
				return;
			}

			base.SetOwnersForRecord(lID, listOwnerIds);

			List<MultiUserOwnerInfo> multiUserInfoList = new List<MultiUserOwnerInfo>();
			foreach(long userId in listOwnerIds)
			{
				MultiUserOwnerInfo info = new MultiUserOwnerInfo();
				info.UserID = userId;
				info.Notify = false;
				multiUserInfoList.Add(info);
			}

			Dictionary<string, object> values = new Dictionary<string, object>();
			// The first ID becomes the main owner, and every ID, that one included, goes into the
			// multi-user field with Notify set to false.
			values[PARAMETER_USER_ID] = listOwnerIds[0];
			values[PARAMETER_MULTIUSER_ID] = BaseTable.ToMultiUserID(multiUserInfoList);
			values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

			App.DB.Histories.UpdateRecord(lID, values);

			OnRecordChanged(BaseTable.RecordType.History, lID);
		}

		private void OnCreateFollowupEvent(long lHistoryID)
		{
			Size size = QuaviRex.Pages.EventPages.EventEditPage.DefaultSize;
			// Picks which dimension the dialog sizes to its content from the page's default size.
			// Both above 0 gives Manual, width only gives Height, height only gives Width, and
			// neither gives WidthAndHeight; for example, (600, 0) gives SizeToContent.Height.
			SizeToContent sizeToContent = (size.Width > 0 && size.Height > 0 ? SizeToContent.Manual : (size.Width > 0 ? SizeToContent.Height : (size.Height > 0 ? SizeToContent.Width : SizeToContent.WidthAndHeight)));

			PageParameters pp = GetFollowupParameters(lHistoryID);

			DialogWindow dialog = new DialogWindow(QuaviRex.Pages.EventPages.EventEditPage.NAVIGATE_URI, App.GetString("DejaCalendar"), pp, sizeToContent, size);
			if(ParentWindow != null)
			{
				dialog.Owner = ParentWindow;
			}

			dialog.CenterWindowIfNearEdge = true;
			// ShowDialog is modal, so this call does not return until the dialog is closed.
			dialog.ShowDialog();
		}

		private void OnCreateFollowupTask(long lHistoryID)
		{
			Size size = QuaviRex.Pages.TaskPages.TaskEditPage.DefaultSize;
			SizeToContent sizeToContent = (size.Width > 0 && size.Height > 0 ? SizeToContent.Manual : (size.Width > 0 ? SizeToContent.Height : (size.Height > 0 ? SizeToContent.Width : SizeToContent.WidthAndHeight)));

			PageParameters pp = GetFollowupParameters(lHistoryID);

			DialogWindow dialog = new DialogWindow(QuaviRex.Pages.TaskPages.TaskEditPage.NAVIGATE_URI, App.GetString("DejaTasks"), pp, sizeToContent, size);
			if(ParentWindow != null)
			{
				dialog.Owner = ParentWindow;
			}

			dialog.CenterWindowIfNearEdge = true;
			dialog.ShowDialog();
		}

		private void OnCreateFollowupCall(long lHistoryID)
		{
			Size size = QuaviRex.Pages.EventPages.EventEditPage.DefaultSize;
			SizeToContent sizeToContent = (size.Width > 0 && size.Height > 0 ? SizeToContent.Manual : (size.Width > 0 ? SizeToContent.Height : (size.Height > 0 ? SizeToContent.Width : SizeToContent.WidthAndHeight)));

			PageParameters pp = GetFollowupParameters(lHistoryID);

			// A follow-up call opens the event editor with PARAMETER_IS_CALL set to 1.
			pp[PARAMETER_IS_CALL] = 1L;

			DialogWindow dialog = new DialogWindow(QuaviRex.Pages.EventPages.EventEditPage.NAVIGATE_URI, App.GetString("DejaCalendar"), pp, sizeToContent, size);
			if(ParentWindow != null)
			{
				dialog.Owner = ParentWindow;
			}

			dialog.CenterWindowIfNearEdge = true;
			dialog.ShowDialog();
		}

		private void OnCreateFollowupDeal(long lHistoryID)
		{
			Size size = QuaviRex.Pages.DealPages.DealEditPage.DefaultSize;
			SizeToContent sizeToContent = (size.Width > 0 && size.Height > 0 ? SizeToContent.Manual : (size.Width > 0 ? SizeToContent.Height : (size.Height > 0 ? SizeToContent.Width : SizeToContent.WidthAndHeight)));

			PageParameters pp = GetFollowupParameters(lHistoryID);

			DialogWindow dialog = new DialogWindow(QuaviRex.Pages.DealPages.DealEditPage.NAVIGATE_URI, App.GetString("DejaDeals"), pp, sizeToContent, size);
			if(ParentWindow != null)
			{
				dialog.Owner = ParentWindow;
			}

			dialog.CenterWindowIfNearEdge = true;
			dialog.ShowDialog();
		}

		private PageParameters GetFollowupParameters(long lHistoryID)
		{
			// Copies the subject, categories, contact IDs (passed as linked contacts), contact
			// names and note. A missing record gives empty parameters.
			PageParameters pp = new PageParameters();

			using(DataTable table = App.DB.Histories.GetRecord(lHistoryID))
			{
				if(table != null && table.Rows.Count > 0)
				{
					DataRow row = table.Rows[0];

					pp[PARAMETER_SUBJECT] = row[PARAMETER_SUBJECT] as string;
					pp[PARAMETER_CATEGORIES] = row["multiCategory"] as string;
					pp[PARAMETER_LINKED_CONTACT_IDS] = row[PARAMETER_CONTACT_IDS] as string;
					pp[PARAMETER_LINKED_CONTACT_NAMES] = row["contactNames"] as string;
					pp[PARAMETER_NOTE] = row[PARAMETER_NOTE] as string;
				}
			}

			return pp;
		}

		public override void RefreshList()
		{
			// For one contact's list, the contact-to-history cache has to be loaded before the
			// base refresh. When it isn't, the cache is built on a thread-pool task and this call
			// returns without refreshing.
			if(SelectedContactID != -1)
			{
				Log.d(TAG, "RefreshList() SelectedContactID=" + SelectedContactID);

				if(!App.DB.Histories.IsContactIDToHistoryIDCacheLoaded)
				{
					Task.Run(() =>
						{
							try
							{
								App.DB.Histories.VerifyContactIDToHistoryIDCache();
							}
							catch(Exception e)
							{
								Log.e(TAG, "RefreshList() exception building ContactID to HistoryID cache", e);
							}
						}
					).ContinueWith((T) =>
						{
							try
							{
								if(!App.DB.Histories.IsContactIDToHistoryIDCacheLoaded)
								{
									// An exception occurred
									base.RefreshList();
								}
								else
								{
									// rerun back in main thread
									RefreshList();
								}
							}
							catch(Exception e)
							{
								Log.e(TAG, "RefreshList()", e);
							}
						}
						, TaskSchedulerUI
					);
				}
				else
				{
					base.RefreshList();
				}
				return;
			}

			base.RefreshList();
		}
	}
}
