/*
 * Supplies one layout of the event editor: it maps the base page's abstract controls onto this
 * page's XAML elements and feeds quick-option bars for start date, duration, alarms and
 * recurrence. Each item list is built on first read and some gain an extra item from a user
 * preference. Picking a start date turns the option into a date; a new record then asks
 * FindOpenSlots for a free slot on that day, while an existing record just moves and keeps its
 * length. Duration picks set Allday and the stored DurationMinutes. Preference changes are watched
 * only while the page is loaded, and the start-date pick is seeded once the record has loaded.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Controls;
using static QuaviRex.Pages.EventPages.EventEditPage;
using static QuaviRex.Controls.QuickOptionsHorizontalBar;
using QuaviRex.Dialogs;

namespace QuaviRex.Pages.EventPages
{
	public partial class EventEditPage2020 : EventEditPage
	{
		private const string TAG = "EventEditPage";
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/EventPages/EventEditPage2020.xaml", UriKind.Relative);
		protected override Uri SelfUri => NAVIGATE_URI;

		/// <summary>
		/// Returns null: this layout supplies no top bar control.
		/// </summary>
		protected override QuaviRex.Controls.TopBarControl TopBarControl => null;
		protected override string PageDisplayName => App.GetString("DejaCalendar");
		protected override SaveCancelMoreControl SaveCancelMore => SaveCancelMoreControl;
		protected override Control FocusInitial => TextBoxSubject;
		protected override TextBox TemplateNameControl => TextBoxTemplate;
		protected override TextBox NoteFieldControl => TextBoxNote;
		protected override RichTextBox RichNoteFieldControl => RichTextBoxNote;
		protected override HtmlEditControls RichNoteFieldEditControl => RichTextBoxEditControls;
		protected override Popup ConflictPopup => PopupConflicts;

		public static Size DefaultSize => new Size(800, 0);

		public EventEditPage2020()
		{
			InitializeComponent();
		}

		#region Static Data

		/// <summary>
		/// Built once on first read and then reused, so bindings keep one collection; each value is
		/// a CalendarHelper.StartDateOption cast to long.
		/// </summary>
		private ObservableCollection<QuickOptionItem> _StartDateQuickOptionItems = null;
		public ObservableCollection<QuickOptionItem> StartDateQuickOptionItems
		{
			get
			{
				if (_StartDateQuickOptionItems == null)
				{
					_StartDateQuickOptionItems = new ObservableCollection<QuickOptionItem>
					{
						new QuickOptionItem(App.GetString("TodayWithShortcut"), (long)CalendarHelper.StartDateOption.Today),
						new QuickOptionItem(App.GetString("TomorrowWithShortcut"), (long)CalendarHelper.StartDateOption.Tomorrow),
						new QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Monday), (long)CalendarHelper.StartDateOption.Monday),
						new QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Tuesday), (long)CalendarHelper.StartDateOption.Tuesday),
						new QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Wednesday), (long)CalendarHelper.StartDateOption.Wednesday),
						new QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Thursday), (long)CalendarHelper.StartDateOption.Thursday),
						new QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Friday), (long)CalendarHelper.StartDateOption.Friday),
					};
				}

				return _StartDateQuickOptionItems;
			}
		}

		/// <summary>
		/// -1 means no quick option is selected; it is also set when StartTime matches none of the
		/// options.
		/// </summary>
		private long _StartDateQuickOptionValue = -1;
		public long StartDateQuickOptionValue
		{
			get { return _StartDateQuickOptionValue; }
			set
			{
				// Acts only on a real change: it notifies the binding, then moves the event.
				// Loading writes the backing field directly instead, so that seeding the pick
				// never moves the event.
				if (_StartDateQuickOptionValue != value)
				{
					_StartDateQuickOptionValue = value;
					OnPropertyChanged("StartDateQuickOptionValue");
					OnStartDateQuickOptionValueChanged();
				}
			}
		}

		/// <summary>
		/// Matches by calendar day only, in list order, so the first option whose date equals
		/// StartTime's day wins. If tomorrow's date also resolves from a weekday option, Tomorrow
		/// is chosen because it comes first.
		/// </summary>
		private void InitializeStartDateQuickOptionValue()
		{
			bool bSelectedOption = false;

			DateTime dtThis = this.StartTime;
			foreach (QuickOptionItem item in this.StartDateQuickOptionItems)
			{
				CalendarHelper.StartDateOption optionStartDate = (CalendarHelper.StartDateOption)item.Value;
				DateTime dtStartDate = GetDateFromStartDateOption(optionStartDate);

				if (dtThis.Year == dtStartDate.Year && dtThis.Month == dtStartDate.Month && dtThis.Day == dtStartDate.Day)
				{
					_StartDateQuickOptionValue = (long)optionStartDate;
					bSelectedOption = true;
					break;
				}
			}

			if (!bSelectedOption)
			{
				_StartDateQuickOptionValue = -1;
			}
			
			// Raised even when the value did not change, so the bar re-reads the pick after each
			// record load.
			OnPropertyChanged("StartDateQuickOptionValue");
		}

		private DateTime GetDateFromStartDateOption(CalendarHelper.StartDateOption option)
		{
			// Passes the current start, the preferred start-of-day hour, the all-day flag and
			// whether the record already exists (RecordID above zero).
			return CalendarHelper.GetDateFromStartDateOption(option, StartTime, Prefs.Events.StartOfDayHour, Allday, (this.RecordID > 0));
		}

	
		private void OnStartDateQuickOptionValueChanged()
		{
			CalendarHelper.StartDateOption option = (CalendarHelper.StartDateOption)this.StartDateQuickOptionValue;

			DateTime dtStartDate = GetDateFromStartDateOption(option);
			// Whole minutes, truncated: a span of 90.5 minutes gives 90.
			long lDurationMinutes = (long)(EndTime - StartTime).TotalMinutes;

			// The search window ends at local midnight after the chosen day; a chosen start of day
			// D at 09:00 searches until 00:00 of day D+1.
			DateTime dtLocalUntil = new DateTime(dtStartDate.Year, dtStartDate.Month, dtStartDate.Day, 0, 0, 0, 0, DateTimeKind.Local).AddDays(1);

			long lUserID = GetFieldLong(EventEditPage.PARAMETER_USER_ID, 0);
			// For a new record with multi-user defaults on, the search uses the current user
			// unless the owner field was changed on this page.
			if (this.RecordID == 0 && Prefs.App.MultiUserEnabled && Prefs.App.MultiUserDefaultOwnerToUser && !ChangedFields.ContainsKey(EventEditPage.PARAMETER_USER_ID))
			{
				lUserID = App.CurrentUserID;
			}

			// New records look for a free slot and get their times through
			// UpdateStartTimeForOpenSlot; existing records are moved straight to the chosen date
			// with the same duration.
			if (this.RecordID == 0)
			{
				FindOpenSlots(dtStartDate, dtLocalUntil, lDurationMinutes, lUserID, new FindOpenSlotsResult(UpdateStartTimeForOpenSlot));
			}
			else
			{
				SetStartTimeEndTime(dtStartDate, dtStartDate.AddMinutes(lDurationMinutes));
			}
		}

		/// <summary>
		/// Uses the first slot returned, if any, and keeps the duration passed in.
		/// </summary>
		private void UpdateStartTimeForOpenSlot(List<CalendarHelper.CalendarOpenTimeSlotInfo> listSlots, DateTime dtStartTime, DateTime dtEndTime, long lDurationMinutes)
		{
			if (listSlots != null && listSlots.Count > 0)
			{
				DateTime dtStart = listSlots[0].StartTime;
				DateTime dtEnd = dtStart.AddMinutes(lDurationMinutes);
				SetStartTimeEndTime(dtStart, dtEnd);
			}
			else
			{
				// With no free slot the requested day keeps the current time of day and
				// DateTimeKind: a start at 14:30 moved to day D becomes D 14:30, ending duration
				// minutes later.
				DateTime dtStart = new DateTime(dtStartTime.Year, dtStartTime.Month, dtStartTime.Day, StartTime.Hour, StartTime.Minute, StartTime.Second, StartTime.Millisecond, StartTime.Kind);
				DateTime dtEnd = dtStart.AddMinutes(lDurationMinutes);
				SetStartTimeEndTime(dtStart, dtEnd);
			}
		}

		/// <summary>
		/// Fixed picks are 30, 60 and 120 minutes plus All day at 1440; up to two preference
		/// durations are added when they are zero or more.
		/// </summary>
		private ObservableCollection<QuickOptionItem> _DurationQuickOptionItems = null;
		public ObservableCollection<QuickOptionItem> DurationQuickOptionItems
		{
			get
			{
				if (_DurationQuickOptionItems == null)
				{
					_DurationQuickOptionItems = new ObservableCollection<QuickOptionItem>
					{
						new QuickOptionItem(DateTimeFormatter.Duration(30, true), 30, "3"),
						new QuickOptionItem(DateTimeFormatter.Duration(60, true), 60, "1"),
						new QuickOptionItem(DateTimeFormatter.Duration(120, true), 120, "2"),
						new QuickOptionItem(App.GetString("AlldayWithShortcut"), 1440, null, true),
					};
					if (Prefs.Events.CustomDurationMinutes >= 0)
					{
						bool bAllday = false;
						// A non-zero multiple of 1440 is flagged all-day: 2880 is, while 0 and 90
						// are not.
						if (Prefs.Events.CustomDurationMinutes != 0 && (Prefs.Events.CustomDurationMinutes % 1440) == 0)
						{
							bAllday = true;
						}
						BaseOptionHelper.InsertOptionByValue2(_DurationQuickOptionItems, 
							new QuickOptionItem(DateTimeFormatter.Duration((int)Prefs.Events.CustomDurationMinutes, true), Prefs.Events.CustomDurationMinutes, null, bAllday));
					}
					if (Prefs.Events.CustomDurationMinutes2 >= 0)
					{
						bool bAllday = false;
						if (Prefs.Events.CustomDurationMinutes2 != 0 && (Prefs.Events.CustomDurationMinutes2 % 1440) == 0)
						{
							bAllday = true;
						}
						BaseOptionHelper.InsertOptionByValue2(_DurationQuickOptionItems,
							new QuickOptionItem(DateTimeFormatter.Duration((int)Prefs.Events.CustomDurationMinutes2, true), Prefs.Events.CustomDurationMinutes2, null, bAllday));
					}

				}
				return _DurationQuickOptionItems;
			}
		}

        private void DurationQuickOption_ClickQuickOptionItem(object sender, QuickOptionItemSelectedArgs e)
        {
			// Picks made before the record has loaded are ignored. The bar also raises this when
			// code changes the bound duration, with the item selected before; only an item that
			// holds the bar's new value is the user's pick.
			if (!IsRecordLoaded || e.Item == null || e.Item.Value != DurationQuickOption.SelectedValue)
			{
				return;
			}

			if (e.Item != null)
            {
				bool bAllday = this.Allday;
				// By default any multiple of 1440, including 0, means all-day; a Boolean Tag on
				// the item overrides this rule.
				bool bChangeTZ = (e.Item.Value % 1440 == 0);
				if (e.Item.Tag != null && e.Item.Tag is Boolean)
				{
					bChangeTZ = (Boolean)e.Item.Tag;
				}

				if (bChangeTZ)
				{
					Allday = true;
					// An all-day event's stored duration is one day shorter than its label: the
					// 1440 "All day" pick starts and ends on the same day.
					this.DurationMinutes = e.Item.Value - 1440;

					// Picking All day stores 0, which differs from the item's 1440, so the bar is
					// told to re-read the duration.
					if (e.Item.Value != this.DurationMinutes || bAllday != this.Allday)
					{
						OnPropertyChanged("DurationMinutes");
					}
				}
				else
				{
					Allday = false;
					this.DurationMinutes = e.Item.Value;

					// Switching to a timed event while the event zone is UTC and the start falls
					// at 12:00 UTC moves the event to the local zone, unless this runs inside the
					// start-time handler.
					if ((this.GetField("eventTZ") as string).Equals("UTC", StringComparison.InvariantCultureIgnoreCase))
					{
						DateTime dt = this.StartTime;
						dt = dt.ToUniversalTime();
						if ((dt.Hour == 12) && !_InOnStartTimeChanged)
						{
							SetField("eventTZ", TimeZoneHelper.WindowsIDToStandardID(TimeZoneInfo.Local.Id));

							// The new start is the next whole local hour: at 10:20 it becomes
							// 11:00.
							DateTime dtNow = DateTime.Now;
							DateTime dtLocalUntil = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, 0, 0, 0, DateTimeKind.Local);
							dtLocalUntil = dtLocalUntil.AddHours(1);
							// DurationMinutes is saved and written back after StartTime is set, so
							// the chosen duration survives the move.
							long lDurationMinutes = this.DurationMinutes;
							this.StartTime = dtLocalUntil;
							this.DurationMinutes = lDurationMinutes;
						}
					}

					// A 0-minute pick also forces a notification.
					if (e.Item.Value != this.DurationMinutes || bAllday != this.Allday || e.Item.Value == 0)
					{
						OnPropertyChanged("DurationMinutes");
					}
				}
            }
        }

		public bool ShowComplete
		{
			get
			{
				// Shown only when the preference is on and the page is in More mode; OnMore
				// re-raises this after the mode changes.
				return Prefs.Events.ShowCompleteOptions && this.MoreMode == SaveCancelMoreControl.MoreModeOption.More;
			}
		}

		public bool ShowActivityTypes
		{
			get
			{
				return Prefs.Events.UseActivityTypes;
			}
		}

		public bool ShowEmojis
		{
			get
			{
				return Prefs.Events.UseEmojis;
			}
		}

		protected override void OnMore()
		{
			base.OnMore();

			OnPropertyChanged("ShowComplete");
			// ShowOwner is raised here as well, so anything bound to it updates with the new mode.
			OnPropertyChanged("ShowOwner");
		}

		/// <summary>
		/// -1 is None; the other values are minutes, and the preferred default alarm is added when
		/// it is zero or more.
		/// </summary>
		private ObservableCollection<QuickOptionItem> _AlarmQuickOptionItems = null;
		public ObservableCollection<QuickOptionItem> AlarmQuickOptionItems
		{
			get
			{
				if (_AlarmQuickOptionItems == null)
				{
					_AlarmQuickOptionItems = new ObservableCollection<QuickOptionItem>
						{
							new QuickOptionItem(App.GetString("None"), -1),
							new QuickOptionItem(@"0", 0),
							new QuickOptionItem(@"5", 5),
							new QuickOptionItem(@"10", 10),
							new QuickOptionItem(@"15", 15),
							new QuickOptionItem(@"30", 30),
							new QuickOptionItem(@"60", 60),
						};
					if (Prefs.Alarms.DefaultAlarmMinutes >= 0)
					{
						BaseOptionHelper.InsertOptionByValue2(_AlarmQuickOptionItems, 
							new QuickOptionItem(DateTimeFormatter.Duration((int)Prefs.Alarms.DefaultAlarmMinutes, false), Prefs.Alarms.DefaultAlarmMinutes));
					}
				}
				return _AlarmQuickOptionItems;
			}
		}

		/// <summary>
		/// Values are minutes after midnight, with labels formatted from today's midnight: 420
		/// shows as 07:00.
		/// </summary>
		private ObservableCollection<QuickOptionItem> _AlarmAlldayQuickOptionItems = null;
		public ObservableCollection<QuickOptionItem> AlarmAlldayQuickOptionItems
		{
			get
			{
				if (_AlarmAlldayQuickOptionItems == null)
				{
					DateTime dtNow = DateTime.Now;
					DateTime dt = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, DateTimeKind.Local);

					_AlarmAlldayQuickOptionItems = new ObservableCollection<QuickOptionItem>
					{
						new QuickOptionItem(App.GetString("None"), -1),
						new QuickOptionItem(DateTimeFormatter.Time(dt.AddHours(7)), 420),
						new QuickOptionItem(DateTimeFormatter.Time(dt.AddHours(8)), 480),
						new QuickOptionItem(DateTimeFormatter.Time(dt.AddHours(9)), 540),
						new QuickOptionItem(DateTimeFormatter.Time(dt.AddHours(10)), 600)
					};
					// A preferred all-day alarm of, for example, 450 is added with the label
					// 07:30.
					if (Prefs.Alarms.DefaultAlldayAlarmMinutes >= 0)
					{
						BaseOptionHelper.InsertOptionByValue2(_AlarmAlldayQuickOptionItems, 
							new QuickOptionItem(DateTimeFormatter.Time(dt.AddMinutes(Prefs.Alarms.DefaultAlldayAlarmMinutes)), Prefs.Alarms.DefaultAlldayAlarmMinutes));
					}
				}
				return _AlarmAlldayQuickOptionItems;
			}
		}

		private ObservableCollection<QuickOptionItem> _RecurrenceQuickOptionItems = null;
		public ObservableCollection<QuickOptionItem> RecurrenceQuickOptionItems
		{
			get
			{
				if (_RecurrenceQuickOptionItems == null)
				{
					// Each item pairs a localized label with the recurrence value written back
					// through the bar's binding.
					_RecurrenceQuickOptionItems = new ObservableCollection<QuickOptionItem>
						{
							new QuickOptionItem(App.GetString("Never"), 0),
							new QuickOptionItem(App.GetString("RecurrenceDaily"), 1),
							new QuickOptionItem(App.GetString("RecurrenceWeekly"), 2),
							new QuickOptionItem(App.GetString("Monthly"), 4),
							new QuickOptionItem(App.GetString("Yearly"), 6),
						};
				}
				return _RecurrenceQuickOptionItems;
			}
		}
		#endregion

		#region Cycle
		protected override void OnLoaded()
		{
			base.OnLoaded();

			// Paired with the removal in OnUnloaded, so the handler is attached only while the
			// page is loaded.
			Prefs.Events.OnPreferenceChanged += Events_OnPreferenceChanged;

			if (Prefs.General.UseAutocomplete)
			{
				// The subject box suggests the most recently used subjects only when autocomplete
				// is enabled.
				TextBoxSubject.AutoCompleteItemsDelimited = Prefs.Events.MRUSubject;
			}
		}

		protected override void OnUnloaded()
		{
			base.OnUnloaded();
			Prefs.Events.OnPreferenceChanged -= Events_OnPreferenceChanged;
		}

		private void Events_OnPreferenceChanged(object source, Prefs.BasePrefs.PreferenceChangedArgs e)
		{
			// Either preference name raises both notifications, since each property reads one of
			// them.
			if (e.Name.Equals("eventUseEmojis") || e.Name.Equals("useActivityTypes"))
			{
				OnPropertyChanged("ShowActivityTypes");
				OnPropertyChanged("ShowEmojis");
			}
		}

		protected override void OnRecordLoaded()
		{
			base.OnRecordLoaded();
		
			// Seeded only after loading because the match depends on StartTime and RecordID.
			InitializeStartDateQuickOptionValue();
		}
		#endregion
	}
}
#pragma warning restore 1591
