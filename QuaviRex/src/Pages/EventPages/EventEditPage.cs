/*
 * Drives the event edit dialog. Static helpers pick the page URI and dialog size for the
 * configured UI format and open the dialog. The page loads an event row and exposes its times,
 * duration, alarm, busy status, activity type and emoji as bindable properties. Property setters
 * record edits in ChangedFields and rerun a conflict search, which builds internal event rows
 * before asking CalendarHelper for overlaps. For recurring events, a prompt shown after the window
 * renders sets Mode, and SaveRecord then calls UpdateFieldsForEditMode to rewrite the parent
 * series before adding or updating this record inside a database transaction. Subject, activity
 * type and emoji are split apart on load and recombined into the subject field on every change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Pages.ContactPages;
using QuaviRex.Pages.HistoryPages;
using QuaviRex.Pages.SettingPages;
using QuaviRex.Prefs;

namespace QuaviRex.Pages.EventPages
{
	public class EventEditPage : BaseEditPage
	{
#region NAVIGATION

		private const string TAG = "EventEditPage";

		/// <summary>
		/// Returns null when UIFormat is neither listed format, and Show builds its association
		/// group string from this URI.
		/// </summary>
		public static Uri NAVIGATE_URI
		{
			get
			{
				Uri uri = null;

				switch (App.Prefs.Events.UIFormat)
				{
					case BasePrefs.UIFormatMode.Format2019:
						uri = EventEditPage2019.NAVIGATE_URI;
						break;
					case BasePrefs.UIFormatMode.Format2020:
						uri = EventEditPage2020.NAVIGATE_URI;
						break;
				}

				return uri;
			}
		}

		/// <summary>
		/// Size.Empty has negative-infinite width and height, so for an unlisted format every
		/// positive-size check in Show fails and the dialog sizes to content in both directions.
		/// </summary>
		public static Size DefaultSize
		{
			get
			{
				Size size = Size.Empty;

				switch (App.Prefs.Events.UIFormat)
				{
					case BasePrefs.UIFormatMode.Format2019:
						size = EventEditPage2019.DefaultSize;
						break;
					case BasePrefs.UIFormatMode.Format2020:
						size = EventEditPage2020.DefaultSize;
						break;
				}

				return size;
			}
		}
#endregion

#region PROPERTIES

		protected override Uri SelfUri
		{
			get { return null; }
		}

		protected override TopBarControl TopBarControl => null;

		protected override string PageDisplayName { get => App.GetString("DejaCalendar"); }

		protected override SaveCancelMoreControl SaveCancelMore => null;

		protected override Control FocusInitial => null;

		protected override TextBox TemplateNameControl => null;

		protected override TextBox NoteFieldControl => null;

		protected override string UserIDField => PARAMETER_USER_ID;

		protected override string NoteField => PARAMETER_NOTE;

		protected override string PrivateField => "private";

		/// <summary>
		/// Internal event row id of the occurrence being edited; 0 when none was passed, which
		/// skips the occurrence lookups in SaveRecord and OnRecordLoaded.
		/// </summary>
		protected long RecordInternalEventID;
		/// <summary>
		/// Set by the recurring-edit prompt. The default value means a plain edit and makes
		/// SaveRecord skip UpdateFieldsForEditMode.
		/// </summary>
		protected EditMode Mode;
		/// <summary>
		/// Snapshot of every column of the series row, taken by StoreParentData before any edit
		/// reaches the database. It is used both to rewrite the parent and to fill the new record's
		/// unchanged columns.
		/// </summary>
		protected Dictionary<string, object> ParentData;
		/// <summary>
		/// Start of the occurrence being split off. MinValue means no instance or future edit is in
		/// progress, and in that case DeleteRecord may take its plain delete path.
		/// </summary>
		protected DateTime ExceptionStart = DateTime.MinValue;
		/// <summary>
		/// Completed flag as loaded. SaveRecord compares it with the current flag to decide whether
		/// completion handling runs.
		/// </summary>
		protected bool IsCompletedPrevious;

		private DateTime _StartTime = DateTime.MinValue;
		/// <summary>
		/// The setter converts to local time, so a Utc or Unspecified value is shifted and a Local
		/// one is kept as is. Reading therefore always gives the local value that duration and
		/// conflict math use.
		/// </summary>
		public DateTime StartTime
		{
			get => _StartTime;
			set
			{
				_StartTime = value.ToLocalTime();
				OnStartTimeChanged();
			}
		}

		private DateTime _EndTime = DateTime.MinValue;
		public DateTime EndTime
		{
			get => _EndTime;
			set
			{
				_EndTime = value.ToLocalTime();
				OnEndTimeChanged();
			}
		}

		/// <summary>
		/// True only while OnStartTimeChanged runs, so code reacting to the notifications it raises
		/// can tell that the change came from the start time.
		/// </summary>
		protected bool _InOnStartTimeChanged = false;
		/// <summary>
		/// Notifies both start properties and DurationMinutes, since duration is End minus Start,
		/// and then records the new timestamp in ChangedFields so SaveRecord writes it.
		/// </summary>
		private void OnStartTimeChanged(
			bool bCheckForConflicts = true)
		{
			_InOnStartTimeChanged = true;

			OnPropertyChanged(nameof(StartTimeMilliseconds));
			OnPropertyChanged(nameof(StartTime));
			OnPropertyChanged(nameof(DurationMinutes));
			ChangedFields["startTimestampUTC"] = StartTimeMilliseconds;
			IsChanged = true;

			// SetStartTimeEndTime passes false here, so the search runs once after both ends are
			// set rather than against a half-updated range.
			if (bCheckForConflicts)
				CheckForConflicts();

			// Keeps the duration combo able to show the new length; for example, a custom
			// 50-minute span gets its own entry.
			VerifyDurationInDurationOptions();

			UpdateDefaultAlarmTime();
			_InOnStartTimeChanged = false;
		}

		/// <summary>
		/// Mirror of OnStartTimeChanged for the end, without the default alarm update, because the
		/// all-day alarm depends only on the start day.
		/// </summary>
		private void OnEndTimeChanged(
			bool bCheckForConflicts = true)
		{
			OnPropertyChanged(nameof(EndTimeMilliseconds));
			OnPropertyChanged(nameof(EndTime));
			OnPropertyChanged(nameof(DurationMinutes));
			ChangedFields["endTimestampUTC"] = EndTimeMilliseconds;
			IsChanged = true;

			if (bCheckForConflicts)
				CheckForConflicts();

			VerifyDurationInDurationOptions();
		}

		/// <summary>
		/// Writes both backing fields before any notification, so neither handler sees the new
		/// start against the old end. The local conversion in the property setters is bypassed, so
		/// callers must pass local times.
		/// </summary>
		protected void SetStartTimeEndTime(
			DateTime dtStart,
			DateTime dtEnd)
		{
			_StartTime = dtStart;
			_EndTime = dtEnd;
			OnStartTimeChanged(false);
			OnEndTimeChanged(false);

			CheckForConflicts();
		}

		/// <summary>
		/// Stored form of StartTime via BaseTable.ToDateTime. The setter goes through StartTime so
		/// that all change handling runs.
		/// </summary>
		public long StartTimeMilliseconds
		{
			get => BaseTable.ToDateTime(StartTime, true);
			set => StartTime = BaseTable.ToDateTime(value);
		}

		public long EndTimeMilliseconds
		{
			get => BaseTable.ToDateTime(EndTime, true);
			set => EndTime = BaseTable.ToDateTime(value);
		}

		/// <summary>
		/// Backed by the all-day column. Toggling swaps the current duration with
		/// TimedDurationMinutesOld. For a 90-minute event with the saved value at its initial 60,
		/// switching on stores 90 and, since neither 90 nor 60 is a whole number of days, sets
		/// duration 0 (shown as one day). Switching back off then restores 90.
		/// </summary>
		public bool Allday
		{
			get => GetFieldLong(Database.Events.Fields.ALL_DAY, 0) == 1;
			set
			{
				if (Allday != value)
				{
					long lTimedDurationMinutes = TimedDurationMinutesOld;
					TimedDurationMinutesOld = DurationMinutes;
					SetField(Database.Events.Fields.ALL_DAY, value ? 1L : 0L);
					OnPropertyChanged(nameof(Allday));
					ChangedFields["allDay"] = value ? 1L : 0L;

					if (value == true
						&& DurationMinutes % (60 * 24) != 0)
					{
						// Turning allday option on, and duration is not a whole number of days

						// Set the duration to the old duration if it was a whole number of days
						// Otherwise set it to 0
						if (lTimedDurationMinutes % (60 * 24) != 0)
						{
							lTimedDurationMinutes = 0;
						}

						DurationMinutes = lTimedDurationMinutes;
					}
					else if (value == false
						&& lTimedDurationMinutes % (60 * 24) != 0)
					{
						// Turning allday option off, and prevous duration was not a whole number of days
						DurationMinutes = lTimedDurationMinutes;
					}

					// Update the busyStatus value to a good default if needed
					if (IsRecordLoaded)
					{
						// Runs only once the record has loaded, so busy values read from the
						// database survive the Allday assignment made during initialization. Any
						// busy status other than Busy or Free is left as it is.
						if (value == true
							&& GetFieldLong("busyStatus", 0) == ((long)QuaviRex.Database.Events.BusyStatus.Busy))
						{
							// Alldays are usually free so reset the busy status to free
							SetField(Database.Events.Fields.BUSY_STATUS, (long)QuaviRex.Database.Events.BusyStatus.Free);
						}
						else if (value == false
							&& GetFieldLong("busyStatus", 0) == ((long)QuaviRex.Database.Events.BusyStatus.Free))
						{
							// Timed events are usually busy so reset the busy status to busy
							SetField(Database.Events.Fields.BUSY_STATUS, (long)QuaviRex.Database.Events.BusyStatus.Busy);
						}
					}

					// Force default duration list to refresh
					_DefaultDurationOptions = null;
					// With the cache cleared, the getter rebuilds either the minute-based or the
					// day-based list for the new mode.
					OnPropertyChanged(nameof(DefaultDurationOptions));

					// Allday changes the searched range, because all-day searches cover whole
					// days, so conflicts are recomputed.
					CheckForConflicts();
				}
			}
		}

		/// <summary>
		/// Truncates to whole minutes, so 89.9 minutes reads as 89. Setting -1, the More entry's
		/// value, opens the custom duration dialog instead of moving EndTime. Any other new value
		/// moves only the end, keeping the start.
		/// </summary>
		public long DurationMinutes
		{
			get => (long) (EndTime - StartTime).TotalMinutes;
			set
			{
				if (value != DurationMinutes)
				{
					if (value == -1)
					{
						OnDurationMore();
						return;
					}

					EndTime = StartTime.AddMinutes(value);
				}
			}
		}

		/// <summary>
		/// Duration remembered from the other Allday mode. It starts at 60 so the first switch has
		/// a timed value to fall back on.
		/// </summary>
		private long TimedDurationMinutesOld = 60;

		/// <summary>
		/// Stored minutes count backwards from UTC midnight of the start day. A stored -540
		/// therefore yields 09:00 UTC on that day, and a positive value lands on the day before.
		/// </summary>
		public DateTime AlldayAlarmTime
		{
			get
			{
				long lAlarmMins = GetFieldLong(Database.Events.Fields.ALARM_MINS, 0);
				if (lAlarmMins == Database.Events.ALARM_NOT_SET)
				{
					return BaseTable.DateNotSet;
				}

				DateTime dtStartUTC = StartTime.ToUniversalTime();
				DateTime dtStartDayStartUTC = new DateTime(dtStartUTC.Year, dtStartUTC.Month, dtStartUTC.Day, 0, 0, 0, 0, DateTimeKind.Utc);

				return dtStartDayStartUTC.AddMinutes(-lAlarmMins);
			}
			set
			{
				// Clearing stores the not-set marker. Otherwise the minutes become midnight minus
				// the alarm time, so 09:00 UTC stores -540. The inequality check avoids rewriting
				// the field and raising notifications for an unchanged time.
				if (BaseTable.ToDateTime(value, true) == -1
					|| value == BaseTable.DateNotSet)
				{
					SetFieldLong(Database.Events.Fields.ALARM_MINS, Database.Events.ALARM_NOT_SET);
					OnPropertyChanged(nameof(AlldayAlarmTime));
					OnPropertyChanged(nameof(AlldayAlarmTimeMilliseconds));
					OnPropertyChanged(nameof(AlldayAlarmMinutesIntoDay));
					return;
				}

				if (AlldayAlarmTime != value.ToUniversalTime())
				{
					DateTime dtStartUTC = StartTime.ToUniversalTime();
					DateTime dtStartDayStartUTC = new DateTime(dtStartUTC.Year, dtStartUTC.Month, dtStartUTC.Day, 0, 0, 0, 0, DateTimeKind.Utc);

					SetFieldLong(Database.Events.Fields.ALARM_MINS, (long) (dtStartDayStartUTC - value.ToUniversalTime()).TotalMinutes);
					OnPropertyChanged(nameof(AlldayAlarmTime));
					OnPropertyChanged(nameof(AlldayAlarmTimeMilliseconds));
					OnPropertyChanged(nameof(AlldayAlarmMinutesIntoDay));
				}
			}
		}

		public long AlldayAlarmTimeMilliseconds
		{
			get => BaseTable.ToDateTime(AlldayAlarmTime, true);
			set => AlldayAlarmTime = BaseTable.ToDateTime(value);
		}

		/// <summary>
		/// Offset of the alarm from UTC midnight of the start day, the inverse of the stored
		/// minutes: a stored -540 reads as 540, and -1 means no alarm in both directions. Setting
		/// 540 builds 09:00 UTC and hands it to AlldayAlarmTime, which stores -540.
		/// </summary>
		public long AlldayAlarmMinutesIntoDay
		{
			get
			{
				DateTime dtAlldayAlarmTime = AlldayAlarmTime;

				if (dtAlldayAlarmTime == DateTime.MinValue
					|| dtAlldayAlarmTime == BaseTable.DateNotSet)
				{
					return -1;
				}

				DateTime dtStartUTC = StartTime.ToUniversalTime();
				DateTime dtStartDayStartUTC = new DateTime(dtStartUTC.Year, dtStartUTC.Month, dtStartUTC.Day, 0, 0, 0, 0, DateTimeKind.Utc);

				return (int) (dtAlldayAlarmTime - dtStartDayStartUTC).TotalMinutes;
			}
			set
			{
				if (value == -1)
				{
					AlldayAlarmTime = BaseTable.DateNotSet;
					return;
				}

				DateTime dtStartUTC = StartTime.ToUniversalTime();
				DateTime dtStartDayStartUTC = new DateTime(dtStartUTC.Year, dtStartUTC.Month, dtStartUTC.Day, 0, 0, 0, 0, DateTimeKind.Utc);

				dtStartDayStartUTC = dtStartDayStartUTC.AddMinutes(value);

				AlldayAlarmTime = dtStartDayStartUTC.ToUniversalTime();
			}
		}

		private ObservableCollection<BaseOption<long>> _AlarmOptions;
		/// <summary>
		/// Built once per cache reset. It holds fixed choices, with -1 for no alarm and -2 for the
		/// custom dialog, and then inserts the stored alarmMins by value so an odd stored value
		/// such as 25 can still be selected. VerifyAlarmOptions clears this cache when the stored
		/// value is missing.
		/// </summary>
		public ObservableCollection<BaseOption<long>> AlarmOptions
		{
			get
			{
				if (_AlarmOptions == null)
				{
					_AlarmOptions = new ObservableCollection<BaseOption<long>>();
					_AlarmOptions.Add(new BaseOption<long>(App.GetString("NoAlarm"), -1));
					_AlarmOptions.Add(new BaseOption<long>(App.GetString("Time0Minutes"), 0));
					_AlarmOptions.Add(new BaseOption<long>(App.GetString("Time5Minutes"), 5));
					_AlarmOptions.Add(new BaseOption<long>(App.GetString("Time10Minutes"), 10));
					_AlarmOptions.Add(new BaseOption<long>(App.GetString("Time15Minutes"), 15));
					_AlarmOptions.Add(new BaseOption<long>(App.GetString("Time30Minutes"), 30));
					_AlarmOptions.Add(new BaseOption<long>(App.GetString("Time45Minutes"), 45));
					_AlarmOptions.Add(new BaseOption<long>(App.GetString("Time1Hour"), 60));
					_AlarmOptions.Add(new BaseOption<long>(App.GetString("Time2Hour"), 120));
					_AlarmOptions.Add(new BaseOption<long>(App.GetString("Time3Hour"), 180));
					_AlarmOptions.Add(new BaseOption<long>(App.GetString("Time12Hour"), 720));
					_AlarmOptions.Add(new BaseOption<long>(App.GetString("Days1"), 24 * 60));
					_AlarmOptions.Add(new BaseOption<long>(App.GetString("Days2"), 2 * 24 * 60));
					_AlarmOptions.Add(new BaseOption<long>(App.GetString("Time1Week"), 7 * 24 * 60));
					_AlarmOptions.Add(new BaseOption<long>(App.GetString("CustomAlarm"), -2));

					// If formatting the stored value fails, the error is logged and the list keeps
					// only the fixed choices.
					try
					{
						long lAlarmMins = GetFieldLong("alarmMins", 0);
						BaseOption<long> alarmOption = new BaseOption<long>(DateTimeFormatter.Duration((int) lAlarmMins), lAlarmMins);
						BaseOptionHelper.InsertOptionByValue(_AlarmOptions, alarmOption);
					}
					catch (Exception ex)
					{
						Log.e(TAG, "AlarmOptions [get]", ex);
					}
				}

				return _AlarmOptions;
			}
		}

		private List<BusyStatusOption> _BusyStatusOptions;
		public List<BusyStatusOption> BusyStatusOptions
		{
			get
			{
				if (_BusyStatusOptions == null)
				{
					_BusyStatusOptions = BusyStatusOption.All;
				}

				return _BusyStatusOptions;
			}
		}

		private List<BaseOption<string>> _TimeZoneOptions;
		/// <summary>
		/// Offers only system zones that TimeZoneHelper maps to a standard ID. The option value is
		/// that ID, which is the form eventTZ and rruleTZ hold.
		/// </summary>
		public List<BaseOption<string>> TimeZoneOptions
		{
			get
			{
				if (_TimeZoneOptions == null)
				{
					string timezoneID = null;

					// Build list of timezone options using system timezones
					_TimeZoneOptions = new List<BaseOption<string>>();

					foreach (TimeZoneInfo tzi in TimeZoneInfo.GetSystemTimeZones())
					{
						timezoneID = TimeZoneHelper.WindowsIDToStandardID(tzi.Id);
						if (string.IsNullOrEmpty(timezoneID) == false)
						{
							_TimeZoneOptions.Add(new BaseOption<string>(tzi.DisplayName, timezoneID));
						}
					}
				}

				return _TimeZoneOptions;
			}
		}

		private List<BaseOption<string>> _TimeZoneOptionsAlt;
		/// <summary>
		/// Same as TimeZoneOptions but led by an empty value meaning the PC's own zone.
		/// ShowEditTimezoneChanged maps that empty choice back to the current system zone.
		/// </summary>
		public List<BaseOption<string>> TimeZoneOptionsAlt
		{
			get
			{
				if (_TimeZoneOptionsAlt == null)
				{
					string timezoneID = null;

					// Build list of timezone options using system timezones
					_TimeZoneOptionsAlt = new List<BaseOption<string>>();

					// Add blank value to represent "use local timezone"
					_TimeZoneOptionsAlt.Add(new BaseOption<string>(App.GetString("UsePCTimeZone"), ""));

					foreach (TimeZoneInfo tzi in TimeZoneInfo.GetSystemTimeZones())
					{
						timezoneID = TimeZoneHelper.WindowsIDToStandardID(tzi.Id);
						if (string.IsNullOrEmpty(timezoneID) == false)
						{
							_TimeZoneOptionsAlt.Add(new BaseOption<string>(tzi.DisplayName, timezoneID));
						}
					}
				}

				return _TimeZoneOptionsAlt;
			}
		}

		/// <summary>
		/// Created in the constructor for the current CRM style and shared by the type list,
		/// subject parsing and subject rebuilding.
		/// </summary>
		private ActivityTypeHelper ActivityTypeHelper = null;
		private List<BaseOption<long>> _ActivityTypes = null;
		/// <summary>
		/// Reads activity types in name order, filtered on uiMode: one CRM style selects 2 and
		/// every other style selects 1. Each row's label is replaced by the translated category
		/// name from column 2. Only categories the helper treats as events are kept, with the
		/// column 0 id as the option value.
		/// </summary>
		public List<BaseOption<long>> ActivityTypes
		{
			get
			{
				if (_ActivityTypes == null)
				{
					List<string> selectionArgs = new List<string>();
					string selection = "uiMode=?";
					switch (Prefs.App.CRMStyle)
					{
						case AppPrefs.CRMStyleOption.Goldmine:
							selectionArgs.Add("2");
							break;
						case AppPrefs.CRMStyleOption.Act:
						default:
							selectionArgs.Add("1");
							break;
					}

					_ActivityTypes = new List<BaseOption<long>>();
					using (DataTable table = App.DB.ActivityTypes.GetRecords(selection, selectionArgs.ToArray(), "name ASC"))
					{
						if (table != null)
						{
							string sName = null;
							string sCatName = null;
							long lID = 0;

							foreach (DataRow row in table.Rows)
							{
								lID = (long) row[0];
								sName = row[1] as string;
								sCatName = row[2] as string;

								sName = ActivityTypeHelper.TranslateName(sCatName);

								if (ActivityTypeHelper.IsEvent(sCatName))
								{
									_ActivityTypes.Add(new BaseOption<long>(sName, lID));
								}
							}
						}
					}
				}

				return _ActivityTypes;
			}
		}

		private long _ActivityTypeID;
		/// <summary>
		/// Clears Emoji when it was only the old type's emoji, so that UpdateSubjectFromParts can
		/// pick up the new type's emoji. With DefaultCallsToFree on, switching to a call type sets
		/// Free, and leaving a call type for a timed event sets Busy.
		/// </summary>
		public long ActivityTypeID
		{
			get
			{
				return _ActivityTypeID;
			}
			set
			{
				if (_ActivityTypeID != value)
				{
					// Make sure to update emoji if the emoji is using the activity type's emoji
					ActivityTypeData oldDataType = ActivityTypeHelper.GetActivityTypeDataByID(_ActivityTypeID);
					ActivityTypeData newDataType = ActivityTypeHelper.GetActivityTypeDataByID(value);

					_ActivityTypeID = value;

					if (oldDataType != null
						&& string.Equals(oldDataType.Emoji, Emoji))
					{
						_Emoji = null;
					}

					OnPropertyChanged(nameof(ActivityTypeID));
					UpdateSubjectFromParts();

					if (Prefs.Events.DefaultCallsToFree)
					{
						if (newDataType != null
							&& newDataType.GetHistoryType() == Histories.HistoryType.Call)
						{
							// New type is Call, set to free
							SetFieldLong("busyStatus", (long) QuaviRex.Database.Events.BusyStatus.Free);
						}
						else if (oldDataType != null
							&& oldDataType.GetHistoryType() == Histories.HistoryType.Call
							&& !Allday)
						{
							// Old type is call and not an allday event, set to busy
							SetFieldLong("busyStatus", (long) QuaviRex.Database.Events.BusyStatus.Busy);
						}

					}
				}
			}
		}

		/// <summary>
		/// Subject text without the type or emoji. Every set rebuilds the stored subject field from
		/// the parts.
		/// </summary>
		public string Subject
		{
			get
			{
				return _Subject;
			}
			set
			{
				_Subject = value;
				OnPropertyChanged(nameof(Subject));
				UpdateSubjectFromParts();
			}
		}
		private string _Subject;

		private List<EmojiOption> _EmojiOptions = null;
		/// <summary>
		/// Pads the list so it fills a near-square grid. With 23 entries after the blank one, COLS
		/// is (int)(4.80+0.5)=5 and ROWS is (23+4)/5=5, so two more blanks bring it to 25.
		/// EmojiGrid_Loaded uses the same formula to place the cells.
		/// </summary>
		public List<EmojiOption> EmojiOptions
		{
			get
			{
				if (_EmojiOptions == null)
				{
					_EmojiOptions = EmojiOption.All;

					// Add in blank emoji
					_EmojiOptions.Add(new EmojiOption("", 0));

					// Make list a square
					int COLS = (int) (Math.Sqrt(_EmojiOptions.Count) + 0.5);
					int ROWS = (_EmojiOptions.Count + COLS - 1) / COLS;

					while ((COLS * ROWS) > _EmojiOptions.Count)
					{
						_EmojiOptions.Add(new EmojiOption("", 0));
					}
				}

				return _EmojiOptions;
			}
		}

		private string _Emoji = null;
		/// <summary>
		/// Every set rebuilds the stored subject, which prefixes the emoji unless it matches the
		/// activity type's own emoji.
		/// </summary>
		public string Emoji
		{
			get
			{
				return _Emoji;
			}
			set
			{
				_Emoji = value;
				OnPropertyChanged(nameof(Emoji));
				UpdateSubjectFromParts();
			}
		}

		private DateTime _DefaultAlarmTime = DateTime.MinValue;
		/// <summary>
		/// Suggested alarm for all-day events; only UpdateDefaultAlarmTime assigns it.
		/// </summary>
		public DateTime DefaultAlarmTime
		{
			get
			{
				return _DefaultAlarmTime;
			}
			set
			{
				_DefaultAlarmTime = value;
				OnPropertyChanged(nameof(DefaultAlarmTime));
			}
		}

		/// <summary>
		/// Together with ConflictStartTime, ConflictEndTime and ConflictBusyStatus, these are the
		/// inputs of the last conflict search. CheckForConflicts returns early while all four still
		/// match.
		/// </summary>
		private bool ConflictAllday = false;
		private List<CalendarHelper.CalendarConflictInfo> _CalendarConflicts = null;
		/// <summary>
		/// Setting the list also notifies the tooltip, which is derived from it.
		/// </summary>
		public List<CalendarHelper.CalendarConflictInfo> CalendarConflicts
		{
			get
			{
				return _CalendarConflicts;
			}
			set
			{
				_CalendarConflicts = value;
				OnPropertyChanged(nameof(CalendarConflicts));
				OnPropertyChanged(nameof(CalendarConflictTooltip));
			}
		}

		/// <summary>
		/// Produces one line per conflict: the date range followed by the subject. All-day
		/// conflicts are shown with the end moved back a day, so a one-day event ending at the next
		/// midnight displays as that single day.
		/// </summary>
		public string CalendarConflictTooltip
		{
			get
			{
				if (CalendarConflicts == null
					|| CalendarConflicts.Count == 0)
				{
					return null;
				}

				string sConflict = "";
				foreach (CalendarHelper.CalendarConflictInfo conflict in CalendarConflicts)
				{
					if (sConflict.Length > 0)
					{
						sConflict += "\r\n";
					}

					sConflict += DateTimeFormatter.GetRelativeDateRange(conflict.StartTime, conflict.Allday ? conflict.EndTime.AddDays(-1) : conflict.EndTime, conflict.Allday);
					sConflict += " " + conflict.Subject;
				}

				return sConflict;
			}
		}

		private DateTime ConflictStartTime = DateTime.MinValue;
		private DateTime ConflictEndTime = DateTime.MinValue;
		private long ConflictBusyStatus = (long) QuaviRex.Database.Events.BusyStatus.Busy;
		/// <summary>
		/// Optional popup listing the conflicts. When it is null, the hyperlink opens a day view
		/// instead.
		/// </summary>
		protected virtual Popup ConflictPopup
		{
			get;
			set;
		}

		/// <summary>
		/// Guards OnDurationMore against reentry while its dialog is open.
		/// </summary>
		protected bool InOnDurationMore = false;
		/// <summary>
		/// The Allday value the cached duration list was built for; a mismatch forces a rebuild.
		/// </summary>
		private bool DefaultDurationOptionsForAllday = false;
		private ObservableCollection<BaseOption<long>> _DefaultDurationOptions = null;
		/// <summary>
		/// In timed mode, values are minutes, and -1 is the More entry, added last so it stays at
		/// the bottom. In all-day mode, each value is how many minutes the end lies after the
		/// start, so the one-day label has value 0 and the two-day label has 1440.
		/// </summary>
		public ObservableCollection<BaseOption<long>> DefaultDurationOptions
		{
			get
			{
				if (_DefaultDurationOptions == null
					|| DefaultDurationOptionsForAllday != Allday)
				{
					_DefaultDurationOptions = new ObservableCollection<BaseOption<long>>();

					if (Allday == false)
					{
						// Add custom preset timed values
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(0), 0));
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(5), 5));
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(10), 10));
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(15), 15));
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(20), 20));
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(30), 30));
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(40), 40));
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(45), 45));
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(60), 60));
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(120), 120));

						// Add custom preference time values
						long lDurationMinutes = 0;

						lDurationMinutes = Prefs.Events.CustomDurationMinutes;
						if (lDurationMinutes >= 0)
						{
							BaseOption<long> durationOption = new BaseOption<long>(DateTimeFormatter.Duration((int) lDurationMinutes), lDurationMinutes);
							BaseOptionHelper.InsertOptionByValue(_DefaultDurationOptions, durationOption);
						}

						lDurationMinutes = Prefs.Events.CustomDurationMinutes2;
						if (lDurationMinutes >= 0)
						{
							BaseOption<long> durationOption = new BaseOption<long>(DateTimeFormatter.Duration((int) lDurationMinutes), lDurationMinutes);
							BaseOptionHelper.InsertOptionByValue(_DefaultDurationOptions, durationOption);
						}

						lDurationMinutes = Prefs.Events.DefaultDuration;
						if (lDurationMinutes >= 0)
						{
							BaseOption<long> durationOption = new BaseOption<long>(DateTimeFormatter.Duration((int) lDurationMinutes), lDurationMinutes);
							BaseOptionHelper.InsertOptionByValue(_DefaultDurationOptions, durationOption);
						}

						// Make sure value is listed
						VerifyDurationInDurationOptions();

						_DefaultDurationOptions.Add(new BaseOption<long>(App.GetString("More"), -1));
					}
					else
					{
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(1 * 24 * 60), 0));
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(2 * 24 * 60), (1 * 24 * 60)));
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(3 * 24 * 60), (2 * 24 * 60)));
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(4 * 24 * 60), (3 * 24 * 60)));
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(5 * 24 * 60), (4 * 24 * 60)));
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(6 * 24 * 60), (5 * 24 * 60)));
						_DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(7 * 24 * 60), (6 * 24 * 60)));

						// Add value only if it is currently "over the top".
						if (DurationMinutes % (24 * 60) == 0)
						{
							// Make sure value is listed
							VerifyDurationInDurationOptions();
						}
					}

					DefaultDurationOptionsForAllday = Allday;
				}

				return _DefaultDurationOptions;
			}
		}

		/// <summary>
		/// Inserts the current duration into the cached list so the combo can show it. It does
		/// nothing when the list is not built yet or either end is still year 1 (MinValue). A
		/// negative duration, meaning an end before the start, is never listed.
		/// </summary>
		private void VerifyDurationInDurationOptions()
		{
			if (_DefaultDurationOptions == null)
				return;

			// If not set, ignore
			if (StartTime.Year <= 1)
				return;

			// If not set, ignore
			if (EndTime.Year <= 1)
				return;

			if (DurationMinutes >= 0)
			{
				BaseOptionHelper.InsertOptionByValue(_DefaultDurationOptions, new BaseOption<long>(DateTimeFormatter.Duration((int) DurationMinutes), DurationMinutes));
				OnPropertyChanged(nameof(DurationMinutes));
			}
		}

		/// <summary>
		/// Reads and writes only the recurrence type within the rrule field, reparsing the rule
		/// against the start time each time. The rest of the rule is regenerated by toRRule on
		/// write.
		/// </summary>
		public long RecurrenceType
		{
			get
			{
				RecurringHelper rHelper = new RecurringHelper(GetFieldString("rrule", null), StartTime);
				return rHelper.m_iRecurrenceType;
			}
			set
			{
				RecurringHelper rHelper = new RecurringHelper(GetFieldString("rrule", null), StartTime);
				rHelper.m_iRecurrenceType = (int) value;
				SetFieldString("rrule", rHelper.toRRule());
			}
		}

#endregion

#region Show/Get Edit Info

		/// <summary>
		/// Opens the editor without extra parameters.
		/// </summary>
		public static void Show(Window parent, long lEventID, long lInternalEventID)
		{
			Show(parent, lEventID, lInternalEventID, null);
		}

		/// <summary>
		/// DefaultSize picks the sizing mode: both dimensions positive gives a fixed size, only
		/// width positive sizes height to content, only height positive sizes width, and neither
		/// sizes both. Extra parameters are merged in after the id entries.
		/// </summary>
		public static void Show(Window parent, long lEventID, long lInternalEventID, PageParameters parametersDefault)
		{
			Uri uri = NAVIGATE_URI;
			PageParameters parameters = new PageParameters();
			DialogWindow dialog = null;

			Size size = DefaultSize;
			SizeToContent sizeToContent = ((size.Width > 0) && (size.Height > 0))
				? SizeToContent.Manual
				: (size.Width > 0)
					? SizeToContent.Height
					: (size.Height > 0)
						? SizeToContent.Width
						: SizeToContent.WidthAndHeight;

			string associationGroup = uri.ToString() + "_editDialog";

			parameters[PARAMETER_ID] = lEventID;
			// An internal id of 0 is left out, so LoadParameters falls back to its default of 0.
			if (lInternalEventID != 0)
			{
				parameters[PARAMETER_INTERNALID] = lInternalEventID;
			}

			if (parametersDefault != null
				&& parametersDefault.Parameters.Count > 0)
			{
				parameters.Add(parametersDefault);
			}

			dialog = new DialogWindow(uri, App.GetString("DejaCalendar"), parameters, sizeToContent, size, associationGroup);
			
			if (parent != null)
			{
				dialog.Owner = parent;
			}

			dialog.CenterWindowIfNearEdge = true;
			dialog.HideTitleBarOnDeactivate = false;
			dialog.ShowDialog();
		}

		/// <summary>
		/// Opens a new-event editor linked to the given contact, using the same sizing rules as
		/// Show.
		/// </summary>
		public static void ShowAddWithContact(Window parent, long lContactID, PageParameters parametersDefault = null)
		{
			Size size = DefaultSize;
			SizeToContent sizeToContent = ((size.Width > 0) && (size.Height > 0))
				? SizeToContent.Manual
				: (size.Width > 0)
					? SizeToContent.Height
					: (size.Height > 0)
						? SizeToContent.Width
						: SizeToContent.WidthAndHeight;

			PageParameters parameters = new PageParameters(parametersDefault);
			parameters[PARAMETER_LINKED_CONTACT_ID] = lContactID;

			DialogWindow dialog = new DialogWindow(NAVIGATE_URI, App.GetString("DejaCalendar"), parameters, sizeToContent, size, null);

			if (parent != null)
			{
				dialog.Owner = parent;
			}

			dialog.CenterWindowIfNearEdge = true;
			dialog.ShowDialog();
		}

#endregion

#region Overrides

		/// <summary>
		/// Builds the activity type helper for the configured CRM style and activity type
		/// preference; subject parsing and rebuilding both require it.
		/// </summary>
		public EventEditPage()
		{
			if (ActivityTypeHelper == null
				|| !ActivityTypeHelper.IsStyleLoaded(Prefs.App.CRMStyle, App.Prefs.Events.UseActivityTypes))
			{
				ActivityTypeHelper = new ActivityTypeHelper(Prefs.App.CRMStyle, App.Prefs.Events.UseActivityTypes);
			}

			PageRecordType = BaseTable.RecordType.Event;
		}

		protected override void LoadParameters()
		{
			base.LoadParameters();

			if (Parameters != null)
			{
				RecordInternalEventID = Parameters.GetLong(PARAMETER_INTERNALID, 0);
			}
		}

		protected override DataTable LoadRecord()
		{
			return App.DB.Events.GetRecord(RecordID);
		}

		/// <summary>
		/// Order matters here. Edit-mode rewriting of the parent series comes before the template
		/// and change checks. The event row is written inside a transaction. Completion handling,
		/// instance creation, notifications, alarms, attachments and the autocomplete list all
		/// follow after the commit.
		/// </summary>
		public override void SaveRecord()
		{
			bool bAdded = false;     // In this method this is used to keep track of new records

			base.SaveRecord();
			// Set before any early return; only the owner-ping refusal below turns it off, which
			// keeps the dialog open.
			CloseOnSave = true;

			Log.d(TAG, "SaveRecord() (" + ChangedFields.Count + " changed fields, (IsChanged=" + IsChanged + "))");

			if (IsSaveAllowed == false)
			{
				Log.d(TAG, "SaveRecord() Saving not allowed, skipping");
				return;
			}

			bool bIsCompleted = (GetFieldLong(Database.Events.Fields.COMPLETED, 0) == 1);

			// Check if multi user is enabled and if user ping is recent
			if (this.Prefs.App.MultiUserEnabled)
			{
				long lUserID = GetFieldLong(PARAMETER_USER_ID, 0);

				DateTime dtOwnerPing = DateTime.MinValue;

				// Completed events skip the ping check. When the owner's ping is stale and the
				// user declines the warning, the save stops.
				if ((bIsCompleted == false)
					&& (IsUserPingRecent(lUserID, out dtOwnerPing) == false)
					&& (ShowUserPingOldMessage(lUserID, dtOwnerPing) == false))
				{
					CloseOnSave = false;
					return;
				}
			}

			// Rewrites the parent series and turns this page's data into a new record before
			// anything else is written.
			if (Mode != default(EditMode))
			{
				UpdateFieldsForEditMode();
			}

			// Templates save only the changed fields and never touch the events table.
			if (IsTemplate)
			{
				SaveTemplate(App.DB.Events.ToTemplate(this.ChangedFields));
				return;
			}

			// A copied new record is saved even when IsChanged is false, as long as it has fields
			// to write.
			if (IsChanged || (IsRecordNew && ChangedFields.Count > 0 && IsCopiedRecord))
			{
				bool bCompletedChanged = (bIsCompleted != IsCompletedPrevious);

				DateTime dtMasterStartTimeUTC = DateTime.MinValue;
				DateTime dtMasterEndTimeUTC = DateTime.MinValue;
				bool bMasterAllday = false;
				long lMasterParentID = 0;

				// Occurrence timing and the series parent are read from the internal events row by
				// column position. They are only needed when the completed flag changed.
				if (bCompletedChanged
					&& (RecordInternalEventID != 0))
				{
					using (DataTable table = App.DB.InternalEvents.GetRecord(RecordInternalEventID))
					{
						DataRow row = (table.Rows.Count > 0) ? table.Rows[0] : null;
						if (row != null)
						{
							dtMasterStartTimeUTC = BaseTable.ToDateTime((long) row[4]);
							dtMasterEndTimeUTC = BaseTable.ToDateTime((long) row[5]);
							bMasterAllday = ((long) row[6] == 1);
							lMasterParentID = (long) row[9];
						}
					}
				}

				// Falls back to the record's own parent column and then, for a single-instance
				// edit, to the snapshotted parent row's autoid.
				if (lMasterParentID == 0)
				{
					// We don't have a master parent id (e.g. through RecordInternalEventID) so we
					// attempt to get the parent info from the internal events table
					lMasterParentID = GetFieldLong(Database.Events.Fields.PARENT_ID, 0);
					if ((lMasterParentID == 0)
						&& (Mode == EditMode.Instance)
						&& (ParentData != null)
						&& ParentData.ContainsKey("autoid"))
					{
						lMasterParentID = (long) ParentData["autoid"];
					}
				}

				if (Mode == EditMode.Instance)
				{
					// Links the split-off instance to its series unless a parent id is already
					// among the changes.
					if (lMasterParentID != 0
						&& !ChangedFields.ContainsKey(PARAMETER_PARENTID))
					{
						ChangedFields[PARAMETER_PARENTID] = lMasterParentID;
					}
				}

				App.DB.BeginTransaction();

				if (RecordID != 0)
				{
					// Drops this event's existing internal rows and zeroes the instance range
					// fields, so both are regenerated from the new values.
					App.DB.InternalEvents.DeleteRecordByEventID(RecordID);

					ChangedFields["firstInstanceDate"] = 0;
					ChangedFields["lastInstanceDate"] = 0;
				}

				// All-day ends are pinned to 12:00 UTC on their local calendar date. Noon UTC
				// falls on the same date for any offset from -12 to +12 hours, so a start at 23:30
				// local keeps its day.
				if (ChangedFields.ContainsKey("allDay")
					&& (long) ChangedFields["allDay"] == 1)
				{
					DateTime dtStartLocalTime = StartTime.ToLocalTime();
					DateTime dtEndLocalTime = EndTime.ToLocalTime();

					dtStartLocalTime = new DateTime(dtStartLocalTime.Year, dtStartLocalTime.Month, dtStartLocalTime.Day, 12, 0, 0, 0, DateTimeKind.Utc);
					dtEndLocalTime = new DateTime(dtEndLocalTime.Year, dtEndLocalTime.Month, dtEndLocalTime.Day, 12, 0, 0, 0, DateTimeKind.Utc);
					ChangedFields["startTimestampUTC"] = BaseTable.ToDateTime(dtStartLocalTime, true);
					ChangedFields["endTimestampUTC"] = BaseTable.ToDateTime(dtEndLocalTime, true);
				}

				// Owner
				if (RecordID == 0
					&& this.Prefs.App.MultiUserEnabled
					&& this.Prefs.App.MultiUserDefaultOwnerToUser
					&& !ChangedFields.ContainsKey(PARAMETER_USER_ID))
				{
					// New records in multi-user mode default their owner to the current user when
					// no owner was chosen.
					ChangedFields[PARAMETER_USER_ID] = App.CurrentUserID;
				}

				ChangedFields["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
				// createDate is filled when the record has none or is a copy, reusing the same
				// modifiedHH value.
				if ((GetFieldLong("createDate", 0) == 0)
					|| IsCopiedRecord)
				{
					ChangedFields["createDate"] = ChangedFields["modifiedHH"];
				}

				// Captured before AddRecord assigns RecordID, because the later steps must know
				// the record was new.
				bAdded = (RecordID == 0);

				Log.d(TAG, "SaveRecord() UpdateRecord() START");

				LogChangedFields();

				if (RecordID == 0)
				{
					RecordID = App.DB.Events.AddRecord(ChangedFields);
				}
				else
				{
					App.DB.Events.UpdateRecord(RecordID, ChangedFields);
				}

				Log.d(TAG, "SaveRecord() UpdateRecord() END");

				App.DB.CommitTransaction();

				if (bCompletedChanged)
				{
					// Completion proceeds when un-completing, when the completion dialog is turned
					// off, or when the dialog is accepted. It runs after the commit, using the
					// occurrence values read above, which stay MinValue when no internal id was
					// given.
					if (!bIsCompleted
						|| this.Prefs.Histories.UseCompletionDialog == false 
						|| HistoryEditMiniPage.ShowCompletionDialog(BaseTable.RecordType.Event, RecordID, RecordInternalEventID))
					{
						App.DB.CompleteEvent(RecordID, dtMasterStartTimeUTC, dtMasterEndTimeUTC, bMasterAllday, lMasterParentID, bIsCompleted, null);
						OnRecordChanged(BaseTable.RecordType.Event, this.RecordID);
					}
				}

				// Creates the internal event rows for a new or copied record, covering up to one
				// day past its start.
				if (IsCopiedRecord || bAdded)
				{
					// Because of how internal events for recurring items work, this will implicitly
					// update the last event date for the recurring item
					App.DB.CreateInternalEvent(RecordID, DateTime.MinValue, StartTime.AddDays(1));
				}

				Log.d(TAG, "SaveRecord() OnRecordChanged START");

				if (bAdded)
				{
					OnRecordAdded(BaseTable.RecordType.Event, RecordID);
				}
				else
				{
					OnRecordChanged(BaseTable.RecordType.Event, RecordID);
				}

				Log.d(TAG, "SaveRecord() OnRecordChanged END");

				// An instance or future edit also rewrote its series.
				App.DB.UpdateAlarms(BaseTable.RecordType.Event, RecordID, lMasterParentID);
			}

			// Save any attachments
			if (SaveAttachmentItems(this.PageRecordType, RecordID, AttachmentList.ToList()))
			{
				// Touch event because it's no longer valid
				App.DB.Events.TouchRecord(RecordID);
			}

			// Update autocomplete list
			string sMRU = this.Prefs.Events.MRUSubject;
			// The subject joins the autocomplete list only when it was part of this save and the
			// helper reports that the list changed.
			if (this.Prefs.General.UseAutocomplete
				&& ChangedFields != null
				&& ChangedFields.ContainsKey(PARAMETER_SUBJECT)
				&& UpdateAutoCompleteMRU(GetFieldString(PARAMETER_SUBJECT, null), ref sMRU))
			{
				this.Prefs.Events.MRUSubject = sMRU;
			}

			Log.d(TAG, "SaveRecord() END");
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();

			if (ParentWindow is DialogWindow)
			{
				((DialogWindow) ParentWindow).CenterOnSizeChange = false;
			}

			if (ParentWindow != null)
			{
				// Subscribed here and removed in OnUnloaded; the recurring-edit prompt runs once
				// the window content has rendered.
				ParentWindow.ContentRendered += ParentWindow_ContentRendered;
			}

			this.MoreMode = (this.Prefs.Events.ShowMoreByDefault)
				? SaveCancelMoreBaseControl.MoreModeOption.More
				: SaveCancelMoreBaseControl.MoreModeOption.Less;

			if (Prefs.Events.ShowEditTimezoneChanged == true)
			{
				Action action = new Action(delegate
				{
					ShowEditTimezoneChanged();
				});
				// Queued on the dispatcher so the timezone prompt appears after loading finishes
				// rather than in the middle of it.
				Dispatcher.BeginInvoke(action);
			}
		}

		protected override void OnUnloaded()
		{
			base.OnUnloaded();

			if (ParentWindow != null)
			{
				ParentWindow.ContentRendered -= ParentWindow_ContentRendered;
			}
		}

		protected override void InitializeDefaultValues()
		{
			base.InitializeDefaultValues();

			bool bAllday = false;
			if (Parameters != null
				&& Parameters.Parameters.ContainsKey(PARAMETER_STARTTIME))
			{
				// The start arrives in stored form and is converted to local time before any
				// rounding or defaults are applied.
				DateTime dtStart = BaseTable.ToDateTime(Parameters.GetLong(PARAMETER_STARTTIME, 0)).ToLocalTime();

				if (Parameters.Parameters.ContainsKey(PARAMETER_ALLDAY))
				{
					bAllday = (Parameters.GetLong(PARAMETER_ALLDAY, 0) == 1);
				}

				DateTime dtEnd = Parameters.Contains(PARAMETER_ENDTIME)
					? BaseTable.ToDateTime(Parameters.GetLong(PARAMETER_ENDTIME, 0)).ToLocalTime()
					: DateTime.MinValue;

				// Use default duration
				if (dtEnd == DateTime.MinValue
					&& Prefs.Events.DefaultDuration >= 0)
				{
					// With no end given, the preferred default duration is used when it is not
					// negative.
					dtEnd = dtStart.AddMinutes(Prefs.Events.DefaultDuration);
				}

				if (bAllday == true)
				{
					// All-day ends are pinned to noon UTC on their local date, matching what
					// SaveRecord does.
					dtStart = new DateTime(dtStart.Year, dtStart.Month, dtStart.Day, 12, 0, 0, 0, DateTimeKind.Utc);
					dtEnd = new DateTime(dtEnd.Year, dtEnd.Month, dtEnd.Day, 12, 0, 0, 0, DateTimeKind.Utc);
				}

				SetField(Database.Events.Fields.START_TIME_UTC, BaseTable.ToDateTime(dtStart, true));

				if (bAllday == false)
				{
					// A timed event without any end gets one hour; an all-day event without one
					// ends on the same day.
					SetField(Database.Events.Fields.END_TIME_UTC, BaseTable.ToDateTime((dtEnd != DateTime.MinValue) ? dtEnd : dtStart.AddHours(1), true));
				}
				else
				{
					// Set to same day so it's just an allday event
					SetField(Database.Events.Fields.END_TIME_UTC, BaseTable.ToDateTime((dtEnd != DateTime.MinValue) ? dtEnd : dtStart, true));
				}

				SetField(Database.Events.Fields.ALL_DAY, bAllday ? 1L : 0L);

				if (bAllday)
				{
					// Allday events should be free
					SetField(Database.Events.Fields.BUSY_STATUS, (long) QuaviRex.Database.Events.BusyStatus.Free);
				}

				// The properties are set from the stored fields so that StartTime and EndTime hold
				// local values and the changes are recorded.
				StartTimeMilliseconds = (long) GetField(Database.Events.Fields.START_TIME_UTC);
				EndTimeMilliseconds = (long) GetField(Database.Events.Fields.END_TIME_UTC);
				Allday = bAllday;
			}
			else
			{
				SetDefaultStartEndDate();
			}

			// All-day alarms are stored as negative minutes from UTC midnight, so a default of 540
			// becomes -540, which is 09:00 UTC on the start day. VerifyAlarmOptions then makes
			// sure the list contains the value.
			if (bAllday)
			{
				if (this.Prefs.Alarms.DefaultAlldayAlarmMinutes >= 0)
				{
					// Set the alldayAlarmTime
					SetField("alarmMins", -Prefs.Alarms.DefaultAlldayAlarmMinutes);
					VerifyAlarmOptions();
				}

				OnPropertyChanged(nameof(AlldayAlarmTime));
				OnPropertyChanged(nameof(AlldayAlarmTimeMilliseconds));
			}
			else if (this.Prefs.Alarms.DefaultAlarmMinutes >= 0)
			{
				// Similarly at StartTime.AddMinutes(-Prefs.Alarms.DefaultAlarmMinutes) but set alarmMins not alarmTime
				SetField("alarmMins", Prefs.Alarms.DefaultAlarmMinutes);
				VerifyAlarmOptions();
			}

			// Event and recurrence zones use the preferred default zone when one is set, otherwise
			// the PC zone's standard ID.
			string sTimeZoneID = TimeZoneHelper.WindowsIDToStandardID(TimeZoneInfo.Local.Id);
			if (string.IsNullOrEmpty(Prefs.Events.DefaultTimezone) == false)
			{
				sTimeZoneID = Prefs.Events.DefaultTimezone;
			}

			SetField("eventTZ", sTimeZoneID);
			SetField("rruleTZ", sTimeZoneID);

			// Calls get a subject prefix that depends on the calendar format, and an end equal to
			// the start plus CallDurationMinutesDefault × 60,000 in stored units.
			if (Parameters != null
				&& Parameters.GetBool(PARAMETER_IS_CALL, false))
			{
				if (Prefs.Events.CalendarFormat == EventsPrefs.CalendarFormatOption.BradaVexOriginal)
				{
					SetField(PARAMETER_SUBJECT, "(Call) ");
				}
				else
				{
					SetField(PARAMETER_SUBJECT, "Call-");
				}

				EndTimeMilliseconds = StartTimeMilliseconds + (60 * 1000 * this.Prefs.Events.CallDurationMinutesDefault);
			}

			// An owner passed in wins. Notify is turned on when that owner is another positive
			// user id and ShowNotify is true.
			if (Parameters != null
				&& Parameters.Contains(PARAMETER_USER_ID))
			{
				SetField(PARAMETER_USER_ID, Parameters.GetString(PARAMETER_USER_ID, null));

				if (ShowNotify
					&& (App.CurrentUserID != Parameters.GetLong(PARAMETER_USER_ID, 0))
					&& Parameters.GetLong(PARAMETER_USER_ID, 0) > 0)
				{
					SetFieldLong(PARAMETER_NOTIFY, 1);
				}
			}
			else if (Product.IsMultiUserSupported
				&& this.Prefs.App.MultiUserEnabled
				&& this.Prefs.App.MultiUserDefaultOwnerToUser)
			{
				// Owner to current user
				SetField(PARAMETER_USER_ID, App.CurrentUserID);
			}

			// Categories
			string sCategories = null;

			// Categories passed as parameters win over the preference, and a preference of empty
			// or "-" means none. The first listed category also fills the single category field.
			if (Parameters != null
				&& Parameters.Contains(PARAMETER_CATEGORIES))
			{
				sCategories = Parameters.GetString(PARAMETER_CATEGORIES, null);
			}
			else if ((this.Prefs.Events.DefaultCategory != null)
				&& (this.Prefs.Events.DefaultCategory != "")
				&& (this.Prefs.Events.DefaultCategory != "-"))
			{
				sCategories = BaseTable.NormalizeList(this.Prefs.Events.DefaultCategory);
			}

			if (!string.IsNullOrWhiteSpace(sCategories))
			{
				SetFieldString(Database.Events.Fields.MULTICATEGORY, sCategories);
				SetFieldString(Database.Events.Fields.CATEGORY, BaseTable.FirstInList(sCategories));
			}
		}

		/// <summary>
		/// Subject and note passed as parameters overwrite whatever the defaults set.
		/// </summary>
		protected override void InitializeImportedFields()
		{
			base.InitializeImportedFields();

			if(Parameters != null)
			{
				if(Parameters.Contains(PARAMETER_SUBJECT))
				{
					SetField(PARAMETER_SUBJECT, Parameters.GetString(PARAMETER_SUBJECT, null));
				}

				if(Parameters.Contains(PARAMETER_NOTE))
				{
					SetField(PARAMETER_NOTE, Parameters.GetString(PARAMETER_NOTE, null));
				}
			}
		}

		/// <summary>
		/// After the database defaults are applied, an owner passed as a parameter replaces the
		/// copied row's owner.
		/// </summary>
		protected override bool InitializeDefaultValuesForDataRow(DataRow row)
		{
			base.InitializeDefaultValuesForDataRow(row);
			bool ret = InitializeDefaultValuesFromDB(row, App.DB.Events.DefaultValues, "startTimestampUTC", "endTimestampUTC", "allDay");

			// Ensure Owner is set to copied event owner
			if (row != null
				&& Parameters != null
				&& Parameters.Contains(PARAMETER_USER_ID))
			{
				row[PARAMETER_USER_ID] = Parameters.GetLong(PARAMETER_USER_ID, 0);
			}

			return ret;
		}

		protected override void OnRecordLoaded()
		{
			base.OnRecordLoaded();

			if (RecordID != 0 || RecordCopiedID != 0)
			{
				// Records whether each end was already set before loading, for example by
				// InitializeDefaultValues, by comparing against the stored form of MinValue.
				long minDefaultValue = BaseTable.ToDateTime(DateTime.MinValue, true);
				bool startChanged = StartTimeMilliseconds != minDefaultValue;
				bool endChanged = EndTimeMilliseconds != minDefaultValue;

				// Setting the properties marks both timestamps as changed. So IsChanged is reset,
				// and, for an edit that is not a copy, timestamp entries that came only from
				// loading are removed.
				StartTimeMilliseconds = GetFieldLong(Database.Events.Fields.START_TIME_UTC, 0);
				EndTimeMilliseconds = GetFieldLong(Database.Events.Fields.END_TIME_UTC, 0);

				// Keep track of whether we should update the dates during save
				// This is done so we don't overwrite a DB value with custom timezone
				// info if the user didn't update the date
				IsCompletedPrevious = (GetFieldLong(Database.Events.Fields.COMPLETED, 0) == 1);

				IsChanged = false;

				if (!IsCopiedRecord)
				{
					if (!startChanged
						&& ChangedFields.ContainsKey("startTimestampUTC"))
					{
						ChangedFields.Remove("startTimestampUTC");
					}

					if (!endChanged
						&& ChangedFields.ContainsKey("endTimestampUTC"))
					{
						ChangedFields.Remove("endTimestampUTC");
					}
				}
			}

			OnPropertyChanged(nameof(Allday));
			OnPropertyChanged(nameof(AlldayAlarmTime));
			OnPropertyChanged(nameof(AlldayAlarmTimeMilliseconds));
			OnPropertyChanged(nameof(RecurrenceType));
			OnPropertyChanged(nameof(AlldayAlarmMinutesIntoDay));
			// Rebuilds the alarm list if the loaded alarm minutes are not among its options.
			VerifyAlarmOptions();

			// Parse category
			ParseActivityTypeAndSubject();

			// A record opened for one occurrence closes itself when the page has no DataContext or
			// the occurrence row's column 10 marks it read-only.
			if (RecordInternalEventID > 0)
			{
				bool bEditable = (RecordInternalEventID > 0) && (this.DataContext != null);

				if (bEditable)
				{
					// Cannot edit read only states (holidays, birthdays, etc)
					using (DataTable table = App.DB.InternalEvents.GetRecord(RecordInternalEventID))
					{
						if (table != null && table.Rows.Count > 0)
						{
							long lReadOnly = (long) table.Rows[0][10];
							if (lReadOnly == 10000
								|| lReadOnly == 10001
								|| lReadOnly == 10002)
							{
								bEditable = false;
							}
						}
					}
				}

				if (bEditable == false)
				{
					Log.d(TAG, "OnRecordLoaded() Record is not editable, closing dialog");
					Close();
				}
			}

			// From this point on, rrule changes refresh RecurrenceType and busyStatus changes
			// rerun the conflict search.
			RecordTable.ColumnChanged += RecordTable_ColumnChanged;

			// Drops a duration list that was built before loading for the other Allday mode.
			if (DefaultDurationOptionsForAllday != Allday
				&& _DefaultDurationOptions != null)
			{
				_DefaultDurationOptions = null;
				OnPropertyChanged(nameof(DefaultDurationOptions));
				OnPropertyChanged(nameof(DurationMinutes));
			}

			UpdateDefaultAlarmTime();

			// For a reschedule, the note is prefixed with the old start: date and time for timed
			// events, date only for all-day ones.
			if (IsRescheduled)
			{
				string sNote = GetFieldString(PARAMETER_NOTE, null);
				if (sNote == null)
					sNote = "";

				string sOldDate = (Allday == false)
					? DateTimeFormatter.MediumDateTime(StartTime)
					: DateTimeFormatter.MediumDate(StartTime);

				sNote = App.GetString("RescheduleNoteInfo", sOldDate) + "\r\n\r\n" + sNote;

				SetFieldString(PARAMETER_NOTE, sNote);
			}
		}

		/// <summary>
		/// Changes to rrule or busyStatus made directly on the table would bypass the property
		/// setters, so they are routed to the matching refresh here.
		/// </summary>
		private void RecordTable_ColumnChanged(object sender, DataColumnChangeEventArgs e)
		{
			if (e.Column.ColumnName.Equals("rrule"))
			{
				OnPropertyChanged(nameof(RecurrenceType));
			}
			else if (e.Column.ColumnName.Equals("busyStatus"))
			{
				CheckForConflicts();
			}
		}

		/// <summary>
		/// Returns the event's subject, or an empty string when the row is missing.
		/// </summary>
		protected override string GetRecordDisplayString(long lID)
		{
			string sName = "";
			using (DataTable table = App.DB.Events.GetRecord(lID))
			{
				if (table != null)
				{
					DataRow row = (table.Rows.Count > 0) ? table.Rows[0] : null;
					if (row != null)
					{
						sName = (string) row[PARAMETER_SUBJECT];
					}
					row = null;
				}
			}

			return sName;
		}

		/// <summary>
		/// A non-recurring event with no split in progress is deleted together with its internal
		/// rows. Otherwise, Instance adds an exception at ExceptionStart, Future ends the series
		/// from that point, and Base deletes the whole series.
		/// </summary>
		protected override void DeleteRecord()
		{
			if (string.IsNullOrWhiteSpace(GetFieldString("rrule", null)) && (ExceptionStart == DateTime.MinValue))
			{
				if (RecordID != 0)
				{
					App.DB.Events.DeleteRecord(RecordID);
					App.DB.DeleteInternalEventByEventID(RecordID);
				}

				OnRecordDeleted(BaseTable.RecordType.Event, RecordID);
				return;
			}

			switch (Mode)
			{
				case EditMode.Instance:
					App.DB.CreateEventException(RecordID, ExceptionStart);
					break;

				case EditMode.Future:
					App.DB.DeleteEventFutureInstances(RecordID, ExceptionStart);
					break;

				case EditMode.Base:
					App.DB.Events.DeleteRecord(RecordID);
					App.DB.DeleteInternalEventByEventID(RecordID);
					break;
			}

			OnRecordDeleted(BaseTable.RecordType.Event, RecordID);
		}

		protected override string GetDeleteConfirmationMessage(long lID)
		{
			return App.GetString("DeleteConfirmationEvent", GetRecordDisplayString(lID));
		}

		/// <summary>
		/// After the base class handles the contact, copies the contact id and name, the categories
		/// with the first as main category, the full location and the private flag into the event
		/// fields.
		/// </summary>
		protected override void AddDefaultContact(
			long lContactID,
			string sContactName,
			string sMultiCategory,
			string sLocation,
			string sLocationName,
			string sLocationCompany,
			string sLocationStreet,
			string sLocationCity,
			string sLocationState,
			string sLocationZip,
			string sLocationCountry,
			long   lLocationMapType,
			string sLocationMapFile,
			string sLocationMapFileOther,
			double dLocationLatitude,
			double dLocationLongitude,
			bool   bPrivate)
		{
			base.AddDefaultContact(
				lContactID,
				sContactName,
				sMultiCategory,
				sLocation,
				sLocationName,
				sLocationCompany,
				sLocationStreet,
				sLocationCity,
				sLocationState,
				sLocationZip,
				sLocationCountry,
				lLocationMapType,
				sLocationMapFile,
				sLocationMapFileOther,
				dLocationLatitude,
				dLocationLongitude,
				bPrivate);

			SetField(Database.Events.Fields.MULTICONTACTIDS, BaseTable.NormalizeList(lContactID.ToString()));
			SetField(Database.Events.Fields.MULTICONTACTNAMES, BaseTable.NormalizeList(sContactName));

			SetField(Database.Events.Fields.MULTICATEGORY, BaseTable.NormalizeList(sMultiCategory));
			SetField(Database.Events.Fields.CATEGORY, BaseTable.FirstInList(sMultiCategory));

			SetField(Database.Events.Fields.LOCATION, sLocation);
			SetField(Database.Events.Fields.LOCATION_NAME, sLocationName);
			SetField(Database.Events.Fields.LOCATION_COMPANY, sLocationCompany);
			SetField(Database.Events.Fields.LOCATION_STREET, sLocationStreet);
			SetField(Database.Events.Fields.LOCATION_CITY, sLocationCity);
			SetField(Database.Events.Fields.LOCATION_STATE, sLocationState);
			SetField(Database.Events.Fields.LOCATION_ZIP, sLocationZip);
			SetField(Database.Events.Fields.LOCATION_COUNTRY, sLocationCountry);
			SetField(Database.Events.Fields.LOCATION_MAPTYPE, lLocationMapType);
			SetField(Database.Events.Fields.LOCATION_MAPFILE, sLocationMapFile);
			SetField(Database.Events.Fields.LOCATION_MAPFILE_OTHER, sLocationMapFileOther);
			SetField(Database.Events.Fields.LOCATION_LATITUDE, dLocationLatitude);
			SetField(Database.Events.Fields.LOCATION_LONGITUDE, dLocationLongitude);
			SetField(Database.Events.Fields.PRIVATE, bPrivate ? 1L : 0L);
		}

		/// <summary>
		/// Same as AddDefaultContact but with contact id and name lists, each normalized before it
		/// is stored.
		/// </summary>
		protected override void AddDefaultContacts(
			string sMultiContactIds,
			string sMultiContactNames,
			string sMultiCategory,
			string sLocation,
			string sLocationName,
			string sLocationCompany,
			string sLocationStreet,
			string sLocationCity,
			string sLocationState,
			string sLocationZip,
			string sLocationCountry,
			long   lLocationMapType,
			string sLocationMapFile,
			string sLocationMapFileOther,
			double dLocationLatitude,
			double dLocationLongitude,
			bool   bPrivate)
		{
			base.AddDefaultContacts(
				sMultiContactIds,
				sMultiContactNames,
				sMultiCategory,
				sLocation,
				sLocationName,
				sLocationCompany,
				sLocationStreet,
				sLocationCity,
				sLocationState,
				sLocationZip,
				sLocationCountry,
				lLocationMapType,
				sLocationMapFile,
				sLocationMapFileOther,
				dLocationLatitude,
				dLocationLongitude,
				bPrivate);

			SetField(Database.Events.Fields.MULTICONTACTIDS, BaseTable.NormalizeList(sMultiContactIds));
			SetField(Database.Events.Fields.MULTICONTACTNAMES, BaseTable.NormalizeList(sMultiContactNames));

			SetField(Database.Events.Fields.MULTICATEGORY, BaseTable.NormalizeList(sMultiCategory));
			SetField(Database.Events.Fields.CATEGORY, BaseTable.FirstInList(sMultiCategory));

			SetField(Database.Events.Fields.LOCATION, sLocation);
			SetField(Database.Events.Fields.LOCATION_NAME, sLocationName);
			SetField(Database.Events.Fields.LOCATION_COMPANY, sLocationCompany);
			SetField(Database.Events.Fields.LOCATION_STREET, sLocationStreet);
			SetField(Database.Events.Fields.LOCATION_CITY, sLocationCity);
			SetField(Database.Events.Fields.LOCATION_STATE, sLocationState);
			SetField(Database.Events.Fields.LOCATION_ZIP, sLocationZip);
			SetField(Database.Events.Fields.LOCATION_COUNTRY, sLocationCountry);
			SetField(Database.Events.Fields.LOCATION_MAPTYPE, lLocationMapType);
			SetField(Database.Events.Fields.LOCATION_MAPFILE, sLocationMapFile);
			SetField(Database.Events.Fields.LOCATION_MAPFILE_OTHER, sLocationMapFileOther);
			SetField(Database.Events.Fields.LOCATION_LATITUDE, dLocationLatitude);
			SetField(Database.Events.Fields.LOCATION_LONGITUDE, dLocationLongitude);
			SetField(Database.Events.Fields.PRIVATE, bPrivate ? 1L : 0L);
		}
#endregion

#region Events

		/// <summary>
		/// Lays the emoji buttons out in a near-square grid with the same sizing as EmojiOptions:
		/// 25 children give 5 columns and 5 rows, and child 7 goes to row 1, column 2. Row and
		/// column definitions are added only when the grid has none.
		/// </summary>
		protected void EmojiGrid_Loaded(object sender, RoutedEventArgs e)
		{
			Grid grid = sender as Grid;

			int COLS = 0;
			int ROWS = 0;

			if (grid != null && grid.Children.Count > 0)
			{
				COLS = (int)(Math.Sqrt(grid.Children.Count) + 0.5);
			}

			if (grid != null && COLS > 0)
			{
				ROWS = (grid.Children.Count + COLS - 1) / COLS;

				if (grid.RowDefinitions.Count == 0)
				{
					for (int i = 0; i < ROWS; i++)
					{
						grid.RowDefinitions.Add(new RowDefinition());
					}
				}

				if (grid.ColumnDefinitions.Count == 0)
				{
					for (int i = 0; i < COLS; i++)
					{
						grid.ColumnDefinitions.Add(new ColumnDefinition());
					}
				}

				for (int i = 0; i < grid.Children.Count; i++)
				{
					Grid.SetColumn(grid.Children[i], (i % COLS));
					Grid.SetRow(grid.Children[i], (i / COLS));
				}
			}
		}

		/// <summary>
		/// Stamps the current date and time into the note field.
		/// </summary>
		protected void ButtonDateAndTime_Click(object sender, RoutedEventArgs e)
		{
			AddDateTimeStamp(Database.Events.Fields.NOTE, NoteFieldControl);
		}

		/// <summary>
		/// The blank entry (value 0) opens the emoji list editor instead of being selected. The
		/// previously chosen emoji is restored, and the list is rebuilt so the edits appear.
		/// </summary>
		protected void ComboBoxEmoji_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems != null
				&& e.AddedItems.Count > 0
				&& (e.AddedItems[0] as EmojiOption).Value == 0)
			{
				EventSettingsPage.ShowEmojiEditList(ParentWindow);

				if (e.RemovedItems != null
					&& e.RemovedItems.Count > 0)
				{
					EmojiOption option = e.RemovedItems[0] as EmojiOption;
					Emoji = option.Name;
				}

				// Ensure lists update		
				_EmojiOptions = null;
				OnPropertyChanged(nameof(EmojiOptions));
			}
		}

		#endregion

#region Methods

		/// <summary>
		/// Rounds the current time to the nearest half hour and moves forward one slot if that lies
		/// in the past. For example, 8:10 rounds to 8:00 and then moves to 8:30, 8:20 gives 8:30,
		/// and 8:50 gives 9:00. The end follows the default duration, or one hour when that
		/// preference is negative.
		/// </summary>
		private void SetDefaultStartEndDate()
		{
			DateTime dt = DateTime.Now;

			DateTime dtNow = DateTime.Now;
			int iMinutes = 0;

			iMinutes = ((15 + dt.Minute) / 30) * 30;
			dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0, 0, DateTimeKind.Local);
			dt = dt.AddMinutes(iMinutes);

			if (dt < dtNow)
			{
				// Go forward 30 min if time rounded to earlier time (eg. 8:44 rounded to 8:30 starts at 8:00)
				dt = dt.AddMinutes(30);
			}

			dt = dt.ToUniversalTime();

			StartTime = dt;

			if (Prefs.Events.DefaultDuration >= 0)
			{
				// Set the end time using the user's preferences
				EndTime = dt.AddMinutes(Prefs.Events.DefaultDuration);
			}
			else
			{
				// Set the end time - 1 hour later by default
				EndTime = dt.AddHours(1);
			}
		}

		/// <summary>
		/// Applies only to records with an rrule. The three buttons pick instance, whole-series or
		/// future edits, Cancel closes the page, and any other result keeps the default mode.
		/// </summary>
		private void ShowEditRecurringPrompt()
		{
			if (!string.IsNullOrWhiteSpace(GetFieldString(Database.Events.Fields.RRULE)))
			{
				switch (DialogPrompt.Show(
					new DialogPrompt.ShowParameters()
					{
						Message = App.GetString("EditExceptionOrParent", GetFieldString(Database.Events.Fields.SUBJECT)),
						Prompt = DialogPrompt.PromptType.Custom,
						CustomButtonText1 = App.GetString("ThisInstance"),
						CustomButtonText2 = App.GetString("AllInstances"),
						CustomButtonText3 = App.GetString("FutureInstances"),
						ParentWindow = ParentWindow
					}))
				{
					case DialogPrompt.PromptResult.CustomButton1:
						OnEditThisInstance();
						break;

					case DialogPrompt.PromptResult.CustomButton2:
						OnEditAllInstances();
						break;

					case DialogPrompt.PromptResult.CustomButton3:
						OnEditFutureInstances();
						break;

					case DialogPrompt.PromptResult.Cancel:
						Close();
						break;

					case DialogPrompt.PromptResult.Yes:
					case DialogPrompt.PromptResult.No:
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Loads the occurrence's times from its internal row, moving the exclusive all-day end
		/// back a day, and clears the rrule so the saved record is a single event.
		/// SetStartTimeEndTime must run before StoreParentData, because ExceptionStart takes the
		/// new StartTime.
		/// </summary>
		private void OnEditThisInstance()
		{
			Mode = EditMode.Instance;

			using (DataTable table = App.DB.InternalEvents.GetRecord(RecordInternalEventID))
			{
				DataRow row = (table.Rows.Count > 0) ? table.Rows[0] : null;
				if (row != null)
				{
					DateTime dtStart = BaseTable.ToDateTime((long) row[4]);
					DateTime dtEnd = BaseTable.ToDateTime((long) row[5]);

					dtStart = dtStart.ToLocalTime();
					dtEnd = dtEnd.ToLocalTime();

					if (Allday)
					{
						dtEnd = dtEnd.AddDays(-1);
					}

					SetStartTimeEndTime(dtStart, dtEnd);
				}
			}

			// Break the parent/child recurring sequence
			SetField(Database.Events.Fields.RRULE, "");

			StoreParentData();
		}
		
		/// <summary>
		/// Edits the series row itself. Nothing is snapshotted, so SaveRecord updates it in place.
		/// </summary>
		private void OnEditAllInstances()
		{
			Mode = EditMode.Base;
		}

		/// <summary>
		/// Like the single-instance path but keeps the rrule, so the new record continues the
		/// series from this occurrence onward.
		/// </summary>
		private void OnEditFutureInstances()
		{
			Mode = EditMode.Future;

			using (DataTable table = App.DB.InternalEvents.GetRecord(RecordInternalEventID))
			{
				DataRow row = (table.Rows.Count > 0) ? table.Rows[0] : null;
				if (row != null)
				{
					DateTime dtStart = BaseTable.ToDateTime((long) row[4]);
					DateTime dtEnd = BaseTable.ToDateTime((long) row[5]);

					dtStart = dtStart.ToLocalTime();
					dtEnd = dtEnd.ToLocalTime();

					if (Allday)
					{
						dtEnd = dtEnd.AddDays(-1);
					}

					SetStartTimeEndTime(dtStart, dtEnd);
				}
			}

			StoreParentData();
		}

		void ParentWindow_ContentRendered(object sender, EventArgs e)
		{
			ShowEditRecurringPrompt();
		}

		/// <summary>
		/// Copies every column of the stored event row by name before any edit reaches the
		/// database, and records the occurrence start as the split point.
		/// </summary>
		private void StoreParentData()
		{
			ParentData = new Dictionary<string, object>();

			using (DataTable table = App.DB.Events.GetRecord(RecordID))
			{
				DataRow row = (table.Rows.Count > 0) ? table.Rows[0] : null;
				if (row != null)
				{
					int iColumns = table.Columns.Count;

					for (int i = 0; i < iColumns; i++)
					{
						ParentData.Add(table.Columns[i].ColumnName, row[i]);
					}
				}
			}

			ExceptionStart = StartTime;
		}

		/// <summary>
		/// Rewrites the stored parent series, then turns this page's data into a new record.
		/// RecordID and RecordInternalEventID are zeroed so that SaveRecord adds a row. Parent
		/// columns other than identity, rule, exception, instance-range and timestamp ones fill any
		/// fields the user did not change.
		/// </summary>
		private void UpdateFieldsForEditMode()
		{
			// Normal mode doesn't need special processing
			if (Mode == default(EditMode))
			{
				return;
			}

			if ((ParentData == null) || (ParentData.Count == 0))
			{
				return;
			}

			RecurringHelper rHelper = null;
			Dictionary<string, object> update = new Dictionary<string, object>();
			long lID = (long) ParentData["autoid"];
			int iCnt = 0;
			int i = 0;
			DateTime dtLocal = DateTime.MinValue;
			string sRRule = null;
			RecurringHelper changeRule = null;

			if (ChangedFields.ContainsKey("rrule"))
			{
				changeRule = new RecurringHelper(ChangedFields["rrule"] as string, StartTime);
			}

			sRRule = ParentData["rrule"] as string;
			rHelper = new RecurringHelper(sRRule, BaseTable.ToDateTime((long) ParentData["startTimestampUTC"]), ParentData["exceptionDates"] as string, null);

			if (Mode == EditMode.Instance)
			{
				// The instance's date is added to the parent's exceptions at UTC midnight of
				// ExceptionStart's date. The parent's internal rows are then dropped so they are
				// rebuilt without that occurrence.
				rHelper.addException(BaseTable.ToDateTime(new DateTime(ExceptionStart.Year, ExceptionStart.Month, ExceptionStart.Day, 0, 0, 0, 0, DateTimeKind.Utc), true));

				update.Clear();
				update.Add("exceptionDates", rHelper.getExceptions());
				update.Add("firstInstanceDate", 0);
				update.Add("lastInstanceDate", 0);
				update.Add("modifiedHH", BaseTable.ToDateTime(DateTime.UtcNow, true));
				App.DB.Events.UpdateRecord(lID, update);
				App.DB.InternalEvents.DeleteRecordByEventID(lID);

				// The split-off instance must stay a single event, so any rrule change is
				// discarded.
				if (ChangedFields.ContainsKey("rrule"))
				{
					ChangedFields.Remove("rrule");
				}
			}
			else
			{
				// For a future edit, existing exceptions are split at ExceptionStart. Earlier ones
				// stay on the parent, whose recurrence now ends the day before the split. Later
				// ones move to a new rule built from the parent rrule starting at ExceptionStart.
				List<DateTime> listBeforeExceptions = new List<DateTime>();
				List<DateTime> listAfterExceptions = new List<DateTime>();

				iCnt = rHelper.getExceptionCount();
				for (i = 0; i < iCnt; i++)
				{
					dtLocal = BaseTable.ToDateTime(rHelper.getException(i));
					if (dtLocal < ExceptionStart)
					{
						listBeforeExceptions.Add(dtLocal);
					}
					else
					{
						listAfterExceptions.Add(dtLocal);
					}
				}

				rHelper.m_dtRecurrenceEndDate = ExceptionStart.AddDays(-1);
				rHelper.clearExceptions();

				foreach (DateTime dt in listBeforeExceptions)
				{
					rHelper.addException(BaseTable.ToDateTime(dt, true));
				}

				update.Clear();
				update.Add("rrule", rHelper.toRRule());
				update.Add("exceptionDates", rHelper.getExceptions());
				update.Add("firstInstanceDate", 0);
				update.Add("lastInstanceDate", 0);
				update.Add("modifiedHH", BaseTable.ToDateTime(DateTime.UtcNow, true));
				App.DB.Events.UpdateRecord(lID, update);
				App.DB.InternalEvents.DeleteRecordByEventID(lID);

				rHelper = new RecurringHelper(sRRule, ExceptionStart);

				foreach (DateTime dt in listAfterExceptions)
				{
					rHelper.addException(BaseTable.ToDateTime(dt, true));
				}

				// The day of week supplied by RRULE should include the day of the week of the start time
				if ((rHelper.m_iDayOfWeek & RecurringHelper.convertCalendarDayOfWeek(StartTime.DayOfWeek)) == 0)
				{
					rHelper.m_iDayOfWeek = RecurringHelper.convertCalendarDayOfWeek(StartTime.DayOfWeek);
				}

				// The ByDay option in the RRULE really means "DayOfMonth", so update the current input event instance's monthly recurring date to reflect that value
				rHelper.m_iByDay = StartTime.Day;

				// Interval, day-of-month and weekday values the user set in this edit override
				// those copied from the parent, when present.
				if (changeRule != null)
				{
					if (changeRule.m_iInterval >= 1)
					{
						rHelper.m_iInterval = changeRule.m_iInterval;
					}

					if (changeRule.m_iByDay >= 1)
					{
						rHelper.m_iByDay = changeRule.m_iByDay;
					}

					if (changeRule.m_iDayOfWeek > 0)
					{
						rHelper.m_iDayOfWeek = changeRule.m_iDayOfWeek;
					}
				}

				SetField("rrule", rHelper.toRRule());
				SetField("exceptionDates", rHelper.getExceptions());
			}

			RecordID = 0;
			RecordInternalEventID = 0;

			foreach (string key in ParentData.Keys)
			{
				if (!key.Equals("autoid", StringComparison.InvariantCultureIgnoreCase)
					&& !key.Equals("rrule", StringComparison.InvariantCultureIgnoreCase)
					&& !key.Equals("exceptionDates", StringComparison.InvariantCultureIgnoreCase)
					&& !key.Equals(PARAMETER_PARENTID, StringComparison.InvariantCultureIgnoreCase)
					&& !key.Equals("firstInstanceDate", StringComparison.InvariantCultureIgnoreCase)
					&& !key.Equals("lastInstanceDate", StringComparison.InvariantCultureIgnoreCase)
					&& !key.Equals("startTimestampUTC", StringComparison.InvariantCultureIgnoreCase)
					&& !key.Equals("endTimestampUTC", StringComparison.InvariantCultureIgnoreCase)
					&& !key.Equals("startTimestampLocal", StringComparison.InvariantCultureIgnoreCase)
					&& !key.Equals("endTimestampLocal", StringComparison.InvariantCultureIgnoreCase)
					&& !ChangedFields.ContainsKey(key))
				{
					ChangedFields[key] = ParentData[key];
				}
			}
		}

		/// <summary>
		/// Splits the stored subject into activity type, plain text and emoji. The type is parsed
		/// from the subject or falls back to the default event type. An emoji in the subject is
		/// used, otherwise the type's emoji is shown. Backing fields are written directly so that
		/// UpdateSubjectFromParts does not run mid-parse.
		/// </summary>
		private void ParseActivityTypeAndSubject()
		{
			string sEmoji = null;

			// Subject
			string sSubject = GetFieldString(Database.Events.Fields.SUBJECT);

			// Check if we have an activity type on our subject
			if (ActivityTypeHelper.IsLoaded)
			{
				// Strip category out of subject, skipping some CRM prefixes
				ActivityTypeInfo info = ActivityTypeHelper.GetActivityTypeInfo(sSubject);
				if (info != null)
				{
					sSubject = info.SubjectNoType;
					if (info.TypeData != null)
					{
						_ActivityTypeID = info.TypeData.ID;
					}
				}

				// Use the default category if we didn't parse one out of the subject
				if (_ActivityTypeID == 0)
				{
					_ActivityTypeID = ActivityTypeHelper.DefaultEventTypeEnglishID;
				}

				// Load the emoji from the subject if available
				// Otherwise we use the emoji from the activity type (but the field remains blank)
				ActivityTypeData data = (info != null) ? info.TypeData : null;
				if (data == null)
				{
					data = ActivityTypeHelper.GetActivityTypeDataByID(_ActivityTypeID);
				}

				string sSubjectEmoji = null;
				Subject.RemoveEmojis(out sSubjectEmoji);
				if (string.IsNullOrEmpty(sSubjectEmoji)
					&& data != null
					&& !string.IsNullOrEmpty(data.Emoji))
				{
					sEmoji = data.Emoji;
				}
			}

			// Emoji		
			string sEmojiSubject = null;
			sSubject = sSubject.RemoveEmojis(out sEmojiSubject);
			_Emoji = string.IsNullOrEmpty(sEmojiSubject) ? sEmoji : sEmojiSubject;
			EmojiOption.VerifyEmojiOnList(EmojiOptions, _Emoji);

			// Update properties
			_Subject = sSubject;
			OnPropertyChanged(nameof(Subject));
			OnPropertyChanged(nameof(ActivityTypeID));
			OnPropertyChanged(nameof(Emoji));
		}

		/// <summary>
		/// Rebuilds the subject field in three steps: strip any type already in Subject, prefix
		/// Emoji unless it equals the type's emoji, then add the type for ActivityTypeID in the
		/// configured calendar format. When neither Emoji nor Subject carries an emoji, the type's
		/// emoji is shown without being written.
		/// </summary>
		private void UpdateSubjectFromParts()
		{
			// See if current subject holds an activity type in square brackets (not everyone does)
			ActivityTypeInfo typeInfo = ActivityTypeHelper.GetActivityTypeInfo(Subject);

			ActivityTypeData typeData = ActivityTypeHelper.GetActivityTypeDataByID(ActivityTypeID);

			// Subject can have an emoji but we don't want to send the emoji if it's the activity emoji
			string sSubject = null;
			if (typeInfo != null)
			{
				sSubject = typeInfo.SubjectNoType;
			}
			else
			{
				sSubject = Subject;
			}

			if (!string.IsNullOrEmpty(Emoji))
			{
				if (typeData == null
					|| !string.Equals(typeData.Emoji, Emoji))
				{
					sSubject = Emoji + sSubject;
				}
			}

			// Set the activity type pulled from the ID
			sSubject = ActivityTypeHelper.CombineType(sSubject, ActivityTypeID, Prefs.Events.CalendarFormat, true);

			// Check if we can update the emoji with the default emoji
			string sSubjectEmoji = null;
			Subject.RemoveEmojis(out sSubjectEmoji);
			if (string.IsNullOrEmpty(sSubjectEmoji)
				&& typeData != null
				&& !string.IsNullOrEmpty(typeData.Emoji)
				&& string.IsNullOrEmpty(Emoji))
			{
				_Emoji = typeData.Emoji;
				OnPropertyChanged(nameof(Emoji));
			}

			SetFieldString(Database.Events.Fields.SUBJECT, sSubject);
		}

		/// <summary>
		/// Identity, sync, modification, instance-range and parent fields are never copied, so a
		/// copy starts as an independent record.
		/// </summary>
		protected override bool IsCopyField(string sField)
		{
			bool bReturn = base.IsCopyField(sField);

			if ("createDate".Equals(sField, StringComparison.InvariantCultureIgnoreCase)
				|| "modifiedForAndroid".Equals(sField, StringComparison.InvariantCultureIgnoreCase)
				|| "modifiedHH".Equals(sField, StringComparison.InvariantCultureIgnoreCase)
				|| "modifiedPC".Equals(sField, StringComparison.InvariantCultureIgnoreCase)
				|| "autoid".Equals(sField, StringComparison.InvariantCultureIgnoreCase)
				|| "externalId".Equals(sField, StringComparison.InvariantCultureIgnoreCase)
				|| "version".Equals(sField, StringComparison.InvariantCultureIgnoreCase)
				|| "wirelessID".Equals(sField, StringComparison.InvariantCultureIgnoreCase)
				|| "firstInstanceDate".Equals(sField, StringComparison.InvariantCultureIgnoreCase)
				|| "lastInstanceDate".Equals(sField, StringComparison.InvariantCultureIgnoreCase)
				|| PARAMETER_PARENTID.Equals(sField, StringComparison.InvariantCultureIgnoreCase))
			{
				bReturn = false;
			}

			return bReturn;
		}

		/// <summary>
		/// When the stored alarm minutes are not an option, the cached list is dropped and the
		/// getter rebuilds it with that value inserted.
		/// </summary>
		private void VerifyAlarmOptions()
		{
			if (_AlarmOptions != null)
			{
				long lAlarmMins = GetFieldLong("alarmMins", 0);
				bool found = false;

				if (BaseOption<long>.FindByValue(_AlarmOptions, lAlarmMins) != null)
				{
					found = true;
				}

				if (!found)
				{
					_AlarmOptions = null;
					OnPropertyChanged(nameof(AlarmOptions));
				}
			}
		}

		/// <summary>
		/// The -2 entry asks for a custom alarm length; a non-negative result is added as an option
		/// and stored in alarmMins.
		/// </summary>
		protected void ComboBoxAlarm_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems != null && e.AddedItems.Count > 0)
			{
				BaseOption<long> option = e.AddedItems[0] as BaseOption<long>;

				// Custom alarm
				if (option != null && option.Value == -2)
				{
					long value = DialogTextInput.ShowDurationInput(ParentWindow, App.GetString("CustomAlarm"), 0);
					if (value >= 0)
					{
						BaseOption<long> alarmOption = new BaseOption<long>(DateTimeFormatter.Duration((int) value), value);
						BaseOptionHelper.InsertOptionByValue(_AlarmOptions, alarmOption);
						SetFieldLong("alarmMins", alarmOption.Value);
					}
					else if (e.RemovedItems != null && e.RemovedItems.Count > 0 && e.RemovedItems[0] is BaseOption<long> previous)
					{
						// Cancelled: the binding already wrote -2, so the earlier choice goes back.
						SetFieldLong("alarmMins", previous.Value);
					}
				}
			}
		}

		/// <summary>
		/// Skipped when start, end, Allday and busy status match the last search, or when the range
		/// is unset or reversed; Free clears the list. Otherwise, internal events are built from 30
		/// days before the start through the end, and the overlap query runs in the callback.
		/// </summary>
		protected void CheckForConflicts()
		{
			if (ConflictStartTime == StartTime
				&& ConflictEndTime == EndTime
				&& ConflictAllday == Allday
				&& ConflictBusyStatus == GetFieldLong("busyStatus", 0))
			{
				return;
			}

			if (StartTime == DateTime.MinValue)
				return;
			if (EndTime == DateTime.MinValue)
				return;
			if (EndTime < StartTime)
				return;

			// ok, but no conflict if busyStatus says "Free"
			if (GetFieldLong("busyStatus", 0) == (long) QuaviRex.Database.Events.BusyStatus.Free)
			{
				CalendarConflicts = null;
				return;
			}

			// Find and show conflicting events
			DateTime minDate = StartTime.AddDays(-30);
			DateTime dtStart = StartTime;
			DateTime dtEnd = EndTime;

			// All-day searches cover whole local days. For a start of Monday 12:00 and an end of
			// Wednesday 12:00, the search starts Monday 00:00, the 2.5-day span truncates to 2,
			// plus one gives 3, so the search ends Thursday 00:00.
			if (Allday == true)
			{
				dtStart = new DateTime(dtStart.Year, dtStart.Month, dtStart.Day, 0, 0, 0, 0, DateTimeKind.Local);
				dtEnd = dtStart.AddDays((int) (dtEnd - dtStart).TotalDays + 1);
			}

			// The cached inputs are stored before BuildInternalEvents runs, so a repeat call with
			// the same inputs returns early.
			ConflictStartTime = StartTime;
			ConflictEndTime = EndTime;
			ConflictAllday = Allday;
			ConflictBusyStatus = GetFieldLong("busyStatus", 0);

			Log.d(TAG, "CheckForConflicts(" + DateTimeFormatter.DateTimeCL(StartTime) + ", " + DateTimeFormatter.DateTimeCL(EndTime) + ", " + Allday.ToString() + ")");
			BuildInternalEvents(minDate, EndTime, delegate (bool bResult, bool bAdded)
			{
				if (bResult == false)
				{
					return;
				}

				// Uses the same owner a new record would get in SaveRecord, so conflicts are
				// searched for the eventual owner.
				long lUserID = GetFieldLong(PARAMETER_USER_ID, 0);
				if (RecordID == 0
					&& this.Prefs.App.MultiUserEnabled
					&& this.Prefs.App.MultiUserDefaultOwnerToUser
					&& !ChangedFields.ContainsKey(PARAMETER_USER_ID))
				{
					lUserID = App.CurrentUserID;
				}

				List<CalendarHelper.CalendarConflictInfo> conflicts = CalendarHelper.FindEventConflicts(dtStart, dtEnd, Allday, RecordID, lUserID, false);

				// Busy status is read again because it may have become Free while the events were
				// being built.
				if (GetFieldLong("busyStatus", 0) == (long) QuaviRex.Database.Events.BusyStatus.Free)
				{
					CalendarConflicts = null;
					return;
				}

				CalendarConflicts = conflicts;
			});
		}

		protected delegate void FindOpenSlotsResult(List<CalendarHelper.CalendarOpenTimeSlotInfo> listSlots, DateTime dtStartTime, DateTime dtEndTime, long lDurationMinutes);
		/// <summary>
		/// Builds internal events from MinValue through the window end, then passes open slots of
		/// at least the minimum length to the callback along with the inputs. Nothing is reported
		/// when the build fails.
		/// </summary>
		protected void FindOpenSlots(DateTime dtStartTime, DateTime dtEndTime, long lMinDurationMinutes, long lUserID, FindOpenSlotsResult callback)
		{
			DateTime minDate = DateTime.MinValue;

			BuildInternalEvents(minDate, dtEndTime, delegate (bool bResult, bool bAdded)
			{
				if (bResult == false)
				{
					return;
				}

				List<CalendarHelper.CalendarOpenTimeSlotInfo> listSlots = CalendarHelper.FindOpenTimeSlots(dtStartTime, dtEndTime, lMinDurationMinutes, lUserID);

				if (callback != null)
				{
					callback(listSlots, dtStartTime, dtEndTime, lMinDurationMinutes);
				}
			});
		}

		/// <summary>
		/// One conflict opens that event's editor and rechecks afterwards. Several conflicts open
		/// the popup when there is one, otherwise a day view at the start hour.
		/// </summary>
		protected void HyperlinkConflictDetected_RequestNavigate(
			object sender,
			RequestNavigateEventArgs e)
		{
			e.Handled = true;

			DateTime dt = StartTime;

			if ((CalendarConflicts != null) && (CalendarConflicts.Count == 1))
			{
				Show(ParentWindow, CalendarConflicts[0].EventID, CalendarConflicts[0].InternalEventID);

				CheckForConflicts();
				return;
			}

			if(ConflictPopup != null)
			{
				ConflictPopup.IsOpen = true;
				return;
			}

			EventDayWeekPage.ShowDayViewDialog(
				ParentWindow,
				new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0, 0, DateTimeKind.Local));
		}

		/// <summary>
		/// Opens the chosen conflict modally, then reruns the conflict search once its editor
		/// closes.
		/// </summary>
		protected void ListViewConflict_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			CalendarHelper.CalendarConflictInfo conflict = null;
			if (e.AddedItems.Count > 0)
			{
				conflict = e.AddedItems[0] as CalendarHelper.CalendarConflictInfo;
			}

			// Clear the selection so the same conflict can be opened again
			ListView listView = sender as ListView;
			if (listView != null)
			{
				listView.SelectedItem = null;
				listView.SelectedIndex = -1;
			}

			if (conflict != null)
			{
				Show(ParentWindow, conflict.EventID, conflict.InternalEventID);
				CheckForConflicts();
			}
		}

		/// <summary>
		/// For all-day events, suggests local midnight of the start day plus
		/// DefaultAlldayAlarmMinutes, or noon when that preference is negative; a preference of 540
		/// gives 09:00. Timed events keep the previous value.
		/// </summary>
		private void UpdateDefaultAlarmTime()
		{
			DateTime dt = StartTime;
			DateTime dtNow = DateTime.Now;

			if (Allday)
			{
				long lAlldayAlarmMinutes = this.Prefs.Alarms.DefaultAlldayAlarmMinutes;
				if (lAlldayAlarmMinutes < 0)
				{
					lAlldayAlarmMinutes = (12 * 60);
				}

				DateTime dtToday = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, DateTimeKind.Local);
				DateTime dtTomorrow = dtToday.AddDays(1);
				if (dt >= dtTomorrow)
				{
					dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0, DateTimeKind.Local);
					dt = dt.AddMinutes(lAlldayAlarmMinutes);
					DefaultAlarmTime = dt;
				}
				else
				{
					dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0, DateTimeKind.Local);
					dt = dt.AddMinutes(lAlldayAlarmMinutes);
					DefaultAlarmTime = dt;
				}
			}
		}
#endregion

#region Data

		/// <summary>
		/// Owner changes may switch notification on, and notify changes are copied onto each owner
		/// in the multi-user field.
		/// </summary>
		protected override void OnFieldChanged(object sender, DataColumnChangeEventArgs e)
		{
			base.OnFieldChanged(sender, e);

			if (e.Column.ColumnName.Equals(PARAMETER_USER_ID))
			{
				OnUserIDChanged();
			}
			else if (e.Column.ColumnName.Equals(PARAMETER_NOTIFY))
			{
				OnNotifyChanged();
			}
		}

		/// <summary>
		/// Turns notify on when the owner is another nonzero user, ShowNotify is true and notify is
		/// currently off. It never turns notify off.
		/// </summary>
		private void OnUserIDChanged()
		{
			long lUserID = GetFieldLong(PARAMETER_USER_ID, 0);
			if ((lUserID != App.CurrentUserID)
				&& lUserID != 0
				&& ShowNotify
				&& GetFieldLong(PARAMETER_NOTIFY, 0) == 0)
			{
				// Update notify according to preferences
				SetFieldLong(PARAMETER_NOTIFY, 1);
			}
		}

		private void OnNotifyChanged()
		{
			// Only update if edit data is not loaded yet
			if (this.Prefs.App.MultiUserMultipleOwners
				&& this.RecordID == 0)
			{
				// Every owner entry takes the page's notify flag, and the list is written back.
				List<MultiUserOwnerInfo> owners = BaseTable.FromMultiUserID(GetFieldString(PARAMETER_MULTIUSER_ID, null));

				if (owners != null
					&& owners.Count > 0)
				{
					foreach (MultiUserOwnerInfo owner in owners)
					{
						owner.Notify = (GetFieldLong(PARAMETER_NOTIFY, 0) == 1);
					}

					SetFieldString(PARAMETER_MULTIUSER_ID, BaseTable.ToMultiUserID(owners));
				}
			}
		}

		/// <summary>
		/// Builds event field values from a task or a deal; any other source type gives null.
		/// </summary>
		protected override Dictionary<string, object> ConvertToRecordType(long lIDSource, BaseTable.RecordType recordTypeSource)
		{
			if (recordTypeSource == BaseTable.RecordType.Task)
			{
				return App.DB.TaskToEvent(lIDSource);
			}
			else if (recordTypeSource == BaseTable.RecordType.Deal)
			{
				return App.DB.DealToEvent(lIDSource);
			}

			return null;
		}
#endregion

#region ShowChat Overrides

		/// <summary>
		/// Starts a chat with the event's owner and multi-user list.
		/// </summary>
		protected void ButtonChat_Click(object sender, RoutedEventArgs e)
		{
			StartChat(GetFieldLong(PARAMETER_USER_ID, 0), GetFieldString(PARAMETER_MULTIUSER_ID, null));
		}
#endregion

		/// <summary>
		/// A -1 from the More entry arrives here. A non-negative duration from the dialog moves the
		/// end and is added to the list; cancelling leaves the end unchanged.
		/// </summary>
		protected virtual void OnDurationMore()
		{
			if (InOnDurationMore)
				return;

			InOnDurationMore = true;
			long lNewDuration = DialogTextInput.ShowDurationInput(ParentWindow, null, 0);
			if (lNewDuration >= 0)
			{
				DurationMinutes = lNewDuration;

				// Make sure value is listed
				VerifyDurationInDurationOptions();
				OnPropertyChanged(nameof(DefaultDurationOptions));
			}
			InOnDurationMore = false;
		}

		/// <summary>
		/// Asks whether to pick a new default zone after the device zone changed; the picker
		/// preselects the saved preference, otherwise the current system zone. On OK, the
		/// preference and both of the event's zone fields are updated, with the blank PC-zone
		/// choice resolved to the current system zone. Whatever the answers, the flag is cleared
		/// and the current zone recorded, so OnLoaded will not prompt again.
		/// </summary>
		protected void ShowEditTimezoneChanged()
		{
			Log.d(TAG, "ShowEditTimezoneChanged()");

			if (DialogPrompt.Show(App.GetString("DefaultTimezoneChangedSelectNewDefaultPrompt1")
				+ "\r\n\r\n"
				+ App.GetString("DefaultTimezoneChangedSelectNewDefaultPrompt2"), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes)
			{
				DialogPrompt.ShowParameters dialogParameters = new DialogPrompt.ShowParameters();
				dialogParameters.Message = App.GetString("SelectHomeTimeZone");
				dialogParameters.ComboOptions = TimeZoneOptionsAlt;
				dialogParameters.ComboDescription = App.GetString("TimeZone");
				dialogParameters.Prompt = DialogPrompt.PromptType.OKCancel;
				dialogParameters.ParentWindow = ParentWindow;

				// Select last known timezone if one exists
				string sTimeZonePref = Prefs.Events.DefaultTimezone;
				string sTimeZoneSystem = TimeZoneHelper.CurrentTimezoneStandardID;
				BaseOption<string> selectedTimeZoneOption = null;
				BaseOption<string> systemTimeZoneOption = null;

				foreach (BaseOption<string> item in TimeZoneOptionsAlt)
				{
					if (item.Value != null && item.Value.Equals(sTimeZonePref, StringComparison.InvariantCultureIgnoreCase))
					{
						selectedTimeZoneOption = item;
					}
					if (item.Value != null && item.Value.Equals(sTimeZoneSystem, StringComparison.InvariantCultureIgnoreCase))
					{
						systemTimeZoneOption = item;
					}

					if (selectedTimeZoneOption != null && systemTimeZoneOption != null)
					{
						break;
					}
				}

				dialogParameters.ComboOptionSelected = (selectedTimeZoneOption != null) ? selectedTimeZoneOption : systemTimeZoneOption;

				// Show selection dialog
				if (DialogPrompt.Show(dialogParameters) == DialogPrompt.PromptResult.OK)
				{
					BaseOption<string> newDefaultTimeZone = dialogParameters.ComboOptionSelected as BaseOption<string>;
					if (newDefaultTimeZone != null)
					{
						// Update the default time zone in preferences
						Prefs.Events.DefaultTimezone = newDefaultTimeZone.Value;

						// Update the event's timezone
						string timeZone = newDefaultTimeZone.Value;
						if (string.IsNullOrWhiteSpace(timeZone))
						{
							timeZone = TimeZoneHelper.CurrentTimezoneStandardID;
						}

						SetField("eventTZ", timeZone);
						SetField("rruleTZ", timeZone);
					}
				}
			}

			Prefs.Events.ShowEditTimezoneChanged = false;
			Prefs.General.LastDeviceTimezone = TimeZoneHelper.CurrentTimezoneStandardID;
		}

		protected void LinkContactEditControl_LinkClicked(
			object source,
			LinkContactEditControl.LinkClickedArgs e)
		{
			ContactViewPage.ShowAsDialog(ParentWindow, e.ID);
		}

		/// <summary>
		/// A private contact marks the event private when AutoPrivate is on, or when it is set to
		/// prompt and the user agrees.
		/// </summary>
		protected void LinkContactEditControl_ContactAdded(
			object source,
			LinkContactEditControl.ContactAddedArgs e)
		{
			if (e.Private)
			{
				bool bAutoPrivate = (Prefs.Privacy.AutoPrivate == PrivacyPrefs.AutoPrivateMode.On);
				if (Prefs.Privacy.AutoPrivate == PrivacyPrefs.AutoPrivateMode.Prompt)
				{
					bAutoPrivate = ShowAutoPrivatePrompt();
				}

				if (bAutoPrivate == true)
				{
					SetField("private", 1L);
				}
			}
		}

		/// <summary>
		/// Template data goes through the same subject parsing as a loaded record.
		/// </summary>
		protected override void OnTemplateDataLoaded()
		{
			base.OnTemplateDataLoaded();

			// Parse category
			ParseActivityTypeAndSubject();
		}
	}
}
