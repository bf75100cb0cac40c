using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Pages.SettingPages;
using QuaviRex.Prefs;

namespace QuaviRex.Pages.TaskPages
{
	/// <summary>
	/// Base edit page for tasks; the 2019 and 2020 layouts share it, and the Tasks UIFormat
	/// preference picks which one is opened.
	/// </summary>
	public abstract class TaskEditPage : BaseEditPage
	{
		private const string TAG = "TaskEditPage";

		/// <summary>
		/// The edit page of the task UI format set in preferences; null when the format matches
		/// neither case.
		/// </summary>
		public static Uri NAVIGATE_URI
		{
			get
			{
				Uri uri = null;
				switch (App.Prefs.Tasks.UIFormat)
				{
					case BasePrefs.UIFormatMode.Format2019:
						uri = TaskEditPage2019.NAVIGATE_URI;
						break;
					case BasePrefs.UIFormatMode.Format2020:
						uri = TaskEditPage2020.NAVIGATE_URI;
						break;
				}
				return uri;
			}
		}

		/// <summary>
		/// Size of the page of the current task UI format, or Size.Empty when the format matches
		/// neither.
		/// </summary>
		public static new Size DefaultSize
		{
			get
			{
				Size size = Size.Empty;
				switch (App.Prefs.Tasks.UIFormat)
				{
					case BasePrefs.UIFormatMode.Format2019:
						// The 2019 layout has no size of its own (TaskEditPage2019.DefaultSize would be
						// this property again): fixed width, height sized to content.
						size = new Size(600, 0);
						break;
					case BasePrefs.UIFormatMode.Format2020:
						size = TaskEditPage2020.DefaultSize;
						break;
				}
				return size;
			}
		}

		/// <summary>
		/// Opens a task (0 = a new one) in a dialog; parametersExtra carries defaults or the copy
		/// source.
		/// </summary>
		public static void Show(Window parent, long lTaskID, PageParameters parametersExtra = null)
		{
			Uri uri = NAVIGATE_URI;
			if (uri == null)
				return;
			PageParameters parameters = new PageParameters(parametersExtra);
			parameters[PARAMETER_ID] = lTaskID;
			Size size = DefaultSize;
			// A side of 0 (or an empty size) is sized to content.
			bool bWidth = !size.IsEmpty && size.Width > 0;
			bool bHeight = !size.IsEmpty && size.Height > 0;
			SizeToContent stc = bWidth ? (bHeight ? SizeToContent.Manual : SizeToContent.Height) : (bHeight ? SizeToContent.Width : SizeToContent.WidthAndHeight);
			DialogWindow dialog = new DialogWindow(uri, App.GetString("DejaTasks"), parameters, stc, size.IsEmpty ? new Size(0, 0) : size, uri.ToString() + "_editDialog");
			if (parent != null)
				dialog.Owner = parent;
			dialog.CenterWindowIfNearEdge = true;
			dialog.HideTitleBarOnDeactivate = false;
			dialog.ShowDialog();
		}

		#region Page members
		protected override string UserIDField { get { return PARAMETER_USER_ID; } }
		protected override string NoteField { get { return Tasks.Fields.NOTE; } }
		protected override string PrivateField { get { return Tasks.Fields.PRIVATE; } }
		protected override bool SupportsRecordTemplates { get { return true; } }

		/// <summary>
		/// Percentage before the task was checked complete, restored when it is unchecked.
		/// </summary>
		protected long PercentCompleteOld;
		/// <summary>
		/// Completed flag as loaded; the save completes through CompleteTask when it changed.
		/// </summary>
		protected bool IsCompletedPrevious;

		private List<PriorityOption> _PriorityOptions;
		/// <summary>
		/// Priority choices of the priority style; none for the alpha style, which uses
		/// PriorityStringOptions.
		/// </summary>
		public List<PriorityOption> PriorityOptions
		{
			get
			{
				if (_PriorityOptions == null)
				{
					switch (Prefs.Tasks.PriorityStyle)
					{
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

		private List<BaseOption<long>> _PriorityStringOptions;
		/// <summary>
		/// "None", the stored priority strings, and the manage entry.
		/// </summary>
		public List<BaseOption<long>> PriorityStringOptions
		{
			get
			{
				if (_PriorityStringOptions == null)
				{
					_PriorityStringOptions = new List<BaseOption<long>>();
					_PriorityStringOptions.Add(new BaseOption<long>(App.GetString("None"), 0));
					using (DataTable table = App.DB.PriorityStrings.GetRecords(null, null, PriorityStrings.Fields.NAME))
					{
						if (table != null)
						{
							foreach (DataRow row in table.Rows)
								_PriorityStringOptions.Add(new BaseOption<long>(row[PriorityStrings.Fields.NAME] as string, (long)row[PriorityStrings.Fields.ID]));
						}
					}
					_PriorityStringOptions.Add(new BaseOption<long>("< " + App.GetString("Manage") + " >", OPTION_MANAGE));
				}
				return _PriorityStringOptions;
			}
		}

		public List<EmojiOption> EmojiOptions
		{
			get { return EmojiOption.All; }
		}

		/// <summary>
		/// The recurrence type read from and written into rrule, anchored on the recurrence start
		/// (or the due date while that is unset) as CompleteTask anchors it.
		/// </summary>
		public long RecurrenceType
		{
			get { return new RecurringHelper(GetFieldString(Tasks.Fields.RRULE, null), RecurrenceStart).m_iRecurrenceType; }
			set
			{
				RecurringHelper rHelper = new RecurringHelper(GetFieldString(Tasks.Fields.RRULE, null), RecurrenceStart);
				rHelper.m_iRecurrenceType = (int)value;
				SetFieldString(Tasks.Fields.RRULE, rHelper.toRRule());
			}
		}

		private DateTime RecurrenceStart
		{
			get
			{
				long lStart = GetFieldLong(Tasks.Fields.RECURRENCE_START_DATE, 0);
				return BaseTable.ToDateTime(lStart != 0 ? lStart : GetFieldLong(Tasks.Fields.DUE_TIME, 0));
			}
		}

		public TaskEditPage()
		{
			PageRecordType = BaseTable.RecordType.Task;
		}

		/// <summary>
		/// Runs when the completed field changed; the 2020 layout keeps percent and status in
		/// step.
		/// </summary>
		protected virtual void OnCompletedChanged()
		{
		}
		#endregion

		#region Record
		protected override DataTable LoadRecord()
		{
			return App.DB.Tasks.GetRecord(RecordID);
		}

		protected override bool InitializeDefaultValuesForDataRow(DataRow row)
		{
			base.InitializeDefaultValuesForDataRow(row);
			return InitializeDefaultValuesFromDB(row, App.DB.Tasks.DefaultValues);
		}

		protected override void InitializeDefaultValues()
		{
			base.InitializeDefaultValues();
			string sMultiCategory = null;
			if (Parameters.Contains(PARAMETER_CATEGORIES))
				sMultiCategory = Parameters.GetString(PARAMETER_CATEGORIES, null);
			else if (!string.IsNullOrEmpty(Prefs.Tasks.DefaultCategory) && Prefs.Tasks.DefaultCategory != "-")
				sMultiCategory = BaseTable.NormalizeList(Prefs.Tasks.DefaultCategory);
			if (!string.IsNullOrWhiteSpace(sMultiCategory))
			{
				SetField(Tasks.Fields.MULTICATEGORY, BaseTable.NormalizeList(sMultiCategory));
				SetField(Tasks.Fields.CATEGORY, BaseTable.FirstInList(sMultiCategory));
			}
			if (Parameters.Contains(PARAMETER_USER_ID))
				SetField(PARAMETER_USER_ID, Parameters.GetLong(PARAMETER_USER_ID, 0));
		}

		protected override void InitializeImportedFields()
		{
			base.InitializeImportedFields();
			if (Parameters.Contains(PARAMETER_SUBJECT))
				SetField(Tasks.Fields.SUBJECT, Parameters.GetString(PARAMETER_SUBJECT, null));
			if (Parameters.Contains(PARAMETER_NOTE))
				SetField(Tasks.Fields.NOTE, Parameters.GetString(PARAMETER_NOTE, null));
			if (Parameters.Contains(PARAMETER_DATE) && Parameters.GetLong(PARAMETER_DATE, 0) != 0)
				SetField(Tasks.Fields.DUE_TIME, Parameters.GetLong(PARAMETER_DATE, 0));
			if (Parameters.Contains(PARAMETER_STARTTIME))
				SetField(Tasks.Fields.START_TIME, Parameters.GetLong(PARAMETER_STARTTIME, 0));
			if (Parameters.Contains(PARAMETER_DUETIME))
				SetField(Tasks.Fields.DUE_TIME, Parameters.GetLong(PARAMETER_DUETIME, 0));
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();
			MoreMode = Prefs.Tasks.ShowMoreByDefault ? SaveCancelMoreBaseControl.MoreModeOption.More : SaveCancelMoreBaseControl.MoreModeOption.Less;
		}

		protected override void OnRecordLoaded()
		{
			base.OnRecordLoaded();
			PercentCompleteOld = GetFieldLong(Tasks.Fields.PERCENT_COMPLETE, 0);
			IsCompletedPrevious = GetFieldLong(Tasks.Fields.COMPLETED, 0) == 1;
			// The recurrence bar read rrule before the record was there.
			OnPropertyChanged(nameof(RecurrenceType));
		}

		protected override bool IsCopyField(string sField)
		{
			bool bResult = base.IsCopyField(sField);
			if (Tasks.Fields.ID.Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
				Tasks.Fields.EXTERNAL_ID.Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
				Tasks.Fields.MODIFIED_HH.Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
				Tasks.Fields.MODIFIED_PC.Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
				Tasks.Fields.WIRELESSID.Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
				"createDate".Equals(sField, StringComparison.InvariantCultureIgnoreCase))
				bResult = false;
			return bResult;
		}

		public override void SaveRecord()
		{
			base.SaveRecord();
			if (!IsSaveAllowed)
				return;
			if (IsTemplate)
			{
				SaveTemplate(App.DB.Tasks.ToTemplate(ChangedFields));
				return;
			}
			if (Prefs.App.MultiUserEnabled)
			{
				DateTime dtLastPing;
				long lUserID = GetFieldLong(PARAMETER_USER_ID, 0);
				if (!IsUserPingRecent(lUserID, out dtLastPing) && !ShowUserPingOldMessage(lUserID, dtLastPing))
				{
					CloseOnSave = false;
					return;
				}
			}
			if (IsChanged || (IsRecordNew && ChangedFields.Count > 0 && IsCopiedRecord))
			{
				if (RecordID == 0 && Prefs.App.MultiUserEnabled && Prefs.App.MultiUserDefaultOwnerToUser && !ChangedFields.ContainsKey(PARAMETER_USER_ID))
					ChangedFields[PARAMETER_USER_ID] = App.CurrentUserID;
				ChangedFields[Tasks.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow, true);
				if (ChangedFields.ContainsKey(Tasks.Fields.MULTICATEGORY))
					ChangedFields[Tasks.Fields.CATEGORY] = BaseTable.FirstInList(ChangedFields[Tasks.Fields.MULTICATEGORY] as string);
				bool bNew = RecordID == 0;
				if (bNew)
					ChangedFields["createDate"] = ChangedFields[Tasks.Fields.MODIFIED_HH];
				LogChangedFields();
				if (bNew)
				{
					RecordID = App.DB.Tasks.AddRecord(ChangedFields);
					OnRecordAdded(BaseTable.RecordType.Task, RecordID);
				}
				else
				{
					App.DB.Tasks.UpdateRecord(RecordID, ChangedFields);
					OnRecordChanged(BaseTable.RecordType.Task, RecordID);
				}
				// A changed completed flag goes through CompleteTask, which moves a recurring task
				// on to its next date and sets its alarm, as the list and the view do.
				bool bIsCompleted = GetFieldLong(Tasks.Fields.COMPLETED, 0) == 1;
				if (bIsCompleted != IsCompletedPrevious
					&& (!bIsCompleted || !Prefs.Histories.UseCompletionDialog || HistoryPages.HistoryEditMiniPage.ShowCompletionDialog(BaseTable.RecordType.Task, RecordID)))
				{
					App.DB.CompleteTask(RecordID, bIsCompleted);
					OnRecordChanged(BaseTable.RecordType.Task, RecordID);
				}
				else
					App.DB.UpdateAlarms(BaseTable.RecordType.Task, RecordID);
			}
			if (SaveAttachmentItems(PageRecordType, RecordID, AttachmentList.ToList()))
				App.DB.Tasks.TouchRecord(RecordID);

			string sMRU = Prefs.Tasks.MRUSubject;
			if (Prefs.General.UseAutocomplete && ChangedFields.ContainsKey(Tasks.Fields.SUBJECT)
				&& UpdateAutoCompleteMRU(GetFieldString(Tasks.Fields.SUBJECT, null), ref sMRU))
				Prefs.Tasks.MRUSubject = sMRU;
		}

		protected override string GetRecordDisplayString(long lID)
		{
			using (DataTable table = App.DB.Tasks.GetRecord(lID))
			{
				if (table != null && table.Rows.Count > 0)
					return table.Rows[0][Tasks.Fields.SUBJECT] as string ?? "";
			}
			return "";
		}

		protected override void DeleteRecord()
		{
			if (RecordID != 0)
				App.DB.Tasks.DeleteRecord(RecordID);
			OnRecordDeleted(BaseTable.RecordType.Task, RecordID);
		}

		protected override string GetDeleteConfirmationMessage(long lID)
		{
			return App.GetString("DeleteConfirmationTask", GetRecordDisplayString(lID));
		}

		protected override void AddDefaultContact(long lContactID, string sContactName, string sMultiCategory, string sLocation, string sLocationName, string sLocationCompany, string sLocationStreet, string sLocationCity, string sLocationState, string sLocationZip, string sLocationCountry, long lLocationMapType, string sLocationMapFile, string sLocationMapFileOther, double dLocationLatitude, double dLocationLongitude, bool bPrivate)
		{
			base.AddDefaultContact(lContactID, sContactName, sMultiCategory, sLocation, sLocationName, sLocationCompany, sLocationStreet, sLocationCity, sLocationState, sLocationZip, sLocationCountry, lLocationMapType, sLocationMapFile, sLocationMapFileOther, dLocationLatitude, dLocationLongitude, bPrivate);
			AddDefaultContacts(BaseTable.NormalizeList(lContactID.ToString()), BaseTable.NormalizeList(sContactName), sMultiCategory, sLocation, sLocationName, sLocationCompany, sLocationStreet, sLocationCity, sLocationState, sLocationZip, sLocationCountry, lLocationMapType, sLocationMapFile, sLocationMapFileOther, dLocationLatitude, dLocationLongitude, bPrivate);
		}

		protected override void AddDefaultContacts(string sMultiContactIds, string sMultiContactNames, string sMultiCategory, string sLocation, string sLocationName, string sLocationCompany, string sLocationStreet, string sLocationCity, string sLocationState, string sLocationZip, string sLocationCountry, long lLocationMapType, string sLocationMapFile, string sLocationMapFileOther, double dLocationLatitude, double dLocationLongitude, bool bPrivate)
		{
			base.AddDefaultContacts(sMultiContactIds, sMultiContactNames, sMultiCategory, sLocation, sLocationName, sLocationCompany, sLocationStreet, sLocationCity, sLocationState, sLocationZip, sLocationCountry, lLocationMapType, sLocationMapFile, sLocationMapFileOther, dLocationLatitude, dLocationLongitude, bPrivate);
			SetField(Tasks.Fields.MULTICONTACTIDS, BaseTable.NormalizeList(sMultiContactIds));
			SetField(Tasks.Fields.MULTICONTACTNAMES, BaseTable.NormalizeList(sMultiContactNames));
			if (!string.IsNullOrEmpty(sMultiCategory))
			{
				SetField(Tasks.Fields.MULTICATEGORY, BaseTable.NormalizeList(sMultiCategory));
				SetField(Tasks.Fields.CATEGORY, BaseTable.FirstInList(sMultiCategory));
			}
			SetField(Tasks.Fields.LOCATION, sLocation);
			SetField(Tasks.Fields.LOCATION_NAME, sLocationName);
			SetField(Tasks.Fields.LOCATION_COMPANY, sLocationCompany);
			SetField(Tasks.Fields.LOCATION_STREET, sLocationStreet);
			SetField(Tasks.Fields.LOCATION_CITY, sLocationCity);
			SetField(Tasks.Fields.LOCATION_STATE, sLocationState);
			SetField(Tasks.Fields.LOCATION_ZIP, sLocationZip);
			SetField(Tasks.Fields.LOCATION_COUNTRY, sLocationCountry);
			SetField(Tasks.Fields.LOCATION_MAPTYPE, lLocationMapType);
			SetField(Tasks.Fields.LOCATION_MAPFILE, sLocationMapFile);
			SetField(Tasks.Fields.LOCATION_MAPFILE_OTHER, sLocationMapFileOther);
			SetField(Tasks.Fields.LOCATION_LATITUDE, dLocationLatitude);
			SetField(Tasks.Fields.LOCATION_LONGITUDE, dLocationLongitude);
			if (bPrivate && Prefs.Privacy.AutoPrivate != PrivacyPrefs.AutoPrivateMode.Off
				&& (Prefs.Privacy.AutoPrivate == PrivacyPrefs.AutoPrivateMode.On || ShowAutoPrivatePrompt()))
				SetField(Tasks.Fields.PRIVATE, 1L);
		}
		#endregion

		#region XAML handlers
		protected void ButtonDateAndTime_Click(object sender, RoutedEventArgs e)
		{
			AddDateTimeStamp(Tasks.Fields.NOTE, NoteFieldControl);
		}

		protected void CheckBoxCompleted_Checked(object sender, RoutedEventArgs e)
		{
			// The box follows the completed binding: a load that ticks it changes nothing.
			if (GetFieldLong(Tasks.Fields.COMPLETED, 0) != 1)
			{
				SetField(Tasks.Fields.COMPLETED, 1L);
			}
		}

		protected void CheckBoxCompleted_Unchecked(object sender, RoutedEventArgs e)
		{
			if (GetFieldLong(Tasks.Fields.COMPLETED, 0) != 0)
			{
				SetField(Tasks.Fields.COMPLETED, 0L);
			}
		}

		/// <summary>
		/// Puts the picked emoji in front of the subject in place of the subject's own emoji (as the
		/// event page reads it); the blank entry just removes it. Value 0 opens the emoji list editor.
		/// </summary>
		protected void ComboBoxEmoji_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems == null || e.AddedItems.Count == 0 || !(e.AddedItems[0] is EmojiOption option))
				return;
			if (option.Value == 0)
			{
				EventSettingsPage.ShowEmojiEditList(ParentWindow);
				OnPropertyChanged(nameof(EmojiOptions));
				return;
			}
			string sSubject = (GetFieldString(Tasks.Fields.SUBJECT, "") ?? "").RemoveEmojis().TrimStart();
			SetField(Tasks.Fields.SUBJECT, string.IsNullOrEmpty(option.Name) ? sSubject : option.Name + " " + sSubject);
		}

		/// <summary>
		/// Layout of the emoji picker: the emojis in a roughly square grid.
		/// </summary>
		protected void EmojiGrid_Loaded(object sender, RoutedEventArgs e)
		{
			Grid grid = sender as Grid;
			if (grid == null || grid.Children.Count == 0)
				return;
			int iCols = (int)(Math.Sqrt(grid.Children.Count) + 0.5);
			int iRows = (grid.Children.Count + iCols - 1) / iCols;
			if (grid.RowDefinitions.Count == 0)
				for (int i = 0; i < iRows; i++)
					grid.RowDefinitions.Add(new RowDefinition());
			if (grid.ColumnDefinitions.Count == 0)
				for (int i = 0; i < iCols; i++)
					grid.ColumnDefinitions.Add(new ColumnDefinition());
			for (int i = 0; i < grid.Children.Count; i++)
			{
				Grid.SetColumn(grid.Children[i], i % iCols);
				Grid.SetRow(grid.Children[i], i / iCols);
			}
		}

		/// <summary>
		/// Stores the picked priority string; the manage entry opens the priority list and picks
		/// what was chosen there.
		/// </summary>
		protected void ComboBoxPriorityString_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (IsOptionManagerOption(sender, e))
			{
				long lSelected = ShowOptionManagerDialog(TaskPriorityListPage.NAVIGATE_URI, sender, e);
				_PriorityStringOptions = null;
				OnPropertyChanged(nameof(PriorityStringOptions));
				BaseOption<long> selected = PriorityStringOptions.FirstOrDefault(o => o.Value == lSelected);
				if (sender is ComboBox combo)
					combo.SelectedItem = selected;
				SetField(Tasks.Fields.PRIORITY_STRING, selected != null && selected.Value != 0 ? selected.Name : "");
				return;
			}
			if (e.AddedItems != null && e.AddedItems.Count > 0 && e.AddedItems[0] is BaseOption<long> option)
				SetField(Tasks.Fields.PRIORITY_STRING, option.Value == 0 ? "" : option.Name);
		}

		/// <summary>
		/// Keeps the percentage between 0 and 100 and the completed flag in step with it.
		/// </summary>
		protected void TextBoxPercentComplete_TextChanged(object sender, TextChangedEventArgs e)
		{
			VerifyNumber_TextChanged(sender, e, 0L, 100L);
			long lPercent;
			if (sender is TextBox textBox && long.TryParse(textBox.Text, out lPercent))
			{
				long lCompleted = lPercent >= 100 ? 1L : 0L;
				if (GetFieldLong(Tasks.Fields.COMPLETED, 0) != lCompleted)
				{
					// The completed change resets the percentage; the typed one stays.
					SetField(Tasks.Fields.COMPLETED, lCompleted);
					SetField(Tasks.Fields.PERCENT_COMPLETE, lPercent);
				}
			}
		}
		#endregion
	}
}
