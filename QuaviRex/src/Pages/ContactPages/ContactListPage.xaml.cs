using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;

namespace QuaviRex.Pages.ContactPages
{
	/// <summary>
	/// The contact list: contacts filtered by category, group, owner and search text, sorted and
	/// grouped by the contact preferences. Opened with "accounts=1" or "projects=1" in its URI it
	/// lists accounts or projects only, and with the groups-only parameter it lists groups (the
	/// group filter picker).
	/// </summary>
	public partial class ContactListPage : BaseListPage
	{
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/ContactPages/ContactListPage.xaml", UriKind.Relative);
		public static readonly Uri NAVIGATE_URI_ACCOUNTS = new Uri("/Pages/ContactPages/ContactListPage.xaml?accounts=1", UriKind.Relative);
		public static readonly Uri NAVIGATE_URI_PROJECTS = new Uri("/Pages/ContactPages/ContactListPage.xaml?projects=1", UriKind.Relative);
		private const string TAG = "ContactListPage";

		#region Properties
		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		protected override Uri ViewPageUri { get { return ContactViewPage.NAVIGATE_URI; } }
		protected override Uri EditPageUri { get { return GroupsOnly ? ContactEditGroupPage.NAVIGATE_URI : ContactEditPage.NAVIGATE_URI; } }
		protected override Uri MiniListPageUri { get { return null; } }
		protected override Uri NavigationUriDataGridPage { get { return ContactDataGridPage.NAVIGATE_URI; } }
		protected override ExpandShrinkControl ExpandShrinkControl { get { return ExpandShrinkButtons; } }
		protected override Grid GridNoRecordsControl { get { return GridNoRecords; } }
		protected override string PageDisplayName
		{
			get { return IsAccountList ? App.GetString("Accounts") : IsProjectList ? App.GetString("Projects") : App.GetString("DejaContacts"); }
		}
		protected override TopBarControl TopBarControlFull { get { return TopBarOptionControlFull; } }
		protected override TopBarControl TopBarControlPartial { get { return TopBarOptionControl; } }
		protected override ListView ListControl { get { return ListViewRecords; } }
		protected override string IDField { get { return Contacts.Fields.ID; } }
		protected override string UserField { get { return Contacts.Fields.USERID; } }
		protected override string MultiUserField { get { return Contacts.Fields.MULTIUSERID; } }
		protected override string CategoryField { get { return Contacts.Fields.CATEGORY; } }
		protected override string MultiCategoryField { get { return Contacts.Fields.MULTICATEGORY; } }
		protected override Frame ViewFrameControl { get { return RecordContentFrame; } }
		protected override Frame ViewFrameControlList { get { return null; } }
		protected override GridSplitter GridSplitterControl { get { return GridSplitterListRecord; } }
		protected override GridSplitter GridSplitterRightSideControl { get { return null; } }
		protected override SearchListControl SearchControl { get { return SearchListControl; } }
		protected override CategoryFilterButton CategoryFilterButton { get { return CategoryFilterButtonControl; } }
		protected override Button ButtonPrivateViewControl { get { return ButtonPrivateView; } }
		protected override Grid GridPrivateViewControl { get { return GridPrivateView; } }
		protected override bool LaunchListInSearchMode { get { return Prefs.Contacts.LaunchListInSearchMode; } }
		protected override bool QueryFilterSupported { get { return !GroupsOnly; } }

		public override string MRUSearch
		{
			get { return Prefs.Contacts.MRUSearch; }
			set { Prefs.Contacts.MRUSearch = value; }
		}

		public override long ListViewWidthPercent
		{
			get { return Prefs.Contacts.ListViewWidth; }
			set
			{
				if (!this.IsDashboard)
					Prefs.Contacts.ListViewWidth = value;
			}
		}

		/// <summary>Set by the groups-only parameter: the list shows contact groups only.</summary>
		public bool GroupsOnly { get; private set; }

		private bool IsUriFlagSet(string sName)
		{
			Uri uri = LoadedUri ?? NavigationService?.CurrentSource;
			if (uri == null)
				return false;
			string sUri = uri.OriginalString;
			int iQuery = sUri.IndexOf('?');
			if (iQuery < 0)
				return false;
			foreach (string sPart in sUri.Substring(iQuery + 1).Split('&'))
				if (sPart.Equals(sName + "=1", StringComparison.InvariantCultureIgnoreCase))
					return true;
			return false;
		}

		/// <summary>True when the page was opened to list accounts ("accounts=1" or "isAccount").</summary>
		private bool IsAccountList
		{
			get { return IsUriFlagSet("accounts") || (Parameters != null && Parameters.GetBool("isAccount", false)); }
		}

		/// <summary>True when the page was opened to list projects ("projects=1" or "isProject").</summary>
		private bool IsProjectList
		{
			get { return IsUriFlagSet("projects") || (Parameters != null && Parameters.GetBool("isProject", false)); }
		}
		#endregion

		public ContactListPage()
		{
			InitializeComponent();

			MiniViewTitle = App.GetString("Contacts");
			PrivateField = Contacts.Fields.PRIVATE;
			// While private records are masked, they show the masked template.
			PrivateDataTemplteSelector = new MaskPrivateDataTemplateSelector() { DefaultTemplate = (DataTemplate)FindResource("ListItemTemplate"), PrivateTemplate = (DataTemplate)FindResource("ListItemTemplatePrivate"), PrivateField = Contacts.Fields.PRIVATE };
			PageRecordType = BaseTable.RecordType.Contact;
			GroupFilterSupported = true;
			AddDBTableMonitor(Contacts.TABLE_NAME);
		}

		protected override void LoadParameters()
		{
			base.LoadParameters();
			GroupsOnly = Parameters != null && Parameters.GetBool(PARAMETER_GROUPS_ONLY, false);
			if (GroupsOnly)
				GroupFilterSupported = false;
		}

		#region Load Records
		private static void AddClause(ref string sSelection, string sClause)
		{
			sSelection = string.IsNullOrEmpty(sSelection) ? "(" + sClause + ")" : "(" + sSelection + ") AND (" + sClause + ")";
		}

		protected override DataTable LoadRecords(bool bAllFields = false)
		{
			List<string> listFields = new List<string>();
			string sSelection = "";
			List<string> listArgs = new List<string>();
			List<string> listArgsTemp;
			int iLimit = 0;

			if (bAllFields)
				listFields.AddRange(Contacts.Fields.ALL_FIELDS);
			else
			{
				listFields.AddRange(new string[] { Contacts.Fields.ID, Contacts.Fields.DISPLAYTEXT, Contacts.Fields.FULLNAME, Contacts.Fields.FIRSTNAME,
					Contacts.Fields.LASTNAME, Contacts.Fields.COMPANYNAME, Contacts.Fields.CATEGORY, Contacts.Fields.MULTICATEGORY,
					Contacts.Fields.ADDRESSCITY1, Contacts.Fields.ADDRESSSTATE1, Contacts.Fields.ADDRESSCOUNTRY1, Contacts.Fields.ADDRESSZIPCODE1,
					Contacts.Fields.CUSTOMVALUE1, Contacts.Fields.MULTICONTACTIDS, Contacts.Fields.PRIVATE, Contacts.Fields.USERID, Contacts.Fields.MULTIUSERID });
			}

			string sDirection = SelectedSortDirection;
			SelectedGroupConverter = null;
			switch ((ContactsPrefs.GroupByOption)SelectedGroupByID)
			{
				case ContactsPrefs.GroupByOption.Category: SelectedGroupField = Contacts.Fields.CATEGORY; break;
				case ContactsPrefs.GroupByOption.City:
				case ContactsPrefs.GroupByOption.CityZip: SelectedGroupField = Contacts.Fields.ADDRESSCITY1; break;
				case ContactsPrefs.GroupByOption.Company: SelectedGroupField = Contacts.Fields.COMPANYNAME; break;
				case ContactsPrefs.GroupByOption.Custom1: SelectedGroupField = Contacts.Fields.CUSTOMVALUE1; break;
				case ContactsPrefs.GroupByOption.Country:
				case ContactsPrefs.GroupByOption.CountryZip: SelectedGroupField = Contacts.Fields.ADDRESSCOUNTRY1; break;
				case ContactsPrefs.GroupByOption.State: SelectedGroupField = Contacts.Fields.ADDRESSSTATE1; break;
				default: SelectedGroupField = null; break;
			}

			string sLastFirst = Contacts.Fields.LASTNAME + " COLLATE NOCASE " + sDirection + ", " + Contacts.Fields.FIRSTNAME + " COLLATE NOCASE " + sDirection;
			switch ((ContactsPrefs.SortByOption)SelectedSortByID)
			{
				case ContactsPrefs.SortByOption.None: SelectedSortField = null; break;
				case ContactsPrefs.SortByOption.FirstName: SelectedSortField = Contacts.Fields.FIRSTNAME + " COLLATE NOCASE " + sDirection + ", " + Contacts.Fields.LASTNAME + " COLLATE NOCASE " + sDirection; break;
				case ContactsPrefs.SortByOption.Company: SelectedSortField = Contacts.Fields.COMPANYNAME + " COLLATE NOCASE " + sDirection + ", " + sLastFirst; break;
				case ContactsPrefs.SortByOption.Nickname: SelectedSortField = Contacts.Fields.NICKNAME + " COLLATE NOCASE " + sDirection + ", " + sLastFirst; break;
				case ContactsPrefs.SortByOption.FileAs: SelectedSortField = Contacts.Fields.DISPLAYTEXT + " COLLATE NOCASE " + sDirection; break;
				case ContactsPrefs.SortByOption.Custom1: SelectedSortField = Contacts.Fields.CUSTOMVALUE1 + " COLLATE NOCASE " + sDirection + ", " + sLastFirst; break;
				case ContactsPrefs.SortByOption.MostRecent: SelectedSortField = Contacts.Fields.MODIFIED_HH + " " + sDirection + ", " + sLastFirst; break;
				case ContactsPrefs.SortByOption.CreateDate: SelectedSortField = Contacts.Fields.CREATEDATE + " " + sDirection + ", " + sLastFirst; break;
				case ContactsPrefs.SortByOption.City: SelectedSortField = Contacts.Fields.ADDRESSCITY1 + " COLLATE NOCASE " + sDirection + ", " + sLastFirst; break;
				default: SelectedSortField = sLastFirst; break;
			}
			SelectedSortField = BaseTable.AddGroupByToSort(SelectedSortField, SelectedGroupField);

			// Accounts, projects and groups are contacts whose names start with their markers.
			if (GroupsOnly)
			{
				AddClause(ref sSelection, Contacts.Fields.LASTNAME + " LIKE ?");
				listArgs.Add("Group:%");
			}
			else if (IsAccountList)
			{
				AddClause(ref sSelection, Contacts.Fields.LASTNAME + " LIKE ? OR " + Contacts.Fields.COMPANYNAME + " LIKE ?");
				listArgs.Add("Acct:%");
				listArgs.Add("Acct:%");
			}
			else if (IsProjectList)
			{
				AddClause(ref sSelection, Contacts.Fields.LASTNAME + " LIKE ? OR " + Contacts.Fields.COMPANYNAME + " LIKE ?");
				listArgs.Add("Proj:%");
				listArgs.Add("Proj:%");
			}

			if (!this.UseSearchInQuery && this.CategoryFilterList != null && this.CategoryFilterList.Count > 0)
			{
				string sCategory = App.DB.Contacts.GetSelectCategoryFilter(Contacts.Fields.MULTICATEGORY, this.CategoryFilterList, out listArgsTemp, Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
				if (!string.IsNullOrEmpty(sCategory) && listArgsTemp != null)
				{
					AddClause(ref sSelection, sCategory);
					listArgs.AddRange(listArgsTemp);
				}
			}

			if (!GroupsOnly && this.QueryFilterList != null && this.QueryFilterList.Count > 0)
				sSelection = AddQueriesToSelection(sSelection, GetQueriesForSelection());

			if (App.CurrentApp.HidePrivateActive)
			{
				AddClause(ref sSelection, Contacts.Fields.PRIVATE + "=?");
				listArgs.Add("0");
			}

			if (!string.IsNullOrEmpty(this.SearchText) && this.SearchText.Length > 1)
			{
				string[] arrCategories = (Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory && CategoryFilterList != null && CategoryFilterList.Count > 0) ? CategoryFilterList.ToArray() : null;
				string sSearch = Contacts.BuildSearchSelection(Prefs.Contacts.SearchField, this.SearchText, out listArgsTemp,
					Prefs.App.OptimizeLargeDBSearches && App.DB.Contacts.IsTableLarge, arrCategories, IsAccountList, IsProjectList,
					Prefs.Contacts.SearchBy == ContactsPrefs.SearchByOption.Partial);
				if (!string.IsNullOrEmpty(sSearch))
				{
					AddClause(ref sSelection, sSearch);
					listArgs.AddRange(listArgsTemp);
					iLimit = Constants.DB.SEARCH_LIMIT_DEFAULT;
				}
			}

			// The group filter keeps the members of the chosen groups.
			AddContactLinkIdsToSelection(ref sSelection, listArgs);

			AddSortFieldToFieldList(listFields, this.SortDataField);

			if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
				Database.Users.AddUserFilterToQuery(this.UserFilterIds, Contacts.Fields.USERID, Contacts.Fields.MULTIUSERID, Contacts.Fields.PRIVATE, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listArgs);

			return App.DB.Contacts.GetRecords(listFields.ToArray(), string.IsNullOrEmpty(sSelection) ? null : sSelection, listArgs.ToArray(), SelectedSortField, null, iLimit, 0);
		}

		/// <summary>
		/// Turns the saved group filter into the ids of the groups' members: the contacts whose
		/// links name one of the chosen groups. No saved filter means no restriction.
		/// </summary>
		protected override void UpdateContactLinkFilter()
		{
			base.UpdateContactLinkFilter();
			ContactLinkIDList = null;
			List<ContactsPrefs.ContactLinkFilterInfo> listFilters = ContactsPrefs.ToContactLinkFilterInfo(Prefs.Contacts.ContactLinkFilter);
			if (GroupsOnly || listFilters == null || listFilters.Count == 0)
				return;
			List<long> listMembers = new List<long>();
			using (DataTable dt = App.DB.Contacts.GetRecords(new string[] { Contacts.Fields.ID, Contacts.Fields.MULTICONTACTIDS }, Contacts.Fields.MULTICONTACTIDS + "<>?", new string[] { "" }))
			{
				if (dt != null)
				{
					foreach (DataRow row in dt.Rows)
					{
						string sLinks = row[Contacts.Fields.MULTICONTACTIDS] as string;
						if (listFilters.Any(f => f.RecordType == BaseTable.RecordType.Contact && BaseTable.IsInList(sLinks, f.RecordID)))
							listMembers.Add((long)row[Contacts.Fields.ID]);
					}
				}
			}
			// A group with no members still filters: an id no contact has keeps the list empty.
			if (listMembers.Count == 0)
				listMembers.Add(-1);
			ContactLinkIDList = listMembers;
		}

		protected override string GetRecordDisplayString(long lID)
		{
			return GetContactName(lID);
		}

		private static string GetContactName(long lID)
		{
			using (DataTable dtbl = App.DB.Contacts.GetRecord(lID, new string[] { Contacts.Fields.DISPLAYTEXT, Contacts.Fields.FULLNAME }))
			{
				if (dtbl != null && dtbl.Rows.Count > 0)
				{
					string sName = dtbl.Rows[0][Contacts.Fields.FULLNAME] as string;
					if (string.IsNullOrWhiteSpace(sName))
						sName = dtbl.Rows[0][Contacts.Fields.DISPLAYTEXT] as string;
					return sName ?? "";
				}
			}
			return "";
		}
		#endregion

		#region Base Methods
		protected override void OnLoaded()
		{
			this.SelectedSortByID = (int)Prefs.Contacts.SortBy;
			this.SelectedGroupByID = (int)Prefs.Contacts.GroupBy;
			this.SelectedSortDirection = BasePrefs.ToSortDirection(Prefs.Contacts.SortDirection);
			this.SelectedSearchID = (int)Prefs.Contacts.SearchField;
			if (!GroupsOnly)
			{
				this.CategoryFilterList = CategoryFilterPrefToList(Prefs.Contacts.CategoryFilter);
				if (this.CategoryFilterList == null || this.CategoryFilterList.Count == 0)
				{
					this.QueryFilterList = BaseTable.ToList<long>(Prefs.Contacts.QueryFilter);
					UpdateContactLinkFilter();
				}
			}
			if (!string.IsNullOrWhiteSpace(Prefs.Contacts.UserFilter))
				this._UserFilterIds = Prefs.Contacts.UserFilter;

			base.OnLoaded();
		}

		protected override void OnDeleteRecord(long lID)
		{
			base.OnDeleteRecord(lID);
			Log.d(TAG, "OnDeleteRecord(" + lID + ")");
			App.DB.Contacts.DeleteRecord(lID);
			App.DB.DeleteContactBirthdayAnnviersaryInternalEvent(lID, BaseTable.RecordType.Anniversary);
			App.DB.DeleteContactBirthdayAnnviersaryInternalEvent(lID, BaseTable.RecordType.Birthday);
			Prefs.Contacts.ListLastRecordID = 0;
			RefreshList();
			OnRecordDeleted(BaseTable.RecordType.Contact, lID);
		}

		protected override void OnDeleteRecords(List<long> listIds)
		{
			base.OnDeleteRecords(listIds);
			Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");
			App.DB.BeginTransaction();
			foreach (long lID in listIds)
			{
				App.DB.Contacts.DeleteRecord(lID);
				App.DB.DeleteContactBirthdayAnnviersaryInternalEvent(lID, BaseTable.RecordType.Anniversary);
				App.DB.DeleteContactBirthdayAnnviersaryInternalEvent(lID, BaseTable.RecordType.Birthday);
				OnRecordDeleted(BaseTable.RecordType.Contact, lID);
			}
			App.DB.CommitTransaction();
		}

		protected override void UpdateCategory(long lRecordID, string sCategoryList)
		{
			base.UpdateCategory(lRecordID, sCategoryList);
			if (lRecordID == 0)
				return;
			bool bIsPrivate = IsCategoryPrivate(BaseTable.ToList(GetCategories(lRecordID), Constants.DB.MULTICATEGORY_SEPERATOR), BaseTable.ToList(sCategoryList, Constants.DB.MULTICATEGORY_SEPERATOR));
			Dictionary<string, object> values = new Dictionary<string, object>();
			values[Contacts.Fields.MULTICATEGORY] = BaseTable.NormalizeList(sCategoryList);
			values[Contacts.Fields.CATEGORY] = BaseTable.FirstInList(sCategoryList);
			values[Contacts.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow);
			if (bIsPrivate)
			{
				values[Contacts.Fields.PRIVATE] = 1L;
				if (ViewPage != null)
					ViewPage.DBMonitorRefreshNextImmediately = true;
			}
			App.DB.Contacts.UpdateRecord(lRecordID, values);
			OnRecordChanged(BaseTable.RecordType.Contact, lRecordID);
		}

		protected override string GetCategories(long lRecordID)
		{
			using (DataTable dtbl = App.DB.Contacts.GetRecord(lRecordID, new string[] { Contacts.Fields.MULTICATEGORY }))
			{
				if (dtbl != null && dtbl.Rows.Count > 0)
					return dtbl.Rows[0][Contacts.Fields.MULTICATEGORY] as string;
			}
			return null;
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
			this.SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchNameCompany"));
		}

		protected override void OnSearchIDChanged()
		{
			base.OnSearchIDChanged();
			Prefs.Contacts.SearchField = (ContactsPrefs.SearchFieldOption)SelectedSearchID;
		}

		protected override void OnGridListSwap(bool bAllowGridListSwapOnSizeChange)
		{
			App.Prefs.Contacts.LastListView = BasePrefs.LastListViewOption.Grid;
			base.OnGridListSwap(bAllowGridListSwapOnSizeChange);
		}

		protected override string GetDeleteConfirmationMessage(long lID)
		{
			return App.GetString("DeleteConfirmationContact", GetRecordDisplayString(lID));
		}

		protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
		{
			return App.GetString("DeleteConfirmationContactMultiple", listIDs.Count.ToString());
		}

		protected override void OnCategoryFilterListChanged()
		{
			base.OnCategoryFilterListChanged();
			if (!GroupsOnly)
				Prefs.Contacts.CategoryFilter = CategoryFilterListToPref(CategoryFilterList);
		}

		protected override void OnQueryFilterListChanged()
		{
			if (!GroupsOnly)
				Prefs.Contacts.QueryFilter = BaseTable.NormalizeList(QueryFilterList);
			base.OnQueryFilterListChanged();
		}

		protected override List<GroupByOption> GetGroupByOptions()
		{
			List<GroupByOption> listResult = base.GetGroupByOptions() ?? new List<GroupByOption>();
			listResult.Add(new GroupByOption((int)ContactsPrefs.GroupByOption.None, App.GetString("None")));
			listResult.Add(new GroupByOption((int)ContactsPrefs.GroupByOption.Category, App.GetString("Category")));
			listResult.Add(new GroupByOption((int)ContactsPrefs.GroupByOption.Company, App.GetString("Company")));
			listResult.Add(new GroupByOption((int)ContactsPrefs.GroupByOption.City, App.GetString("City")));
			listResult.Add(new GroupByOption((int)ContactsPrefs.GroupByOption.State, App.GetString("State")));
			listResult.Add(new GroupByOption((int)ContactsPrefs.GroupByOption.Country, App.GetString("Country")));
			listResult.Add(new GroupByOption((int)ContactsPrefs.GroupByOption.Custom1, App.GetString("Custom1")));
			return listResult;
		}

		public override List<SortByOption> GetSortByOptions()
		{
			List<SortByOption> listResult = base.GetSortByOptions() ?? new List<SortByOption>();
			listResult.Add(new SortByOption((int)ContactsPrefs.SortByOption.LastName, App.GetString("LastName")));
			listResult.Add(new SortByOption((int)ContactsPrefs.SortByOption.FirstName, App.GetString("FirstName")));
			listResult.Add(new SortByOption((int)ContactsPrefs.SortByOption.Company, App.GetString("Company")));
			listResult.Add(new SortByOption((int)ContactsPrefs.SortByOption.Nickname, App.GetString("Nickname")));
			listResult.Add(new SortByOption((int)ContactsPrefs.SortByOption.FileAs, App.GetString("FileAs")));
			listResult.Add(new SortByOption((int)ContactsPrefs.SortByOption.City, App.GetString("City")));
			listResult.Add(new SortByOption((int)ContactsPrefs.SortByOption.Custom1, App.GetString("Custom1")));
			listResult.Add(new SortByOption((int)ContactsPrefs.SortByOption.MostRecent, App.GetString("MostRecent")));
			listResult.Add(new SortByOption((int)ContactsPrefs.SortByOption.CreateDate, App.GetString("CreateDate")));
			return listResult;
		}

		protected override void OnSelectedSortByIDChanged()
		{
			base.OnSelectedSortByIDChanged();
			Prefs.Contacts.SortBy = (ContactsPrefs.SortByOption)SelectedSortByID;
		}

		protected override void OnSelectedSortDirectionChanged()
		{
			base.OnSelectedSortDirectionChanged();
			Prefs.Contacts.SortDirection = BasePrefs.ToSortDirection(SelectedSortDirection);
		}

		protected override void OnSelectedGroupByIDChanged()
		{
			base.OnSelectedGroupByIDChanged();
			Prefs.Contacts.GroupBy = (ContactsPrefs.GroupByOption)SelectedGroupByID;
		}

		public override void SaveListPageInfo()
		{
			base.SaveListPageInfo();
			if (!this.IsPicker && !this.IsFloating && string.IsNullOrEmpty(this.SearchText))
				Prefs.Contacts.ListLastRecordID = this.SelectedRecordID;
		}

		protected override void OnRecordsLoaded()
		{
			base.OnRecordsLoaded();
			if (Prefs.Contacts.ListLastRecordID != 0 && !this.IsPicker && ListControl.SelectedItem == null && !this.IsFloating && string.IsNullOrEmpty(this.SearchText) && !this.IsMiniMode)
			{
				ListControl.SelectedValue = Prefs.Contacts.ListLastRecordID;
				ScrollToSelectedIndex();
			}
		}

		protected override void OnUserFilterIdsChanged()
		{
			base.OnUserFilterIdsChanged();
			Prefs.Contacts.UserFilter = UserFilterIds;
		}

		protected override PageParameters GetAddRecordParameters()
		{
			PageParameters ppResult = base.GetAddRecordParameters() ?? new PageParameters();
			if (this.CategoryFilterList != null && CategoryFilterList.Count > 0 && string.IsNullOrEmpty(Prefs.Contacts.DefaultCategory))
			{
				List<string> listCategoryFilters = new List<string>(CategoryFilterList);
				listCategoryFilters.Remove(Constants.DB.CATEGORY_NO_FILTER);
				ppResult[QuaviRex.Constants.IntentKeys.PARAMETER_CATEGORIES] = BaseTable.NormalizeList(listCategoryFilters);
			}
			if (IsAccountList)
				ppResult["isAccount"] = 1L;
			else if (IsProjectList)
				ppResult["isProject"] = 1L;
			return ppResult;
		}

		protected override void OnCopyRecord(long lID)
		{
			base.OnCopyRecord(lID);
			SetClipboard(new List<string>() { CopyRecord.ContactToString(lID) }, "\r\n\r\n");
		}

		protected override void OnCopyRecords(List<long> listIds)
		{
			base.OnCopyRecords(listIds);
			SetClipboard(listIds.Select(lID => CopyRecord.ContactToString(lID)).ToList(), "\r\n\r\n");
		}

		protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
		{
			base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);
			this.DBMonitorRefreshNextImmediately = true;
			int iRecordsRestored = App.DB.Contacts.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
			DialogPrompt.Show(App.GetString("RestoredXRecords", iRecordsRestored.ToString()), DialogPrompt.PromptType.OK);
		}

		protected override void SetOwnersForRecord(long lID, List<long> listOwnerIds)
		{
			if (listOwnerIds.Count == 0)
				return;
			base.SetOwnersForRecord(lID, listOwnerIds);
			List<MultiUserOwnerInfo> ownerInfos = new List<MultiUserOwnerInfo>();
			foreach (long lUserID in listOwnerIds)
				ownerInfos.Add(new MultiUserOwnerInfo() { UserID = lUserID, Notify = false });
			Dictionary<string, object> values = new Dictionary<string, object>();
			values[Contacts.Fields.USERID] = listOwnerIds[0];
			values[Contacts.Fields.MULTIUSERID] = BaseTable.ToMultiUserID(ownerInfos);
			values[Contacts.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow);
			App.DB.Contacts.UpdateRecord(lID, values);
			OnRecordChanged(BaseTable.RecordType.Contact, lID);
		}
		#endregion

		#region Pickers and actions on contacts
		/// <summary>
		/// Shows the contact list as a picker. Returns true when the user pressed OK; sSelectedIds
		/// then holds the chosen ids as a list. typeContact limits the list to groups, projects or
		/// accounts.
		/// </summary>
		public static bool ShowPickerDialog(Window owner, string sExistingSelectedIds, out string sSelectedIds, bool bPickerMultiSelect, ContactType typeContact = ContactType.None)
		{
			sSelectedIds = sExistingSelectedIds;
			PageParameters parameters = new PageParameters();
			parameters.Add(PARAMETER_PICKER, 1L);
			parameters.Add(PARAMETER_PICKER_MULTIPLE, bPickerMultiSelect ? 1L : 0L);
			if (!string.IsNullOrEmpty(sExistingSelectedIds))
				parameters.Add(PARAMETER_SELECTED_IDS, sExistingSelectedIds);

			Uri uri = NAVIGATE_URI;
			string sTitle = App.GetString("DejaContacts");
			switch (typeContact)
			{
				case ContactType.Group:
					parameters.Add(PARAMETER_GROUPS_ONLY, true);
					sTitle = App.GetString("Groups");
					break;
				case ContactType.Project:
					uri = NAVIGATE_URI_PROJECTS;
					sTitle = App.GetString("Projects");
					break;
				case ContactType.Account:
					uri = NAVIGATE_URI_ACCOUNTS;
					sTitle = App.GetString("Accounts");
					break;
			}

			DialogWindow dialog = new DialogWindow(uri, sTitle, parameters, SizeToContent.Manual, GetFloatDefaultSizeStatic(), "ContactPicker");
			if (owner != null)
				dialog.Owner = owner;
			dialog.BottomBar = DialogWindow.BottomBarMode.OKCancel;
			dialog.CenterWindowIfNearEdge = true;
			dialog.CloseOnEscape = true;
			dialog.ShowDialog();
			if (!dialog.Result)
				return false;

			ContactListPage page = dialog.PageDialog as ContactListPage;
			sSelectedIds = (page != null && page.SelectedRecordIDs.Count > 0) ? BaseTable.NormalizeList(page.SelectedRecordIDs) : "";
			return true;
		}

		/// <summary>
		/// Lets the user pick a group, project or account and links the given contacts to it: its
		/// id and name are added to each contact's linked contacts.
		/// </summary>
		public static void AddContactToGroup(Window owner, List<long> listContactIds, ContactType typeAdd)
		{
			if (listContactIds == null || listContactIds.Count == 0)
				return;
			string sSelected;
			if (!ShowPickerDialog(owner, null, out sSelected, false, typeAdd))
				return;
			List<long> listGroups = BaseTable.ToList<long>(sSelected);
			if (listGroups == null || listGroups.Count == 0)
				return;
			long lGroupID = listGroups[0];
			string sGroupName = GetContactName(lGroupID);

			App.DB.BeginTransaction();
			foreach (long lContactID in listContactIds)
			{
				if (lContactID == lGroupID)
					continue;
				using (DataTable dt = App.DB.Contacts.GetRecord(lContactID, new string[] { Contacts.Fields.MULTICONTACTIDS, Contacts.Fields.MULTICONTACTNAMES }))
				{
					if (dt == null || dt.Rows.Count == 0)
						continue;
					string sIds = dt.Rows[0][Contacts.Fields.MULTICONTACTIDS] as string;
					if (BaseTable.IsInList(sIds, lGroupID))
						continue;
					Dictionary<string, object> values = new Dictionary<string, object>();
					values[Contacts.Fields.MULTICONTACTIDS] = BaseTable.AddToList(sIds, lGroupID);
					values[Contacts.Fields.MULTICONTACTNAMES] = BaseTable.AddToList(dt.Rows[0][Contacts.Fields.MULTICONTACTNAMES] as string, sGroupName);
					values[Contacts.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow, true);
					App.DB.Contacts.UpdateRecord(lContactID, values);
				}
			}
			App.DB.CommitTransaction();
		}

		/// <summary>Starts a mail to the contacts, addressed to the e-mail addresses they have.</summary>
		public static void EmailSelectedContacts(List<long> listContactIds, Window owner)
		{
			List<string> listEmails = (listContactIds == null || listContactIds.Count == 0) ? null : App.DB.Contacts.GetEmailsFromContacts(listContactIds, false, true);
			if (listEmails == null || listEmails.Count == 0)
			{
				DialogPrompt.Show(App.GetString("NoEmailAddresses"), DialogPrompt.PromptType.OK);
				return;
			}
			Email.LaunchEmail(listEmails);
		}

		private static void SetClipboard(List<string> listText, string sSeparator)
		{
			string sText = string.Join(sSeparator, listText.Where(s => !string.IsNullOrWhiteSpace(s)));
			if (!string.IsNullOrWhiteSpace(sText))
				ClipboardHelper.SetText(sText);
		}

		private static DataRow GetContactRow(long lID)
		{
			using (DataTable dt = App.DB.Contacts.GetRecord(lID))
				return (dt != null && dt.Rows.Count > 0) ? dt.Rows[0] : null;
		}

		private static string Field(DataRow row, string sField)
		{
			return (row.Table.Columns.Contains(sField) ? row[sField] as string : null) ?? "";
		}

		/// <summary>The contact's name, company and first address, one per line.</summary>
		private static List<string> NameCompanyAddress(DataRow row)
		{
			List<string> lines = new List<string>();
			string sName = Field(row, Contacts.Fields.FULLNAME);
			if (string.IsNullOrWhiteSpace(sName))
				sName = Field(row, Contacts.Fields.DISPLAYTEXT);
			lines.Add(sName);
			lines.Add(Field(row, Contacts.Fields.COMPANYNAME));
			for (int i = 1; i <= Contacts.Fields.AddressCount; i++)
			{
				string sAddress = Field(row, Contacts.Fields.GetAddressFreeform(i));
				if (string.IsNullOrWhiteSpace(sAddress))
					sAddress = Contacts.CreateFullAddress(Field(row, Contacts.Fields.GetAddressStreet(i)), Field(row, Contacts.Fields.GetAddressCity(i)),
						Field(row, Contacts.Fields.GetAddressState(i)), Field(row, Contacts.Fields.GetAddressZipCode(i)), Field(row, Contacts.Fields.GetAddressCountry(i)));
				if (!string.IsNullOrWhiteSpace(sAddress))
				{
					lines.Add(sAddress.Trim());
					break;
				}
			}
			return lines.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
		}

		private static void CopyRecords(List<long> listIds, Func<DataRow, List<string>> format)
		{
			List<string> listText = new List<string>();
			foreach (long lID in listIds ?? new List<long>())
			{
				DataRow row = GetContactRow(lID);
				if (row != null)
					listText.Add(string.Join("\r\n", format(row)));
			}
			SetClipboard(listText, "\r\n\r\n");
		}

		public static void CopyRecordsNameCompanyAddress(List<long> listIds)
		{
			CopyRecords(listIds, NameCompanyAddress);
		}

		public static void CopyRecordsNameCompanyAddressPhone(List<long> listIds)
		{
			CopyRecords(listIds, row =>
			{
				List<string> lines = NameCompanyAddress(row);
				for (int i = 1; i <= Contacts.Fields.PhoneCount; i++)
				{
					string sPhone = Field(row, Contacts.Fields.GetPhoneValue(i));
					if (!string.IsNullOrWhiteSpace(sPhone))
						lines.Add(sPhone);
				}
				return lines;
			});
		}

		public static void CopyRecordsNameNotes(List<long> listIds)
		{
			CopyRecords(listIds, row =>
			{
				string sName = Field(row, Contacts.Fields.FULLNAME);
				if (string.IsNullOrWhiteSpace(sName))
					sName = Field(row, Contacts.Fields.DISPLAYTEXT);
				return new List<string>() { sName, Field(row, Contacts.Fields.NOTES) }.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
			});
		}

		/// <summary>Copies "Name &lt;address&gt;" for each e-mail address of the contacts, one per line.</summary>
		public static void CopyRecordsNameEmail(List<long> listIds)
		{
			if (listIds == null || listIds.Count == 0)
				return;
			SetClipboard(App.DB.Contacts.GetEmailsFromContacts(listIds, false, true) ?? new List<string>(), "\r\n");
		}

		/// <summary>Copies the contacts' e-mail addresses, separated by "; ".</summary>
		public static void CopyRecordsEmail(List<long> listIds)
		{
			if (listIds == null || listIds.Count == 0)
				return;
			SetClipboard(App.DB.Contacts.GetEmailsFromContacts(listIds, false, false) ?? new List<string>(), "; ");
		}
		#endregion
	}
}
