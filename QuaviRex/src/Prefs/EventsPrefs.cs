/*
 * Wraps two preference dictionaries, handed to the constructor, in typed properties for calendar
 * and event settings. Every property reads and writes one key from PreferenceNames through
 * accessors inherited from BasePrefs. Most pass a fallback value along with the key. Most
 * properties use the UserPref accessors; five boolean switches use the DBPref pair instead.
 * Enum-valued settings are written as their int ordinal and cast back on read, so the order of
 * each enum's members is part of the stored format. String setters for list values normalize
 * through BaseTable.NormalizeList before storing, and the hour-format setter also refreshes
 * DateTimeFormatter after writing.
 */
using QuaviRex.Database;
using System;
using System.Collections.Generic;

namespace QuaviRex.Prefs
{
	/// <summary>
	/// Declares no fields of its own; each property is a thin pair of base-class calls, so all
	/// state sits in whatever BasePrefs keeps from the two constructor arguments.
	/// </summary>
	public class EventsPrefs : BasePrefs
	{
		/// <summary>
		/// The string values, not the constant names, are the storage keys. A property's getter and
		/// setter share one constant, so editing a string makes the property read and write a new
		/// key and stop seeing anything saved under the old one. Several strings differ from their
		/// constant names, such as DaysShownWeek and SearchField; keep every value spelled exactly
		/// as it stands.
		/// </summary>
		public class PreferenceNames
		{
			/// <summary>
			/// Keys for the month view's five show toggles; each property falls back to true.
			/// </summary>
			public const string ShowMonthlyData = "eventMonthShowData";
			public const string ShowMonthlyWings = "eventMonthShowWings";
			public const string ShowMonthlyWingsFloating = "eventMonthShowWingsFloating";
			public const string ShowMonthlyWeeklyRecurring = "eventMonthShowWeeklyRecurring";
			public const string ShowMonthlyHolidays = "eventMonthShowHolidays";

			public const string DaysShownDay = "calendarDaysPerWeekDayview";
			public const string DaysShownWeek = "calendarDaysPerWeekDayviewTabletPortrait";
			/// <summary>
			/// SearchField and SearchField2 hold enum ordinals rather than text; see
			/// SearchFieldOption and SearchFieldOption2 for what each number means.
			/// </summary>
			public const string SearchField = "calendarSortOptions";
			public const string SearchField2 = "calendarSortOptions2";

			/// <summary>
			/// The Built keys are separate settings from the Show keys below, even for the same
			/// kind of entry; both groups fall back to true, so with nothing stored every one reads
			/// true.
			/// </summary>
			public const string BirthdaysBuilt = "builtBirthdays";
			public const string AnniversariesBuilt = "builtAnniversaries";
			public const string HolidaysBuilt = "builtHolidays";

			public const string BirthdaysShow = "showBirthdays";
			public const string AnniversariesShow = "showAnnviersaries";
			public const string HolidaysShow = "showHolidays";
			/// <summary>
			/// One toggle key per holiday set, from HolidaysUS through HolidaysMoonPhases; every
			/// matching property falls back to true, so each set reads as on until it is switched
			/// off.
			/// </summary>
			public const string HolidaysUS = "holidaysUS";
			public const string HolidaysGermany = "holidaysGermany";
			public const string HolidaysFrance = "holidaysFrance";
			public const string HolidaysCanada = "holidaysCanada";
			public const string HolidaysUnitedKingdom = "holidaysUnitedKingdom";
			public const string HolidaysJewish = "holidaysJewish";
			public const string HolidaysMuslim = "holidaysMuslim";
			public const string HolidaysChineseNewYear = "holidaysChineseNewYear";
			public const string HolidaysNetherlands = "holidaysNetherlands";
			public const string HolidaysSwitzerland = "holidaysSwitzerland";
			public const string HolidaysItaly = "holidaysItaly";
			public const string HolidaysSlovenia = "holidaysSlovenia";
			public const string HolidaysAustria = "holidaysAustria";
			public const string HolidaysSouthAfrica = "holidaysSouthAfrica";
			public const string HolidaysCatholic = "holidaysCatholic";
			public const string HolidaysFunDays = "holidaysFunDays";
			public const string HolidaysJapan = "holidaysJapan";
			public const string HolidaysAustralia = "holidaysAustralia";
			public const string HolidaysNewZealand = "holidaysNewZealand";
			public const string HolidaysBelgian = "holidaysBelgian";
			public const string HolidaysPolish = "holidaysPolish";
			public const string HolidaysMoonPhases = "holidaysMoonPhases";
			public const string LastListView = "eventLastListView";

			public const string GridFieldList = "eventGridFieldList";

			/// <summary>
			/// Both custom-duration keys are read with a -1 fallback.
			/// </summary>
			public const string CustomDurationMinutes = "eventsCustomDurationMinutes";
			public const string CustomDurationMinutes2 = "eventsCustomDurationMinutes2";
			public const string CategoryFilter = "eventsCategoryFilter";
			public const string ShowCompleteOptions = "eventsShowCompleteOptions";
			public const string UseCompletionCode = "eventsUseCompletionCode";
			public const string SortBy = "eventsSortOrder";
			public const string GroupBy = "groupByEvent";
			public const string SortDirection = "eventsSortDirection";
			public const string CalendarFormat = "eventCalendarFormat";

			public const string UseEmojis = "eventUseEmojis";
			public const string CallDurationMinutesDefault = "eventCallDurationMinutesDefault";
			public const string EmojiCustomList = "emojiCustomList";
			public const string UseEmojisForActivityTypes = "eventUseEmojisForActivityTypes";

			public const string ListLastRecordID = "eventListLastRecordID";
			public const string DayViewListWidth = "eventDayViewListWidth";
			public const string ListViewWidth = "eventListViewWidth";

			public const string UseActivityTypes = "useActivityTypes";

			public const string ShowHoverPanel = "eventShowHoverPanel";
			public const string FirstDayOfWeek = "firstDayOfWeek";
			public const string MonthViewColors = "eventMonthViewColors";

			public const string GridSortField = "eventGridSortField";
			public const string GridSortDirection = "eventGridSortDirection";
			public const string HourFormat = "hourFormat";
			public const string UserFilter = "eventUserFilter";
			public const string MultiUserDayFilter = "eventMultiUserDayFilter";
			public const string EnableMultiUserDay = "eventEnableMultiUserDay";
			public const string ReportStartHour = "reportStartHour";
			public const string ReportDurationHours = "reportDurationHours";
			public const string ShowWeekNumber = "weekNumber";
			public const string DefaultDuration = "defaultDuration";
			public const string ShowStartTimeInMonthView = "showStartTimeInMonthView";
			public const string BirthdayReminder = "birthdayReminder";
			public const string AnniversaryReminder = "anniversaryReminder";
			public const string StartOfDayHour = "eventStartOfDayHour";
			public const string LaunchListInSearchMode = "launchInSearchCalendar";
			public const string DefaultCategory = "defaultCategoryCalendar";
			public const string StackAlldayVertically = "eventsStackAlldayVertically";
			public const string DisplayOnViewScreen = "eventDisplayOnViewScreen";
			public const string ShowMoreByDefault = "eventShowMoreByDefault";
			public const string ShowStartTimeInDayView = "dayViewShowStartTime";
			public const string ShowStartTimeInWeekView = "weekViewShowStartTime";
			public const string ShowDurationInDayView = "dayViewShowDuration";
			public const string ShowDurationInWeekView = "weekViewShowDuration";
			public const string ShowYearView = "eventShowYearView";
			public const string UIFormat = "eventUIFormat";

			public const string StrikethroughCompleted = "eventStrikeThroughCompleted";
			public const string DayTimeInterval = "eventDayWeekTimeInterval";
			public const string WeekTimeInterval = "eventWeekTimeInterval";
			public const string OpenViewOnSelection = "eventOpenViewOnSelection";
			public const string MaxEventsPerSlotDayView = "eventMaxEventsPerSlotDayView";
			public const string MinimumDisplayDuration = "eventMinimumDisplayDuration";
			public const string GridColumnWidths = "eventGridColumnWidths";
			public const string ShowCompleted = "eventShowCompleted";
			public const string DefaultActivityType = "eventDefaultActivityType";
			public const string ShowNextActionsToDate = "eventShowNextActionsToDate";
			public const string RequireDoubleClickForAdd = "eventRequireDoubleClickForAdd";
			public const string RequireHoldKeyForDragAndDrop = "eventRequireHoldKeyForDragAndDrop";
			public const string DefaultTimezone = "eventDefaultTimezone";
			public const string AlldayRows = "alldayRows";
			public const string ShowEditTimezoneChanged = "eventShowEditTimezoneChanged";
			public const string RightSidePercentList = "eventRightSidePercentList";
			public const string RightSidePercentDay = "eventRightSidePercentDay";
			public const string ShowYearViewCategoryDots = "eventYearViewCategoryDots";

			public const string MRUSubject = "eventMRUSubject";
			public const string MRUSearch = "eventMRUSearch";

			public const string WeekGridMode = "weekGridMode";
			public const string LastWeekView = "eventLastWeekView";

			public const string DefaultCallsToFree = "eventDefaultCallsToFree";

			public const string RolloverCalls= "eventRolloverCalls";

			public const string MonthWidth= "eventMonthWidth";
		}

		/// <summary>
		/// Stored by ordinal: Subject 0, SubjectNotes 1, All 2, AllExceptNotes 3. SearchField falls
		/// back to 1, so with nothing saved it returns SubjectNotes. Inserting a member before
		/// SubjectNotes would change that fallback and the meaning of every saved choice; append
		/// new members at the end.
		/// </summary>
		public enum SearchFieldOption
		{
			Subject,
			SubjectNotes,
			All,
			AllExceptNotes
		}

		/// <summary>
		/// Stored by ordinal: All 0, Past90Days 1, Past365Days 2; SearchField2 falls back to 0,
		/// which is All.
		/// </summary>
		public enum SearchFieldOption2
		{
			All,
			Past90Days,
			Past365Days,
		}

		/// <summary>
		/// StartTime, ordinal 1, is the fallback for SortBy, so an unsaved sort order is StartTime
		/// rather than None.
		/// </summary>
		public enum SortByOption
		{
			None,
			StartTime
		}

		/// <summary>
		/// Persisted by ordinal; BradaVexOriginal (0) is the fallback when nothing is stored.
		/// </summary>
		public enum CalendarFormatOption
		{
			BradaVexOriginal,
			SubjectLink,
			LinkSubject,
			CompanyLink,
			/// <summary>
			/// None is ordinal 4, the last member; adding members after it keeps every saved
			/// ordinal pointing at the same option.
			/// </summary>
			None
		}

		/// <summary>
		/// Stored by ordinal, None 0 through Alarm 4; GroupBy falls back to None.
		/// </summary>
		public enum GroupByOption
		{
			None,
			Location,
			Category,
			Contacts,
			Alarm
		}

		/// <summary>
		/// Semicolon-separated field names. The GridFieldList getter returns this text exactly as
		/// typed, while values written through the setter first pass through
		/// BaseTable.NormalizeList.
		/// </summary>
		const string GridListDefault = "subject;startTimestampUTC;endTimestampUTC;location;alarmMins;modifiedHH";

		/// <summary>
		/// EmojiCustomListDefault begins with these same four symbols. Three of them lie outside
		/// the Basic Multilingual Plane and take two UTF-16 chars each, while ☑ takes one, so
		/// Length is 7 for 4 visible symbols.
		/// </summary>
		public const string EmojiRequiredList = "📅📞🤝☑";

		public const string EmojiCustomListDefault = "📅📞🤝☑🐶🐱✈\uFE0F🚘☁🏛🕯\uFE0F😎🍂👩👨👪🎂🍕🌴🏖\uFE0F⚽🏈☀\uFE0F💲💳📈🚩";

		/// <summary>
		/// Passes both dictionaries straight to BasePrefs; nothing is read or checked here, so the
		/// stores are only touched when a property is accessed.
		/// </summary>
		public EventsPrefs(Dictionary<string, PrefValue> prefValues, Dictionary<string, PrefValue> userPrefValues) : base(prefValues, userPrefValues) { }

		/// <summary>
		/// Pattern for every bool property below: the getter passes the key and a fallback to
		/// GetUserPrefBool, and the setter hands the value to SetUserPref under the same key.
		/// </summary>
		public bool ShowMonthlyData
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ShowMonthlyData, true);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowMonthlyData, value);
			}
		}

		public bool ShowMonthlyWings
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ShowMonthlyWings, true);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowMonthlyWings, value);
			}
		}

		public bool ShowMonthlyWingsFloating
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ShowMonthlyWingsFloating, true);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowMonthlyWingsFloating, value);
			}
		}

		public bool ShowMonthlyWeeklyRecurring
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ShowMonthlyWeeklyRecurring, true);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowMonthlyWeeklyRecurring, value);
			}
		}

		public bool ShowMonthlyHolidays
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ShowMonthlyHolidays, true);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowMonthlyHolidays, value);
			}
		}

		/// <summary>
		/// The number comes back as long, and no range is enforced in either direction, so a stored
		/// 0 or negative value is returned unchanged; the fallback is 1.
		/// </summary>
		public long DaysShownDay
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.DaysShownDay, 1);
			}
			set
			{
				SetUserPref(PreferenceNames.DaysShownDay, value);
			}
		}

		/// <summary>
		/// Falls back to 7; the key string carries a TabletPortrait suffix that the property name
		/// lacks.
		/// </summary>
		public long DaysShownWeek
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.DaysShownWeek, 7);
			}
			set
			{
				SetUserPref(PreferenceNames.DaysShownWeek, value);
			}
		}


		/// <summary>
		/// The setter stores (int)value and the getter casts back. A stored number outside 0..3
		/// casts without error into an undefined SearchFieldOption, so a switch on the result needs
		/// a default branch.
		/// </summary>
		public SearchFieldOption SearchField
		{
			get
			{
				return (SearchFieldOption)GetUserPrefInt(PreferenceNames.SearchField, 1);
			}
			set
			{
				SetUserPref(PreferenceNames.SearchField, (int)value);
			}
		}

		/// <summary>
		/// Same ordinal round trip as SearchField, but with fallback 0 and the valid range 0..2.
		/// </summary>
		public SearchFieldOption2 SearchField2
		{
			get
			{
				return (SearchFieldOption2)GetUserPrefInt(PreferenceNames.SearchField2, 0);
			}
			set
			{
				SetUserPref(PreferenceNames.SearchField2, (int)value);
			}
		}

		public bool BirthdaysShow
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.BirthdaysShow, true);
			}
			set
			{
				SetUserPref(PreferenceNames.BirthdaysShow, value);
			}
		}

		public bool AnniversariesShow
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.AnniversariesShow, true);
			}
			set
			{
				SetUserPref(PreferenceNames.AnniversariesShow, value);
			}
		}

		public bool HolidaysShow
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysShow, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysShow, value);
			}
		}


		/// <summary>
		/// Falls back to true, like the Show flags, but is read and written under its own key, so
		/// setting this flag leaves BirthdaysShow unchanged.
		/// </summary>
		public bool BirthdaysBuilt
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.BirthdaysBuilt, true);
			}
			set
			{
				SetUserPref(PreferenceNames.BirthdaysBuilt, value);
			}
		}

		public bool AnniversariesBuilt
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.AnniversariesBuilt, true);
			}
			set
			{
				SetUserPref(PreferenceNames.AnniversariesBuilt, value);
			}
		}

		public bool HolidaysBuilt
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysBuilt, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysBuilt, value);
			}
		}

		public bool HolidaysUS
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysUS, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysUS, value);
			}
		}

		public bool HolidaysGermany
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysGermany, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysGermany, value);
			}
		}

		public bool HolidaysFrance
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysFrance, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysFrance, value);
			}
		}

		public bool HolidaysCanada
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysCanada, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysCanada, value);
			}
		}

		public bool HolidaysUnitedKingdom
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysUnitedKingdom, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysUnitedKingdom, value);
			}
		}


		public bool HolidaysJewish
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysJewish, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysJewish, value);
			}
		}

		public bool HolidaysMuslim
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysMuslim, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysMuslim, value);
			}
		}

		public bool HolidaysChineseNewYear
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysChineseNewYear, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysChineseNewYear, value);
			}
		}

		public bool HolidaysNetherlands
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysNetherlands, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysNetherlands, value);
			}
		}

		public bool HolidaysSwitzerland
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysSwitzerland, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysSwitzerland, value);
			}
		}

		public bool HolidaysItaly
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysItaly, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysItaly, value);
			}
		}

		public bool HolidaysSlovenia
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysSlovenia, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysSlovenia, value);
			}
		}

		public bool HolidaysAustria
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysAustria, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysAustria, value);
			}
		}

		public bool HolidaysSouthAfrica
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysSouthAfrica, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysSouthAfrica, value);
			}
		}

		public bool HolidaysCatholic
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysCatholic, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysCatholic, value);
			}
		}

		public bool HolidaysFunDays
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysFunDays, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysFunDays, value);
			}
		}

		public bool HolidaysJapan
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysJapan, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysJapan, value);
			}
		}

		public bool HolidaysAustralia
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysAustralia, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysAustralia, value);
			}
		}

		public bool HolidaysNewZealand
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysNewZealand, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysNewZealand, value);
			}
		}

		public bool HolidaysBelgian
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysBelgian, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysBelgian, value);
			}
		}

		public bool HolidaysPolish
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysPolish, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysPolish, value);
			}
		}

		public bool HolidaysMoonPhases
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.HolidaysMoonPhases, true);
			}
			set
			{
				SetUserPref(PreferenceNames.HolidaysMoonPhases, value);
			}
		}


		/// <summary>
		/// LastListViewOption is declared outside this class; its member order fixes what each
		/// stored number means, and Grid is the fallback.
		/// </summary>
		public LastListViewOption LastListView
		{
			get
			{
				return (LastListViewOption)GetUserPrefInt(PreferenceNames.LastListView, (int)LastListViewOption.Grid);
			}
			set
			{
				SetUserPref(PreferenceNames.LastListView, (int)value);
			}
		}

		/// <summary>
		/// Writes go through BaseTable.NormalizeList and reads do not. A value read back is
		/// therefore in whatever form NormalizeList produced, while the unstored fallback is
		/// GridListDefault as typed.
		/// </summary>
		public string GridFieldList
		{
			get
			{
				return GetUserPrefStr(PreferenceNames.GridFieldList, GridListDefault);
			}
			set
			{
				SetUserPref(PreferenceNames.GridFieldList, BaseTable.NormalizeList(value));
			}
		}

		/// <summary>
		/// Falls back to hour 6, and ReportDurationHours below to 12; neither setter checks the
		/// range or whether the two together fit in one day.
		/// </summary>
		public long ReportStartHour
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.ReportStartHour, 6);
			}
			set
			{
				SetUserPref(PreferenceNames.ReportStartHour, value);
			}
		}

		public long ReportDurationHours
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.ReportDurationHours, 12);
			}
			set
			{
				SetUserPref(PreferenceNames.ReportDurationHours, value);
			}
		}


		/// <summary>
		/// Returns -1 until a value is stored, and the setter accepts any long, so callers must
		/// handle a negative result; CustomDurationMinutes2 behaves the same way under its own key.
		/// </summary>
		public long CustomDurationMinutes
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.CustomDurationMinutes, -1);
			}
			set
			{
				SetUserPref(PreferenceNames.CustomDurationMinutes, value);
			}
		}

		public long CustomDurationMinutes2
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.CustomDurationMinutes2, -1);
			}
			set
			{
				SetUserPref(PreferenceNames.CustomDurationMinutes2, value);
			}
		}

		/// <summary>
		/// Two reserved filter values. CategoryFilter stores them verbatim instead of normalizing
		/// them, and "*" is also its fallback when nothing is stored.
		/// </summary>
		public const string CATEGORY_FILTER_ALL = "*";
		public const string CATEGORY_FILTER_UNFILED = "-";

		public string CategoryFilter
		{
			get
			{
				return GetUserPrefStr(PreferenceNames.CategoryFilter, CATEGORY_FILTER_ALL);
			}
			set
			{
				// Example: "*" or "-" is written unchanged, while any other string, such as a
				// category list, is normalized first. string.Equals is an exact ordinal comparison
				// here, so " *" with a leading space is treated as a list.
				SetUserPref(PreferenceNames.CategoryFilter, (!CATEGORY_FILTER_ALL.Equals(value) && !CATEGORY_FILTER_UNFILED.Equals(value)) ? BaseTable.NormalizeList(value) : value);
			}
		}

		/// <summary>
		/// One of five properties that use the DBPref accessor pair rather than the UserPref pair,
		/// along with UseCompletionCode, UseEmojis, UseEmojisForActivityTypes and UseActivityTypes.
		/// Keep a property's getter and setter on the same pair so it reads from where it writes.
		/// </summary>
		public bool ShowCompleteOptions
		{
			get
			{
				return GetDBPrefBool(PreferenceNames.ShowCompleteOptions, true);
			}
			set
			{
				SetDBPref(PreferenceNames.ShowCompleteOptions, value);
			}
		}

		public bool UseCompletionCode
		{
			get
			{
				return GetDBPrefBool(PreferenceNames.UseCompletionCode, true);
			}
			set
			{
				SetDBPref(PreferenceNames.UseCompletionCode, value);
			}
		}


		public SortByOption SortBy
		{
			get
			{
				return (SortByOption)GetUserPrefInt(PreferenceNames.SortBy, (int)SortByOption.StartTime);
			}
			set
			{
				SetUserPref(PreferenceNames.SortBy, (int)value);
			}
		}

		/// <summary>
		/// SortDirectionOption is declared elsewhere and stored by ordinal with Ascending as the
		/// fallback; GridSortDirection uses the same enum under a separate key, so the two
		/// directions are saved independently.
		/// </summary>
		public SortDirectionOption SortDirection
		{
			get
			{
				return (SortDirectionOption)GetUserPrefInt(PreferenceNames.SortDirection, (int)SortDirectionOption.Ascending);
			}
			set
			{
				SetUserPref(PreferenceNames.SortDirection, (int)value);
			}
		}

		public GroupByOption GroupBy
		{
			get
			{
				return (GroupByOption)GetUserPrefInt(PreferenceNames.GroupBy, (int)GroupByOption.None);
			}
			set
			{
				SetUserPref(PreferenceNames.GroupBy, (int)value);
			}
		}

		public CalendarFormatOption CalendarFormat
		{
			get
			{
				return (CalendarFormatOption)GetUserPrefInt(PreferenceNames.CalendarFormat, (int)CalendarFormatOption.BradaVexOriginal);
			}
			set
			{
				SetUserPref(PreferenceNames.CalendarFormat, (int)value);
			}
		}

		/// <summary>
		/// Stored by ordinal: OnBackground 0, OnText 1; MonthViewColors falls back to OnBackground.
		/// </summary>
		public enum MonthViewCategoryColorOption
		{
			OnBackground,
			OnText
		}

		public MonthViewCategoryColorOption MonthViewColors
		{
			get
			{
				return (MonthViewCategoryColorOption)GetUserPrefInt(PreferenceNames.MonthViewColors, (int)MonthViewCategoryColorOption.OnBackground);
			}
			set
			{
				SetUserPref(PreferenceNames.MonthViewColors, (int)value);
			}
		}



		/// <summary>
		/// Stored by ordinal: Use12Hour 0, Use24Hour 1.
		/// </summary>
		public enum HourFormatOption
		{
			Use12Hour,
			Use24Hour
		}

		/// <summary>
		/// With nothing stored, the fallback depends on DateTimeFormatter.USES_AMPM at read time:
		/// true gives Use12Hour and false gives Use24Hour. Once a value is stored, that flag no
		/// longer affects the result.
		/// </summary>
		public HourFormatOption HourFormatOptions
		{
			get
			{
				return (HourFormatOption)GetUserPrefInt(PreferenceNames.HourFormat, DateTimeFormatter.USES_AMPM ? ((int)HourFormatOption.Use12Hour) : ((int)HourFormatOption.Use24Hour));
			}
			set
			{
				SetUserPref(PreferenceNames.HourFormat, (int)value);

				// Runs on every assignment, after the write, even when the new value equals the
				// old one, because nothing here compares them.
				DateTimeFormatter.UpdateFormats();
			}
		}

		public bool UseEmojis
		{
			get
			{
				return GetDBPrefBool(PreferenceNames.UseEmojis, false);
			}
			set
			{
				SetDBPref(PreferenceNames.UseEmojis, value);
			}
		}

		/// <summary>
		/// The fallback is the current UseEmojis value, taken from a second DB pref lookup. While
		/// this key has no stored value, the two switches move together; for example, setting
		/// UseEmojis to true makes this property read true, until this key gets its own value.
		/// </summary>
		public bool UseEmojisForActivityTypes
		{
			get
			{
				return GetDBPrefBool(PreferenceNames.UseEmojisForActivityTypes, UseEmojis);
			}
			set
			{
				SetDBPref(PreferenceNames.UseEmojisForActivityTypes, value);
			}
		}

		/// <summary>
		/// Falls back to 15; the setter accepts any long without checks.
		/// </summary>
		public long CallDurationMinutesDefault
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.CallDurationMinutesDefault, 15);
			}
			set
			{
				SetUserPref(PreferenceNames.CallDurationMinutesDefault, value);
			}
		}

		/// <summary>
		/// Stored exactly as given, with no normalization and no check that the EmojiRequiredList
		/// symbols are still present.
		/// </summary>
		public string EmojiCustomList
		{
			get
			{
				return GetUserPrefStr(PreferenceNames.EmojiCustomList, EmojiCustomListDefault);
			}
			set
			{
				SetUserPref(PreferenceNames.EmojiCustomList, value);
			}
		}


		/// <summary>
		/// Falls back to 0 when no record ID has been saved.
		/// </summary>
		public long ListLastRecordID
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.ListLastRecordID, 0);
			}
			set
			{
				SetUserPref(PreferenceNames.ListLastRecordID, value);
			}
		}

		/// <summary>
		/// Falls back to 0, as do ListViewWidth below and MonthWidth at the end; none of the
		/// setters clamps the value.
		/// </summary>
		public long DayViewListWidth
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.DayViewListWidth, 0);
			}
			set
			{
				SetUserPref(PreferenceNames.DayViewListWidth, value);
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

		public bool UseActivityTypes
		{
			get
			{
				return GetDBPrefBool(PreferenceNames.UseActivityTypes, false);
			}
			set
			{
				SetDBPref(PreferenceNames.UseActivityTypes, value);
			}
		}

		public bool ShowHoverPanel
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ShowHoverPanel, true);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowHoverPanel, value);
			}
		}

		/// <summary>
		/// Uses System.DayOfWeek ordinals, Sunday 0 through Saturday 6, so Monday is stored as 1;
		/// the fallback is Sunday.
		/// </summary>
		public DayOfWeek FirstDayOfWeek
		{
			get
			{
				return (DayOfWeek)GetUserPrefInt(PreferenceNames.FirstDayOfWeek, (int)DayOfWeek.Sunday);
			}
			set
			{
				SetUserPref(PreferenceNames.FirstDayOfWeek, (int)value);
			}
		}

		/// <summary>
		/// Unlike most string properties here, no fallback is passed, so the base overload decides
		/// what an unstored key returns; callers should not assume a non-empty result.
		/// </summary>
		public string GridSortField
		{
			get
			{
				return GetUserPrefStr(PreferenceNames.GridSortField);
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
				return (SortDirectionOption)GetUserPrefInt(PreferenceNames.GridSortDirection, (int)SortDirectionOption.Ascending);
			}
			set
			{
				SetUserPref(PreferenceNames.GridSortDirection, (int)value);
			}
		}

		/// <summary>
		/// Passes no fallback, like GridSortField; the string is stored as given.
		/// </summary>
		public string UserFilter
		{
			get
			{
				return GetUserPrefStr(PreferenceNames.UserFilter);
			}
			set
			{
				SetUserPref(PreferenceNames.UserFilter, value);
			}
		}

		/// <summary>
		/// Same shape as UserFilter, but under a separate key, so the two filters are saved
		/// independently.
		/// </summary>
		public string MultiUserDayFilter
		{
			get
			{
				return GetUserPrefStr(PreferenceNames.MultiUserDayFilter);
			}
			set
			{
				SetUserPref(PreferenceNames.MultiUserDayFilter, value);
			}
		}

		/// <summary>
		/// Falls back to true, so the multi-user day view reads as enabled until a value is stored.
		/// </summary>
		public bool EnableMultiUserDay
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.EnableMultiUserDay, true);
			}
			set
			{
				SetUserPref(PreferenceNames.EnableMultiUserDay, value);
			}
		}

		public bool ShowWeekNumber
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ShowWeekNumber, false);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowWeekNumber, value);
			}
		}

		public long DefaultDuration
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.DefaultDuration, 60);
			}
			set
			{
				SetUserPref(PreferenceNames.DefaultDuration, value);
			}
		}

		public bool ShowStartTimeInMonthView
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ShowStartTimeInMonthView, true);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowStartTimeInMonthView, value);
			}
		}

		/// <summary>
		/// The -1 fallback equals BIRTHDAY_ANNIVERSARY_REMINDER_OFF below, but is written as a
		/// literal, so changing the constant would not change this fallback.
		/// </summary>
		public long BirthdayReminder
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.BirthdayReminder, -1);
			}
			set
			{
				SetUserPref(PreferenceNames.BirthdayReminder, value);
			}
		}

		/// <summary>
		/// Matches the literal -1 fallbacks of BirthdayReminder and AnniversaryReminder; keep all
		/// three in step if any one changes.
		/// </summary>
		public const long BIRTHDAY_ANNIVERSARY_REMINDER_OFF = -1;

		public long AnniversaryReminder
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.AnniversaryReminder, -1);
			}
			set
			{
				SetUserPref(PreferenceNames.AnniversaryReminder, value);
			}
		}

		/// <summary>
		/// Falls back to hour 7; no 0..23 range is enforced.
		/// </summary>
		public long StartOfDayHour
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.StartOfDayHour, 7);
			}
			set
			{
				SetUserPref(PreferenceNames.StartOfDayHour, value);
			}
		}

		public bool LaunchListInSearchMode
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

		/// <summary>
		/// Falls back to an empty string; any string is stored as given.
		/// </summary>
		public string DefaultCategory
		{
			get
			{
				return GetUserPrefStr(PreferenceNames.DefaultCategory, "");
			}
			set
			{
				SetUserPref(PreferenceNames.DefaultCategory, value);
			}
		}

		public bool StackAlldayVertically
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.StackAlldayVertically, false);
			}
			set
			{
				SetUserPref(PreferenceNames.StackAlldayVertically, value);
			}
		}

		/// <summary>
		/// Stored by ordinal: Tasks 0, Contacts 1, None 2, Month 3. Month was added after None, so
		/// the order does not group by kind; append new members after Month. The fallback is Tasks.
		/// </summary>
		public enum DisplayOnViewScreenOption
		{
			Tasks,
			Contacts,
			None,
			Month
		}

		public DisplayOnViewScreenOption DisplayOnViewScreen
		{
			get
			{
				return (DisplayOnViewScreenOption)GetUserPrefInt(PreferenceNames.DisplayOnViewScreen, (int)DisplayOnViewScreenOption.Tasks);
			}
			set
			{
				SetUserPref(PreferenceNames.DisplayOnViewScreen, (int)value);
			}
		}

		public bool ShowMoreByDefault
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

		/// <summary>
		/// Shared by the start-time and duration properties below, with ordinals Never 0,
		/// MinutesZero 1, Always 2, OneLine 3.
		/// </summary>
		public enum ShowStartTime
		{
			Never,
			MinutesZero,
			Always,
			OneLine
		}

		/// <summary>
		/// The day view falls back to MinutesZero, while the week view below falls back to Never.
		/// </summary>
		public ShowStartTime ShowStartTimeInDayView
		{
			get
			{
				return (ShowStartTime)GetUserPrefInt(PreferenceNames.ShowStartTimeInDayView, (int)ShowStartTime.MinutesZero);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowStartTimeInDayView, (int)value);
			}
		}

		public ShowStartTime ShowStartTimeInWeekView
		{
			get
			{
				return (ShowStartTime)GetUserPrefInt(PreferenceNames.ShowStartTimeInWeekView, (int)ShowStartTime.Never);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowStartTimeInWeekView, (int)value);
			}
		}

		/// <summary>
		/// Stores a duration setting with the ShowStartTime enum, so the same four ordinals apply;
		/// the day view falls back to MinutesZero and the week view to Never.
		/// </summary>
		public ShowStartTime ShowDurationInDayView
		{
			get
			{
				return (ShowStartTime)GetUserPrefInt(PreferenceNames.ShowDurationInDayView, (int)ShowStartTime.MinutesZero);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowDurationInDayView, (int)value);
			}
		}

		public ShowStartTime ShowDurationInWeekView
		{
			get
			{
				return (ShowStartTime)GetUserPrefInt(PreferenceNames.ShowDurationInWeekView, (int)ShowStartTime.Never);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowDurationInWeekView, (int)value);
			}
		}

		public bool ShowYearView
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ShowYearView, true);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowYearView, value);
			}
		}

		public UIFormatMode UIFormat
		{
			get
			{
				// Reads and writes the shared UIFormatMode by its int value; Format2020 is the
				// fallback.
				return (UIFormatMode)GetUserPrefInt(PreferenceNames.UIFormat, (int)UIFormatMode.Format2020);
			}
			set
			{
				SetUserPref(PreferenceNames.UIFormat, (int)value);
			}
		}

		public bool StrikethroughCompleted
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


		/// <summary>
		/// The ordinals are not in size order: Hour 0, Thirty 1, Fifteen 2, Ten 3, Twenty 4.
		/// Because values are stored by ordinal, Twenty must stay at 4; sorting the members by
		/// length would remap saved choices. This enum backs DayTimeInterval, WeekTimeInterval and
		/// MinimumDisplayDuration.
		/// </summary>
		public enum DayWeekInterval
        {
			Hour,
			Thirty,
			Fifteen,
			Ten,
			Twenty
        }

		/// <summary>
		/// Falls back to Hour; WeekTimeInterval uses a separate key, so the day and week settings
		/// are independent.
		/// </summary>
		public DayWeekInterval DayTimeInterval
		{
			get
			{
				return (DayWeekInterval)GetUserPrefInt(PreferenceNames.DayTimeInterval, (int)DayWeekInterval.Hour);
			}
			set
			{
				SetUserPref(PreferenceNames.DayTimeInterval, (int)value);
			}
		}

		public DayWeekInterval WeekTimeInterval
		{
			get
			{
				return (DayWeekInterval)GetUserPrefInt(PreferenceNames.WeekTimeInterval, (int)DayWeekInterval.Hour);
			}
			set
			{
				SetUserPref(PreferenceNames.WeekTimeInterval, (int)value);
			}
		}

		public bool OpenViewOnSelection
        {
			get
			{
				return GetUserPrefBool(PreferenceNames.OpenViewOnSelection, true);
			}
			set
			{
				SetUserPref(PreferenceNames.OpenViewOnSelection, value);
			}
		}


		/// <summary>
		/// Falls back to 4; zero or negative values are stored without checks.
		/// </summary>
		public long MaxEventsPerSlotDayView
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.MaxEventsPerSlotDayView, 4);
			}
			set
			{
				SetUserPref(PreferenceNames.MaxEventsPerSlotDayView, value);
			}
		}

		/// <summary>
		/// Reuses DayWeekInterval and falls back to Thirty, ordinal 1.
		/// </summary>
		public DayWeekInterval MinimumDisplayDuration
		{
			get
			{
				return (DayWeekInterval)GetUserPrefInt(PreferenceNames.MinimumDisplayDuration, (int)DayWeekInterval.Thirty);
			}
			set
			{
				SetUserPref(PreferenceNames.MinimumDisplayDuration, (int)value);
			}
		}
	
		/// <summary>
		/// Stored as an opaque string with an empty fallback; no format is checked on the way in or
		/// out.
		/// </summary>
		public string GridColumnWidths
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
		public bool ShowCompleted
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ShowCompleted, true);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowCompleted, value);
			}
		}
		public string DefaultActivityType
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

		/// <summary>
		/// Falls back to 365 and accepts any long.
		/// </summary>
		public long ShowNextActionsToDate
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.ShowNextActionsToDate, 365);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowNextActionsToDate, value);
			}
		}

		public bool RequireDoubleClickForAdd
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.RequireDoubleClickForAdd, false);
			}
			set
			{
				SetUserPref(PreferenceNames.RequireDoubleClickForAdd, value);
			}
		}

		
		public bool RequireHoldKeyForDragAndDrop
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.RequireHoldKeyForDragAndDrop, false);
			}
			set
			{
				SetUserPref(PreferenceNames.RequireHoldKeyForDragAndDrop, value);
			}
		}
		/// <summary>
		/// Falls back to an empty string; the stored text is not checked against any time zone
		/// list.
		/// </summary>
		public string DefaultTimezone
		{
			get
			{
				return GetUserPrefStr(PreferenceNames.DefaultTimezone, "");
			}
			set
			{
				SetUserPref(PreferenceNames.DefaultTimezone, value);
			}
		}

		/// <summary>
		/// Falls back to 1; no lower or upper bound is applied.
		/// </summary>
		public long AlldayRows
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.AlldayRows, 1);
			}
			set
			{ 
				SetUserPref(PreferenceNames.AlldayRows, value);
			}
		}

		public bool ShowEditTimezoneChanged
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ShowEditTimezoneChanged, false);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowEditTimezoneChanged, value);
			}
		}
		/// <summary>
		/// Falls back to 0, as does RightSidePercentDay; neither setter clamps the value to 0..100.
		/// </summary>
		public long RightSidePercentList
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.RightSidePercentList, 0);
			}
			set
			{
				SetUserPref(PreferenceNames.RightSidePercentList, value);
			}
		}

		public long RightSidePercentDay
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.RightSidePercentDay, 0);
			}
			set
			{
				SetUserPref(PreferenceNames.RightSidePercentDay, value);
			}
		}

		public bool ShowYearViewCategoryDots
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.ShowYearViewCategoryDots, true);
			}
			set
			{
				SetUserPref(PreferenceNames.ShowYearViewCategoryDots, value);
			}
		}


		/// <summary>
		/// Kept as a single string with an empty fallback; any splitting into entries is left to
		/// callers, and MRUSearch below works the same way.
		/// </summary>
		public string MRUSubject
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
		public string MRUSearch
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



		/// <summary>
		/// Stored by ordinal: Horizontal 0, Vertical 1; WeekGridMode falls back to Vertical.
		/// </summary>
		public enum WeekGridModeOption
        {
			Horizontal,
			Vertical
        }
		public WeekGridModeOption WeekGridMode
		{
			get
			{
				return (WeekGridModeOption)GetUserPrefInt(PreferenceNames.WeekGridMode, (int)WeekGridModeOption.Vertical);
			}
			set
			{
				SetUserPref(PreferenceNames.WeekGridMode, (int)value);
			}
		}

		/// <summary>
		/// Stored by ordinal: Week 0, WeekGrid 1; LastWeekView falls back to Week.
		/// </summary>
		public enum LastWeekViewOption
        {
			Week,
			WeekGrid
        }
		public LastWeekViewOption LastWeekView
		{
			get
			{
				return (LastWeekViewOption)GetUserPrefInt(PreferenceNames.LastWeekView, (int)LastWeekViewOption.Week);
			}
			set
			{
				SetUserPref(PreferenceNames.LastWeekView, (int)value);
			}
		}


		/// <summary>
		/// Falls back to true, while RolloverCalls below falls back to false.
		/// </summary>
		public bool DefaultCallsToFree
		{
			get
			{
				return GetUserPrefBool(PreferenceNames.DefaultCallsToFree, true);
			}
			set
			{
				SetUserPref(PreferenceNames.DefaultCallsToFree, value);
			}
		}

		public bool RolloverCalls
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

		public long MonthWidth
		{
			get
			{
				return GetUserPrefInt(PreferenceNames.MonthWidth, 0);
			}
			set
			{
				SetUserPref(PreferenceNames.MonthWidth, value);
			}
		}
	}


}
