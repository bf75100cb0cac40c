using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;

namespace QuaviRex.Pages.DealPages
{
	/// <summary>
	/// The deal list: deals filtered by category, owner and search text,
	/// sorted and grouped by the deal preferences, with the selected deal shown beside the list.
	/// </summary>
	public partial class DealListPage : BaseListPage
	{
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/DealPages/DealListPage.xaml", UriKind.Relative);
		private const string TAG = "DealListPage";

		#region Properties
		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		protected override Uri ViewPageUri { get { return DealViewPage.NAVIGATE_URI; } }
		protected override Uri EditPageUri { get { return DealEditPage.NAVIGATE_URI; } }
		protected override Uri MiniListPageUri { get { return DealChartSummaryPage.NAVIGATE_URI; } }
		protected override Uri NavigationUriDataGridPage { get { return DealDataGridPage.NAVIGATE_URI; } }
		protected override ExpandShrinkControl ExpandShrinkControl { get { return ExpandShrinkButtons; } }
		protected override Grid GridNoRecordsControl { get { return GridNoRecords; } }
		protected override string PageDisplayName { get { return App.GetString("DejaDeals"); } }
		protected override TopBarControl TopBarControlFull { get { return TopBarOptionControlFull; } }
		protected override TopBarControl TopBarControlPartial { get { return TopBarOptionControl; } }
		protected override ListView ListControl { get { return ListViewRecords; } }
		protected override string IDField { get { return Deals.Fields.ID; } }
		protected override string UserField { get { return Deals.Fields.USERID; } }
		protected override string MultiUserField { get { return Deals.Fields.MULTIUSERID; } }
		protected override string CategoryField { get { return Deals.Fields.CATEGORY; } }
		protected override string MultiCategoryField { get { return Deals.Fields.MULTICATEGORY; } }
		protected override Frame ViewFrameControl { get { return RecordContentFrame; } }
		protected override Frame ViewFrameControlList { get { return ChartContentFrame; } }
		protected override GridSplitter GridSplitterControl { get { return GridSplitterListRecord; } }
		protected override GridSplitter GridSplitterRightSideControl { get { return GridSplitterRightSide; } }
		protected override SearchListControl SearchControl { get { return SearchListControl; } }
		protected override CategoryFilterButton CategoryFilterButton { get { return CategoryFilterButtonControl; } }
		protected override Button ButtonPrivateViewControl { get { return ButtonPrivateView; } }
		protected override Grid GridPrivateViewControl { get { return GridPrivateView; } }
		protected override bool LaunchListInSearchMode { get { return Prefs.Deals.LaunchListInSearchMode; } }

		public override string MRUSearch
		{
			get { return Prefs.Deals.MRUSearch; }
			set { Prefs.Deals.MRUSearch = value; }
		}

		/// <summary>
		/// The stages the list shows (DealStageListPage IDs: a stage, or a negative ID for a closed
		/// or inactive status); empty shows every deal.
		/// </summary>
		private List<long> StageFilterList
		{
			get
			{
				string sFilter = Prefs.Deals.DealStageFilter;
				if (DealsPrefs.DEAL_STAGE_FILTER_ALL.Equals(sFilter))
					return new List<long>();
				return BaseTable.ToList<long>(sFilter) ?? new List<long>();
			}
		}

		public override long ListViewWidthPercent
		{
			get { return Prefs.Deals.ListViewWidth; }
			set
			{
				// The dashboard keeps its own layout, so it does not change the full page's width.
				if (!this.IsDashboard)
					Prefs.Deals.ListViewWidth = value;
			}
		}
		#endregion

		public DealListPage()
		{
			InitializeComponent();

			MiniViewTitle = App.GetString("Deals");
			PrivateField = Deals.Fields.PRIVATE;
			// While private records are masked, they show the masked template.
			PrivateDataTemplteSelector = new MaskPrivateDataTemplateSelector() { DefaultTemplate = (DataTemplate)FindResource("ListItemTemplate"), PrivateTemplate = (DataTemplate)FindResource("ListItemTemplatePrivate"), PrivateField = Deals.Fields.PRIVATE };
			PageRecordType = BaseTable.RecordType.Deal;
			AddDBTableMonitor(Deals.TABLE_NAME);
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
				listFields.AddRange(Deals.Fields.ALL_FIELDS);
			else
			{
				listFields.AddRange(new string[] { Deals.Fields.ID, Deals.Fields.SUBJECT, Deals.Fields.CATEGORY, Deals.Fields.MULTICATEGORY,
					Deals.Fields.STAGE, Deals.Fields.STATUS, Deals.Fields.PROBABILITY, Deals.Fields.ESTIMATED_CLOSE_DATE, Deals.Fields.OPEN_DATE,
					Deals.Fields.ACTUAL_CLOSE_DATE, Deals.Fields.TOTAL, Deals.Fields.TOTAL_STRING, Deals.Fields.CURRENCY, Deals.Fields.LOCATION,
					Deals.Fields.MULTICONTACTNAMES, Deals.Fields.PRIVATE, Deals.Fields.USERID, Deals.Fields.MULTIUSERID });
			}

			string sDirection = SelectedSortDirection;
			SelectedGroupConverter = null;
			switch ((DealsPrefs.GroupByOption)SelectedGroupByID)
			{
				case DealsPrefs.GroupByOption.Location: SelectedGroupField = Deals.Fields.LOCATION; break;
				case DealsPrefs.GroupByOption.Category: SelectedGroupField = Deals.Fields.CATEGORY; break;
				case DealsPrefs.GroupByOption.Contacts: SelectedGroupField = Deals.Fields.MULTICONTACTNAMES; break;
				case DealsPrefs.GroupByOption.Stage: SelectedGroupField = Deals.Fields.STAGE; break;
				case DealsPrefs.GroupByOption.EstimatedCloseDate: SelectedGroupField = Deals.Fields.ESTIMATED_CLOSE_DATE; break;
				case DealsPrefs.GroupByOption.OpenDate: SelectedGroupField = Deals.Fields.OPEN_DATE; break;
				case DealsPrefs.GroupByOption.ActualCloseDate: SelectedGroupField = Deals.Fields.ACTUAL_CLOSE_DATE; break;
				default: SelectedGroupField = null; break;
			}
			if (SelectedGroupField == Deals.Fields.ESTIMATED_CLOSE_DATE || SelectedGroupField == Deals.Fields.OPEN_DATE || SelectedGroupField == Deals.Fields.ACTUAL_CLOSE_DATE)
				SelectedGroupConverter = (System.Windows.Data.IValueConverter)this.TryFindResource("DateOnlyConverterGroupHeader");

			string sSubject = Deals.Fields.SUBJECT + " COLLATE NOCASE " + sDirection;
			switch ((DealsPrefs.SortByOption)SelectedSortByID)
			{
				case DealsPrefs.SortByOption.None: SelectedSortField = null; break;
				case DealsPrefs.SortByOption.EstimatedCloseDate: SelectedSortField = Deals.Fields.ESTIMATED_CLOSE_DATE + " " + sDirection + ", " + sSubject; break;
				case DealsPrefs.SortByOption.OpenDate: SelectedSortField = Deals.Fields.OPEN_DATE + " " + sDirection + ", " + sSubject; break;
				case DealsPrefs.SortByOption.ActualCloseDate: SelectedSortField = Deals.Fields.ACTUAL_CLOSE_DATE + " " + sDirection + ", " + sSubject; break;
				case DealsPrefs.SortByOption.Category: SelectedSortField = Deals.Fields.CATEGORY + " COLLATE NOCASE " + sDirection + ", " + sSubject; break;
				case DealsPrefs.SortByOption.MostRecent: SelectedSortField = Deals.Fields.MODIFIED_HH + " " + sDirection + ", " + sSubject; break;
				case DealsPrefs.SortByOption.CreateDate: SelectedSortField = Deals.Fields.CREATEDATE + " " + sDirection + ", " + sSubject; break;
				default: SelectedSortField = sSubject; break;
			}
			SelectedSortField = BaseTable.AddGroupByToSort(SelectedSortField, SelectedGroupField);

			if (!this.UseSearchInQuery && this.CategoryFilterList != null && this.CategoryFilterList.Count > 0)
			{
				string sCategory = App.DB.Deals.GetSelectCategoryFilter(Deals.Fields.MULTICATEGORY, this.CategoryFilterList, out listArgsTemp, Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
				if (!string.IsNullOrEmpty(sCategory) && listArgsTemp != null)
				{
					AddClause(ref sSelection, sCategory);
					listArgs.AddRange(listArgsTemp);
				}
			}

			if (App.CurrentApp.HidePrivateActive)
			{
				AddClause(ref sSelection, Deals.Fields.PRIVATE + "=?");
				listArgs.Add("0");
			}

			// A stage shows its open deals (and those with no status); the negative IDs stand for
			// the inactive, won and lost statuses, as on the chart.
			List<string> listStageClauses = new List<string>();
			foreach (long lStageID in StageFilterList)
			{
				if (lStageID == DealStageListPage.STAGE_ID_INACTIVE || lStageID == DealStageListPage.STAGE_ID_CLOSED_WON || lStageID == DealStageListPage.STAGE_ID_CLOSED_LOST)
				{
					Deals.Status status = lStageID == DealStageListPage.STAGE_ID_INACTIVE ? Deals.Status.Inactive : (lStageID == DealStageListPage.STAGE_ID_CLOSED_WON ? Deals.Status.ClosedWon : Deals.Status.ClosedLost);
					listStageClauses.Add(Deals.Fields.STATUS + "=?");
					listArgs.Add(((long)status).ToString());
				}
				else
				{
					listStageClauses.Add("(" + Deals.Fields.STAGE + "=? AND (" + Deals.Fields.STATUS + "=? OR " + Deals.Fields.STATUS + "=?))");
					listArgs.Add(lStageID.ToString());
					listArgs.Add(((long)Deals.Status.Open).ToString());
					listArgs.Add(((long)Deals.Status.Unknown).ToString());
				}
			}
			if (listStageClauses.Count > 0)
				AddClause(ref sSelection, string.Join(" OR ", listStageClauses));

			if (!string.IsNullOrEmpty(this.SearchText) && this.SearchText.Length > 1)
			{
				string[] arrCategories = (Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory && CategoryFilterList != null && CategoryFilterList.Count > 0) ? CategoryFilterList.ToArray() : null;
				string sSearch = Deals.BuildSearchSelection(Prefs.Deals.SearchField, this.SearchText, out listArgsTemp, arrCategories);
				if (!string.IsNullOrEmpty(sSearch))
				{
					AddClause(ref sSelection, sSearch);
					listArgs.AddRange(listArgsTemp);
					iLimit = Constants.DB.SEARCH_LIMIT_DEFAULT;
				}
			}

			AddSortFieldToFieldList(listFields, this.SortDataField);

			if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
				Database.Users.AddUserFilterToQuery(this.UserFilterIds, Deals.Fields.USERID, Deals.Fields.MULTIUSERID, Deals.Fields.PRIVATE, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listArgs);

			return App.DB.Deals.GetRecords(listFields.ToArray(), string.IsNullOrEmpty(sSelection) ? null : sSelection, listArgs.ToArray(), SelectedSortField, null, iLimit, 0);
		}

		protected override string GetRecordDisplayString(long lID)
		{
			using (DataTable dtbl = App.DB.Deals.GetRecord(lID, new string[] { Deals.Fields.SUBJECT }))
			{
				if (dtbl != null && dtbl.Rows.Count > 0)
					return dtbl.Rows[0][Deals.Fields.SUBJECT] as string ?? "";
			}
			return "";
		}
		#endregion

		#region Base Methods
		protected override void OnLoaded()
		{
			this.SelectedSortByID = (int)Prefs.Deals.SortBy;
			this.SelectedGroupByID = (int)Prefs.Deals.GroupBy;
			this.SelectedSortDirection = BasePrefs.ToSortDirection(Prefs.Deals.SortDirection);
			this.CategoryFilterList = CategoryFilterPrefToList(Prefs.Deals.CategoryFilter);
			if (!string.IsNullOrWhiteSpace(Prefs.Deals.UserFilter))
				this._UserFilterIds = Prefs.Deals.UserFilter;
			this.RightSideHeightPercent = Prefs.Deals.RightSidePercent;
			UpdateStageFilterButton();
			// The stage chart shows below the selected deal on the full list page.
			if (!this.IsPicker && !this.IsFloating && !this.IsMiniMode)
				ShowMiniList(true);
			else
				RowDefinitionChart.Height = new GridLength(0);

			base.OnLoaded();
		}

		protected override void AddTopBarOptions(TopBarHelper topBarHelper)
		{
			base.AddTopBarOptions(topBarHelper);
			if (!this.IsMiniMode && !this.IsPicker)
				topBarHelper.Add(TopBarHelper.TOPBAR_ID_DEAL_STAGE_FILTER);
		}

		protected override void OnTopBarOption(TopBarOption item)
		{
			base.OnTopBarOption(item);
			if (item != null && item.ID == TopBarHelper.TOPBAR_ID_DEAL_STAGE_FILTER)
				OnStageFilter();
		}

		private void DealStageFilterButton_Click(object sender, RoutedEventArgs e)
		{
			OnStageFilter();
		}

		/// <summary>
		/// Picks the stages to show; a cancelled picker leaves the filter, and all or none picked
		/// shows every deal.
		/// </summary>
		private void OnStageFilter()
		{
			DealStageListPage.ShowPicker(ParentWindow, StageFilterList, (result) =>
			{
				if (!result.Result || result.SelectedStages == null)
					return;
				Prefs.Deals.DealStageFilter = result.SelectedStages.Count == 0 ? DealsPrefs.DEAL_STAGE_FILTER_ALL : BaseTable.NormalizeList(result.SelectedStages);
				UpdateStageFilterButton();
				RefreshList();
			});
		}

		private void UpdateStageFilterButton()
		{
			List<long> listStages = StageFilterList;
			DealStageFilterButtonControl.StageList = listStages.Count == 0 ? null : listStages.ConvertAll(l => l.ToString());
		}

		protected override void OnDeleteRecord(long lID)
		{
			base.OnDeleteRecord(lID);
			Log.d(TAG, "OnDeleteRecord(" + lID + ")");
			App.DB.Deals.DeleteRecord(lID);
			Prefs.Deals.ListLastRecordID = 0;
			RefreshList();
			OnRecordDeleted(BaseTable.RecordType.Deal, lID);
		}

		protected override void OnDeleteRecords(List<long> listIds)
		{
			base.OnDeleteRecords(listIds);
			Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");
			App.DB.BeginTransaction();
			foreach (long lID in listIds)
			{
				App.DB.Deals.DeleteRecord(lID);
				OnRecordDeleted(BaseTable.RecordType.Deal, lID);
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
			values[Deals.Fields.MULTICATEGORY] = BaseTable.NormalizeList(sCategoryList);
			values[Deals.Fields.CATEGORY] = BaseTable.FirstInList(sCategoryList);
			values[Deals.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow);
			if (bIsPrivate)
			{
				values[Deals.Fields.PRIVATE] = 1L;
				if (ViewPage != null)
					ViewPage.DBMonitorRefreshNextImmediately = true;
			}
			App.DB.Deals.UpdateRecord(lRecordID, values);
			OnRecordChanged(BaseTable.RecordType.Deal, lRecordID);
		}

		protected override string GetCategories(long lRecordID)
		{
			using (DataTable dtbl = App.DB.Deals.GetRecord(lRecordID, new string[] { Deals.Fields.MULTICATEGORY }))
			{
				if (dtbl != null && dtbl.Rows.Count > 0)
					return dtbl.Rows[0][Deals.Fields.MULTICATEGORY] as string;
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
			this.SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchSubjectNotes"));
		}

		protected override void OnGridListSwap(bool bAllowGridListSwapOnSizeChange)
		{
			App.Prefs.Deals.LastListView = BasePrefs.LastListViewOption.Grid;
			base.OnGridListSwap(bAllowGridListSwapOnSizeChange);
		}

		protected override string GetDeleteConfirmationMessage(long lID)
		{
			return App.GetString("DeleteConfirmationDeal", GetRecordDisplayString(lID));
		}

		protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
		{
			return App.GetString("DeleteConfirmationDealMultiple", listIDs.Count.ToString());
		}

		protected override void OnCategoryFilterListChanged()
		{
			base.OnCategoryFilterListChanged();
			Prefs.Deals.CategoryFilter = CategoryFilterListToPref(CategoryFilterList);
		}

		protected override List<GroupByOption> GetGroupByOptions()
		{
			List<GroupByOption> listResult = base.GetGroupByOptions() ?? new List<GroupByOption>();
			listResult.Add(new GroupByOption((int)DealsPrefs.GroupByOption.None, App.GetString("None")));
			listResult.Add(new GroupByOption((int)DealsPrefs.GroupByOption.Category, App.GetString("Category")));
			listResult.Add(new GroupByOption((int)DealsPrefs.GroupByOption.Stage, App.GetString("Stage")));
			listResult.Add(new GroupByOption((int)DealsPrefs.GroupByOption.EstimatedCloseDate, App.GetString("EstimatedCloseDate")));
			listResult.Add(new GroupByOption((int)DealsPrefs.GroupByOption.OpenDate, App.GetString("OpenDate")));
			listResult.Add(new GroupByOption((int)DealsPrefs.GroupByOption.ActualCloseDate, App.GetString("ActualCloseDate")));
			listResult.Add(new GroupByOption((int)DealsPrefs.GroupByOption.Location, App.GetString("Location")));
			listResult.Add(new GroupByOption((int)DealsPrefs.GroupByOption.Contacts, App.GetString("Contacts")));
			return listResult;
		}

		public override List<SortByOption> GetSortByOptions()
		{
			List<SortByOption> listResult = base.GetSortByOptions() ?? new List<SortByOption>();
			listResult.Add(new SortByOption((int)DealsPrefs.SortByOption.Subject, App.GetString("Subject")));
			listResult.Add(new SortByOption((int)DealsPrefs.SortByOption.EstimatedCloseDate, App.GetString("EstimatedCloseDate")));
			listResult.Add(new SortByOption((int)DealsPrefs.SortByOption.OpenDate, App.GetString("OpenDate")));
			listResult.Add(new SortByOption((int)DealsPrefs.SortByOption.ActualCloseDate, App.GetString("ActualCloseDate")));
			listResult.Add(new SortByOption((int)DealsPrefs.SortByOption.Category, App.GetString("Category")));
			listResult.Add(new SortByOption((int)DealsPrefs.SortByOption.MostRecent, App.GetString("MostRecent")));
			listResult.Add(new SortByOption((int)DealsPrefs.SortByOption.CreateDate, App.GetString("CreateDate")));
			return listResult;
		}

		protected override void OnSelectedSortByIDChanged()
		{
			base.OnSelectedSortByIDChanged();
			Prefs.Deals.SortBy = (DealsPrefs.SortByOption)SelectedSortByID;
		}

		protected override void OnSelectedSortDirectionChanged()
		{
			base.OnSelectedSortDirectionChanged();
			Prefs.Deals.SortDirection = BasePrefs.ToSortDirection(SelectedSortDirection);
		}

		protected override void OnSelectedGroupByIDChanged()
		{
			base.OnSelectedGroupByIDChanged();
			Prefs.Deals.GroupBy = (DealsPrefs.GroupByOption)SelectedGroupByID;
		}

		public override void SaveListPageInfo()
		{
			base.SaveListPageInfo();
			if (this.GridSplitterRightSideControl != null && this.VisibilityMiniList == Visibility.Visible && this.RightSideHeightPercent != 0)
				Prefs.Deals.RightSidePercent = this.RightSideHeightPercent;
			if (!this.IsPicker && !this.IsFloating && string.IsNullOrEmpty(this.SearchText))
				Prefs.Deals.ListLastRecordID = this.SelectedRecordID;
		}

		protected override void OnRecordsLoaded()
		{
			base.OnRecordsLoaded();
			DealStageFilterButtonControl.RecordCount = (int)this.RecordCount;
			if (Prefs.Deals.ListLastRecordID != 0 && !this.IsPicker && ListControl.SelectedItem == null && !this.IsFloating && string.IsNullOrEmpty(this.SearchText) && !this.IsMiniMode)
			{
				ListControl.SelectedValue = Prefs.Deals.ListLastRecordID;
				ScrollToSelectedIndex();
			}
		}

		protected override void OnUserFilterIdsChanged()
		{
			base.OnUserFilterIdsChanged();
			Prefs.Deals.UserFilter = UserFilterIds;
		}

		protected override PageParameters GetAddRecordParameters()
		{
			PageParameters ppResult = base.GetAddRecordParameters() ?? new PageParameters();
			if (this.CategoryFilterList != null && CategoryFilterList.Count > 0 && string.IsNullOrEmpty(Prefs.Deals.DefaultCategory))
			{
				List<string> listCategoryFilters = new List<string>(CategoryFilterList);
				listCategoryFilters.Remove(Constants.DB.CATEGORY_NO_FILTER);
				ppResult[QuaviRex.Constants.IntentKeys.PARAMETER_CATEGORIES] = BaseTable.NormalizeList(listCategoryFilters);
			}
			return ppResult;
		}

		protected override void OnCopyRecord(long lID)
		{
			base.OnCopyRecord(lID);
			string s = CopyRecord.DealToString(lID);
			if (!string.IsNullOrWhiteSpace(s))
				ClipboardHelper.SetText(s);
		}

		protected override void OnCopyRecords(List<long> listIds)
		{
			base.OnCopyRecords(listIds);
			List<string> listText = new List<string>();
			foreach (long lID in listIds)
				listText.Add(CopyRecord.DealToString(lID));
			string sText = string.Join("\r\n\r\n", listText);
			if (!string.IsNullOrWhiteSpace(sText))
				ClipboardHelper.SetText(sText);
		}

		protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
		{
			base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);
			this.DBMonitorRefreshNextImmediately = true;
			int iRecordsRestored = App.DB.Deals.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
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
			values[Deals.Fields.USERID] = listOwnerIds[0];
			values[Deals.Fields.MULTIUSERID] = BaseTable.ToMultiUserID(ownerInfos);
			values[Deals.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow);
			App.DB.Deals.UpdateRecord(lID, values);
			OnRecordChanged(BaseTable.RecordType.Deal, lID);
		}
		#endregion
	}
}
