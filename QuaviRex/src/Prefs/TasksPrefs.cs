/*
 * Typed task-list preferences layered over the stored per-user values in BasePrefs. Each property
 * reads its key through GetUserPrefInt, GetUserPrefBool or GetUserPrefStr with a fixed default and
 * writes it back with SetUserPref. Enum options are stored as long values and cast back when read.
 * PreferenceNames holds the stored key strings, so changing a constant means values saved under
 * the old key are no longer read. GridFieldList and CategoryFilter normalize list text before
 * saving it.
 */
using QuaviRex.Database;
using QuaviRex.Pages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaviRex.Prefs
{
	public class TasksPrefs: BasePrefs
	{

		#region --------------> PreferenceNames <--------------
		/// <summary>
		/// These strings are the stored keys and do not follow the constant names, e.g. ShowActive
		/// is stored as "taskShowOptions" and RolloverTime as "newDayTime".
		/// </summary>
		public class PreferenceNames
		{
			public const string ShowCompleted = "taskShowCompleted";
			public const string PriorityStyle = "priorityStyle";
			public const string LastListView = "taskLastListView";
			public const string ShowActive = "taskShowOptions";
			public const string ShowPastDue = "taskShowOptionsPastDue";
			public const string ShowNoDueDate = "taskShowOptionsNoDueDate";
			public const string SortBy = "TaskSortOrder";
			public const string GroupBy = "groupByTasks";
			public const string SearchField = "taskSearchFields";
			public const string GridFieldList = "taskGridFieldList";
			public const string CategoryFilter = "taskCategoryFilter";
			public const string RolloverCalls = "taskRolloverCalls";
			public const string ListLastRecordID = "taskListLastRecordID";
			public const string SortDirection = "taskSortDirection";
			public const string ShowTasksOnWeek = "taskShowTasksOnWeek";
			public const string WeekTaskHeight = "taskWeekTaskHeight";
			public const string ListViewWidth = "taskListViewWidth";
			public const string GridSortField = "taskGridSortField";
			public const string GridSortDirection = "taskGridSortDirection";
			public const string UserFilter = "taskUserFilter";
			public const string ShowMonthViewOnList = "taskShowMonthViewOnList";
			public const string SearchIgnoreFilter = "taskSearchIgnoreFilter";
			public const string StrikethroughCompleted = "taskStrikeThroughCompleted";
			public const string ShowCompletedAtBottom = "taskShowCompletedAtBottom";
			public const string LaunchListInSearchMode = "launchInSearchTasks";
			public const string DefaultCategory = "defaultCategoryTask";
			public const string ShowMoreByDefault = "taskShowMoreByDefault";
			public const string UIFormat = "taskUIFormat";
			public const string OpenViewOnSelection = "taskOpenViewOnSelection";
			public const string GridColumnWidths = "taskGridColumnWidths";
			public const string DefaultActivityType = "taskDefaultActivityType";
			public const string WordWrap = "taskWordWrap";
			public const string DefaultStartDate = "taskDefaultStartDate";
			public const string DefaultDueDate = "taskDefaultDueDate";
			public const string ShowDots = "taskShowDots";
			public const string QueryFilter = "taskQueryFilter";
			public const string RightSidePercent = "taskRightSidePercent";
			public const string MRUSubject = "taskMRUSubject";
			public const string MRUSearch = "taskMRUSearch";
			public const string ClearAlarmOnRollover = "taskRolloverClearAlarm";
			public const string RolloverAuto = "taskRolloverAuto";
			public const string ShowCallAsTaskType = "taskShowCallAsTaskType";
			public const string ShowTasksOnMonth = "taskShowTasksOnMonth";
			public const string RolloverTime = "newDayTime";
			public const string RolloverDate = "taskRolloverDate";
		}
		#endregion

		#region --------------> ShowCompletedOption<--------------
		/// <summary>
		/// The numbers are what gets saved, so existing members must keep their values and new
		/// members need numbers not used before.
		/// </summary>
		public enum ShowCompletedOption {
			None=0,
			All=1,
			Days1=2,
			Days2=3,
			Days5=4,
			Days10=5,
			Days30=6,
			Today=7
		};
		#endregion

		#region --------------> PriorityStyleOption <--------------
		public enum PriorityStyleOption
		{
			Basic = 0,
			Numeric = 1,
			Alpha = 2,
		};
		#endregion

		#region --------------> ShowActiveOption <--------------
		/// <summary>
		/// Values 1 and 4 to 6 are unused; they must not be reused for other meanings while older
		/// saved numbers may still exist.
		/// </summary>
		public enum ShowActiveOption {
			All = 0,
			Next7Days = 2,
			Today = 3,
			Next30Days = 7,
			Next90Days = 8,
			Next3Days = 9
		};
		#endregion

		#region --------------> ShowPastDueOption <--------------
		/// <summary>
		/// Numbering jumps from 1 to 9; since the getter casts the stored number directly, a number
		/// with no member comes back as an undefined enum value, not the default.
		/// </summary>
		public enum ShowPastDueOption {
			All = 0,
			Past7Days = 1,
			Past1Day = 9,
			Past2Days = 10,
			Past30Days = 11,
			None = 12
		};
		#endregion

		#region --------------> SortByOption <--------------
		public enum SortByOption {
			None = 0,
			Subject = 1,
			Priority = 2,
			Status = 3,
			DueDate = 4,
			StartDate = 5,
			AlarmDate = 6,
			PercentComplete = 7,
			Category = 8,
			Project = 9,
			MostRecent = 10,
			CreateDate = 11,
		};
		#endregion

		#region --------------> GroupByOption <--------------
		public enum GroupByOption {
			None = 0,
			Location = 1,
			Category = 2,
			Priority = 3,
			Status = 4,
			Contacts = 5,
			DueDate = 6,
			StartDate = 7,
			GTDStatus = 8,
			Project = 9,
		};
		#endregion

		#region --------------> SearchFieldOption <--------------
		public enum SearchFieldOption {
			Subject = 0,
			SubjectNotes = 1,
			All = 2,
			Project = 3
		};
		#endregion

		#region --------------> DefaultDateOption <--------------
		public enum DefaultDateOption {
			None = 0,
			Today = 1,
		};
		#endregion

		#region --------------> TasksPrefs <--------------
		/// <summary>
		/// Semicolon-separated column keys, used when no grid field list has been stored.
		/// </summary>
		private const string GridListDefault = "subject;priority;startTimestamp;location;completed;alarmDateTime;status;percentComplete;modifiedHH";
		/// <summary>
		/// The two special CategoryFilter values: "*" for all categories and "-" for unfiled; the
		/// setter stores them exactly as given.
		/// </summary>
		public const string CATEGORY_FILTER_ALL = "*";
		public const string CATEGORY_FILTER_UNFILED = "-";

		/// <summary>
		/// Passes both value dictionaries to BasePrefs unchanged; this class keeps no state of its
		/// own.
		/// </summary>
		public TasksPrefs(Dictionary<string, PrefValue> prefValues, Dictionary<string, PrefValue> userPrefValues)
			: base(prefValues, userPrefValues)
		{
		}

		public ShowCompletedOption ShowCompleted
		{
			get
			{
				// Defaults to All when nothing is stored; a stored number is cast as it is without
				// checking it against the enum.
				return (ShowCompletedOption)GetUserPrefInt(PreferenceNames.ShowCompleted, (long)ShowCompletedOption.All);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowCompleted, (long)value);
			}
		}

		public PriorityStyleOption PriorityStyle
		{
			get
			{
				return (PriorityStyleOption)GetUserPrefInt(PreferenceNames.PriorityStyle, (long)PriorityStyleOption.Basic);
			}
			set
			{
				SetUserPref(PreferenceNames.PriorityStyle, (long)value);
			}
		}

		public LastListViewOption LastListView
		{
			get
			{
				// Defaults to the 0 value of LastListViewOption.
				return (LastListViewOption)GetUserPrefInt(PreferenceNames.LastListView, 0);
			}
			set
			{
				SetUserPref(PreferenceNames.LastListView, (long)value);
			}
		}

		public ShowActiveOption ShowActive
		{
			get
			{
				// Defaults to All, value 0.
				return (ShowActiveOption)GetUserPrefInt(PreferenceNames.ShowActive, (long)ShowActiveOption.All);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowActive, (long)value);
			}
		}

		public ShowPastDueOption ShowPastDue
		{
			get
			{
				return (ShowPastDueOption)GetUserPrefInt(PreferenceNames.ShowPastDue, (long)ShowPastDueOption.All);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowPastDue, (long)value);
			}
		}

		public Boolean ShowNoDueDate
		{
			get
			{
				// Tasks without a due date are shown unless this is turned off.
				return GetUserPrefBool(PreferenceNames.ShowNoDueDate, true);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowNoDueDate, value);
			}
		}

		public SortByOption SortBy
		{
			get
			{
				// Defaults to DueDate when no sort has been saved.
				return (SortByOption)GetUserPrefInt(PreferenceNames.SortBy, (long)SortByOption.DueDate);
			}
			set
			{
				SetUserPref(PreferenceNames.SortBy, (long)value);
			}
		}

		public SortDirectionOption SortDirection
		{
			get
			{
				// Defaults to the 0 value of SortDirectionOption.
				return (SortDirectionOption)GetUserPrefInt(PreferenceNames.SortDirection, 0);
			}
			set
			{
				SetUserPref(PreferenceNames.SortDirection, (long)value);
			}
		}

		public GroupByOption GroupBy
		{
			get
			{
				return (GroupByOption)GetUserPrefInt(PreferenceNames.GroupBy, (long)GroupByOption.None);
			}
			set
			{
				SetUserPref(PreferenceNames.GroupBy, (long)value);
			}
		}

		public SearchFieldOption SearchField
		{
			get
			{
				// Defaults to SubjectNotes.
				return (SearchFieldOption)GetUserPrefInt(PreferenceNames.SearchField, (long)SearchFieldOption.SubjectNotes);
			}
			set
			{
				SetUserPref(PreferenceNames.SearchField, (long)value);
			}
		}

		public String GridFieldList
		{
			get
			{
				return GetUserPrefStr(PreferenceNames.GridFieldList, GridListDefault);
			}
			set
			{
				// Stored through BaseTable.NormalizeList while the getter returns the text
				// unchanged, so a read after a set returns the normalized form, not the exact text
				// passed in.
				SetUserPref(PreferenceNames.GridFieldList, BaseTable.NormalizeList(value));
			}
		}

		public String CategoryFilter
		{
			get
			{
				// Defaults to "*", all categories.
				return GetUserPrefStr(PreferenceNames.CategoryFilter, CATEGORY_FILTER_ALL);
			}
			set
			{
				// Only real category lists are normalized; "*" and "-" are stored verbatim so
				// later reads still compare equal to the constants.
				SetUserPref(PreferenceNames.CategoryFilter, !CATEGORY_FILTER_ALL.Equals(value) && !CATEGORY_FILTER_UNFILED.Equals(value) ? BaseTable.NormalizeList(value) : value);
			}
		}

		public Boolean RolloverCalls
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.RolloverCalls, false);
			}
			set
			{
				SetUserPref(PreferenceNames.RolloverCalls, value);
			}
		}

		public long ListLastRecordID
		{
			get
			{
				// 0 when no record has been remembered.
				return GetUserPrefInt(PreferenceNames.ListLastRecordID, 0);
			}
			set
			{
				SetUserPref(PreferenceNames.ListLastRecordID, value);
			}
		}

		public Boolean ShowTasksOnWeek
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ShowTasksOnWeek, false);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowTasksOnWeek, value);
			}
		}

		public long WeekTaskHeight
		{
			get
			{
				// 0 when no height has been saved.
				return GetUserPrefInt(PreferenceNames.WeekTaskHeight, 0);
			}
			set
			{
				SetUserPref(PreferenceNames.WeekTaskHeight, value);
			}
		}

		public long ListViewWidth
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.ListViewWidth, 0);
			}
			set
			{
				SetUserPref(PreferenceNames.ListViewWidth, value);
			}
		}

		public String GridSortField
		{
			get
			{
				// Null when no grid sort field has been saved.
				return GetUserPrefStr(PreferenceNames.GridSortField, null);
			}
			set
			{
				SetUserPref(PreferenceNames.GridSortField, value);
			}
		}

		public SortDirectionOption GridSortDirection
		{
			get
			{
				// Defaults to the 0 value of SortDirectionOption, kept apart from the list's
				// SortDirection.
				return (SortDirectionOption)GetUserPrefInt(PreferenceNames.GridSortDirection, 0);
			}
			set
			{
				SetUserPref(PreferenceNames.GridSortDirection, (long)value);
			}
		}

		public String UserFilter
		{
			get
			{
				return GetUserPrefStr(PreferenceNames.UserFilter, null);
			}
			set
			{
				SetUserPref(PreferenceNames.UserFilter, value);
			}
		}

		public Boolean ShowMonthViewOnList
		{
			get
			{
				// Defaults to true.
				return GetUserPrefBool(PreferenceNames.ShowMonthViewOnList, true);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowMonthViewOnList, value);
			}
		}

		public Boolean SearchIgnoreFilter
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.SearchIgnoreFilter, false);
			}
			set
			{
				SetUserPref(PreferenceNames.SearchIgnoreFilter, value);
			}
		}

		public Boolean StrikethroughCompleted
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.StrikethroughCompleted, false);
			}
			set
			{
				SetUserPref(PreferenceNames.StrikethroughCompleted, value);
			}
		}

		public Boolean ShowCompletedAtBottom
		{
			get
			{
				// Defaults to true.
				return GetUserPrefBool(PreferenceNames.ShowCompletedAtBottom, true);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowCompletedAtBottom, value);
			}
		}

		public Boolean LaunchListInSearchMode
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.LaunchListInSearchMode, false);
			}
			set
			{
				SetUserPref(PreferenceNames.LaunchListInSearchMode, value);
			}
		}

		public String DefaultCategory
		{
			get
			{
				// The empty default matches the empty key of the first DefaultCategoryOptions
				// entry in BaseSettingsPage.
				return GetUserPrefStr(PreferenceNames.DefaultCategory, "");
			}
			set
			{
				SetUserPref(PreferenceNames.DefaultCategory, value);
			}
		}

		public Boolean ShowMoreByDefault
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ShowMoreByDefault, false);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowMoreByDefault, value);
			}
		}

		public UIFormatMode UIFormat
		{
			get
			{
				// Defaults to the UIFormatMode with value 1.
				return (UIFormatMode)GetUserPrefInt(PreferenceNames.UIFormat, 1);
			}
			set
			{
				SetUserPref(PreferenceNames.UIFormat, (long)value);
			}
		}

		public Boolean OpenViewOnSelection
		{
			get
			{
				// Defaults to true.
				return GetUserPrefBool(PreferenceNames.OpenViewOnSelection, true);
			}
			set
			{
				SetUserPref(PreferenceNames.OpenViewOnSelection, value);
			}
		}

		public String GridColumnWidths
		{
			get
			{
				return GetUserPrefStr(PreferenceNames.GridColumnWidths, "");
			}
			set
			{
				SetUserPref(PreferenceNames.GridColumnWidths, value);
			}
		}

		public String DefaultActivityType
		{
			get
			{
				return GetUserPrefStr(PreferenceNames.DefaultActivityType, "");
			}
			set
			{
				SetUserPref(PreferenceNames.DefaultActivityType, value);
			}
		}

		public Boolean WordWrap
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.WordWrap, false);
			}
			set
			{
				SetUserPref(PreferenceNames.WordWrap, value);
			}
		}

		public DefaultDateOption DefaultStartDate
		{
			get
			{
				// Defaults to None, so new tasks get no start date unless set.
				return (DefaultDateOption)GetUserPrefInt(PreferenceNames.DefaultStartDate, (long)DefaultDateOption.None);
			}
			set
			{
				SetUserPref(PreferenceNames.DefaultStartDate, (long)value);
			}
		}

		public DefaultDateOption DefaultDueDate
		{
			get
			{
				// Defaults to None, like DefaultStartDate.
				return (DefaultDateOption)GetUserPrefInt(PreferenceNames.DefaultDueDate, (long)DefaultDateOption.None);
			}
			set
			{
				SetUserPref(PreferenceNames.DefaultDueDate, (long)value);
			}
		}

		public Boolean ShowDots
		{
			get
			{
				// Defaults to true.
				return GetUserPrefBool(PreferenceNames.ShowDots, true);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowDots, value);
			}
		}

		public String QueryFilter
		{
			get
			{
				return GetUserPrefStr(PreferenceNames.QueryFilter, "");
			}
			set
			{
				SetUserPref(PreferenceNames.QueryFilter, value);
			}
		}

		public long RightSidePercent
		{
			get
			{
				// 0 when no split has been saved.
				return GetUserPrefInt(PreferenceNames.RightSidePercent, 0);
			}
			set
			{
				SetUserPref(PreferenceNames.RightSidePercent, value);
			}
		}

		public String MRUSubject
		{
			get
			{
				return GetUserPrefStr(PreferenceNames.MRUSubject, "");
			}
			set
			{
				SetUserPref(PreferenceNames.MRUSubject, value);
			}
		}

		public String MRUSearch
		{
			get
			{
				return GetUserPrefStr(PreferenceNames.MRUSearch, "");
			}
			set
			{
				SetUserPref(PreferenceNames.MRUSearch, value);
			}
		}

		public Boolean ClearAlarmOnRollover
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ClearAlarmOnRollover, false);
			}
			set
			{
				SetUserPref(PreferenceNames.ClearAlarmOnRollover, value);
			}
		}

		public Boolean RolloverAuto
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.RolloverAuto, false);
			}
			set
			{
				SetUserPref(PreferenceNames.RolloverAuto, value);
			}
		}

		public Boolean ShowCallAsTaskType
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ShowCallAsTaskType, false);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowCallAsTaskType, value);
			}
		}

		public Boolean ShowTasksOnMonth
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ShowTasksOnMonth, false);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowTasksOnMonth, value);
			}
		}

		public long RolloverTime
		{
			get
			{
				// Defaults to 360 when nothing is stored; its key "newDayTime" has no task prefix.
				return GetUserPrefInt(PreferenceNames.RolloverTime, 360);
			}
			set
			{
				SetUserPref(PreferenceNames.RolloverTime, value);
			}
		}

		public long RolloverDate
		{
			get
			{
				// 0 when no rollover date has been stored.
				return GetUserPrefInt(PreferenceNames.RolloverDate, 0);
			}
			set
			{
				SetUserPref(PreferenceNames.RolloverDate, value);
			}
		}
		#endregion

	}

}
