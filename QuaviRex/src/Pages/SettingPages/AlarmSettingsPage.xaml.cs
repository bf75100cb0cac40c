/*
 * Provides the alarm settings page: option lists for snooze length, default alarm lead time,
 * default all-day alarm time, and notification style. Each timing list is built lazily from
 * presets, and the stored preference is added when it is not a preset, so the current value can
 * still be displayed. A change to the RingAlarms preference reschedules notifications through the
 * app's alarm manager.
 */
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace QuaviRex.Pages.SettingPages
{
	/// <summary>
	/// Interaction logic for AlarmSettingsPage.xaml
	/// </summary>
	public partial class AlarmSettingsPage : BaseSettingsPage
	{
		private const string TAG = "AlarmSettingsPage";

		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/AlarmSettingsPage.xaml", UriKind.Relative);

		protected override Uri SelfUri { get { return NAVIGATE_URI; } }

		protected override Controls.TopBarControl TopBarControl { get { return null; } }

		protected override string PageDisplayName { get { return App.GetString("SettingsAlarm"); } }

		#region Constructor

		public AlarmSettingsPage()
		{
			InitializeComponent();
			this.DataContext = this;
			Prefs.Alarms.OnPreferenceChanged += Alarms_OnPreferenceChanged;
			// Removing before adding means repeated Loaded events leave exactly one handler
			// attached. Unloaded detaches it, so a page that is not shown gets no preference
			// events.
			this.Loaded += (s, a) => { Prefs.Alarms.OnPreferenceChanged -= Alarms_OnPreferenceChanged; Prefs.Alarms.OnPreferenceChanged += Alarms_OnPreferenceChanged; };
			this.Unloaded += (s, a) => { Prefs.Alarms.OnPreferenceChanged -= Alarms_OnPreferenceChanged; };
		}

		/// <summary>
		/// Only RingAlarms is acted on; other alarm preference changes pass through with no effect
		/// here.
		/// </summary>
		private void Alarms_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
		{
			if (e.Name.Equals("RingAlarms"))
			{
				App.CurrentApp.AlarmManager.ScheduleNotifications(false);
			}
		}
		#endregion

		#region Options
		private List<BaseOption<long>> _SnoozeOptions = null;
		public List<BaseOption<long>> SnoozeOptions
		{
			get
			{
				if (_SnoozeOptions == null)
				{
					_SnoozeOptions = new List<BaseOption<long>>();
					// Snooze values are milliseconds, a count of minutes times MS_IN_MIN, and the
					// presets are in ascending order.
					_SnoozeOptions.Add(new BaseOption<long>(App.GetString("Time5Minutes"), 5 * BaseAlarmScheduler.MS_IN_MIN));
					_SnoozeOptions.Add(new BaseOption<long>(App.GetString("Time10Minutes"), 10 * BaseAlarmScheduler.MS_IN_MIN));
					_SnoozeOptions.Add(new BaseOption<long>(App.GetString("Time20Minutes"), 20 * BaseAlarmScheduler.MS_IN_MIN));
					_SnoozeOptions.Add(new BaseOption<long>(App.GetString("Time30Minutes"), 30 * BaseAlarmScheduler.MS_IN_MIN));
					_SnoozeOptions.Add(new BaseOption<long>(App.GetString("Time1Hour"), 60 * BaseAlarmScheduler.MS_IN_MIN));

					// The stored snooze length is inserted into the list only when it matches no
					// preset.
					long currSnoozeDuration = Prefs.Alarms.SnoozeDefaultMS;
					int i;
					int iCount = _SnoozeOptions.Count;
					bool bFound = false;
					int iInsertIndex = -1;
					// Because the presets ascend, iInsertIndex ends up just after the last preset
					// smaller than the stored value. Example: a stored 15 minutes is larger than 5
					// and 10 (index 1), so it is inserted at 2, before 20. A stored 90 minutes is
					// inserted at 5, the end.
					for (i = 0; i < iCount; i++)
					{
						if (_SnoozeOptions[i].Value == currSnoozeDuration)
						{
							bFound = true;
						}
						else if (_SnoozeOptions[i].Value < currSnoozeDuration)
						{
							// Add an item in the list for what is currently selected.
							iInsertIndex = (i + 1);
						}
					}
					if (!bFound)
					{
						// An index of -1 means no preset is smaller than the stored value, so the
						// custom entry goes at the start of the list instead.
						if (iInsertIndex >= 0)
						{
							// The label uses whole minutes, and integer division drops any
							// remainder. Example: 90,000 ms is labelled as 1 minute.
							_SnoozeOptions.Insert(iInsertIndex, new BaseOption<long>(DateTimeFormatter.Duration((int)(currSnoozeDuration / BaseAlarmScheduler.MS_IN_MIN)), currSnoozeDuration));
						}
						else
						{
							_SnoozeOptions.Insert(0, new BaseOption<long>(DateTimeFormatter.Duration((int)(currSnoozeDuration / BaseAlarmScheduler.MS_IN_MIN)), currSnoozeDuration));
						}
					}
				}
				return _SnoozeOptions;
			}
		}

		private List<BaseOption<long>> _DefaultAlarmOptions = null;
		public List<BaseOption<long>> DefaultAlarmOptions
		{
			get
			{
				if (_DefaultAlarmOptions == null)
				{
					_DefaultAlarmOptions = new List<BaseOption<long>>();
					// Values here are minutes before the event. -1 stands for no alarm, and the
					// largest preset is one week (10,080).
					_DefaultAlarmOptions.Add(new BaseOption<long>(App.GetString("NoAlarm"), -1));
					_DefaultAlarmOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(0), 0));
					_DefaultAlarmOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(5), 5));
					_DefaultAlarmOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(10), 10));
					_DefaultAlarmOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(15), 15));
					_DefaultAlarmOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(20), 20));
					_DefaultAlarmOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(30), 30));
					_DefaultAlarmOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(45), 45));
					_DefaultAlarmOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(60), 60));
					_DefaultAlarmOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(120), 120));
					_DefaultAlarmOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(180), 180));
					_DefaultAlarmOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(720), 720));
					_DefaultAlarmOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(1440), 1440));
					_DefaultAlarmOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(2880), 2880));
					_DefaultAlarmOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(60 * 24 * 7), 60 * 24 * 7));
					long currDefaultAlarmMinutes = 0;
					currDefaultAlarmMinutes = Prefs.Alarms.DefaultAlarmMinutes;
					// Any negative stored value is skipped, since "no alarm" is already listed.
					// Otherwise BaseOptionHelper.InsertOptionByValue places the stored value into
					// the list.
					if (currDefaultAlarmMinutes >= 0)
					{
						BaseOption<long> newOption = new BaseOption<long>(DateTimeFormatter.Duration((int)currDefaultAlarmMinutes), currDefaultAlarmMinutes);
						BaseOptionHelper.InsertOptionByValue(_DefaultAlarmOptions, newOption);
					}
				}
				return _DefaultAlarmOptions;
			}
		}

		private List<BaseOption<long>> _DefaultAlldayAlarmOptions = null;
		public List<BaseOption<long>> DefaultAlldayAlarmOptions
		{
			get
			{
				if (_DefaultAlldayAlarmOptions == null)
				{
					_DefaultAlldayAlarmOptions = new List<BaseOption<long>>();
					// All-day values are minutes after midnight. Today's date is used only to
					// format the time labels.
					DateTime now = DateTime.Now;
					_DefaultAlldayAlarmOptions.Add(new BaseOption<long>(App.GetString("NoAlarm"), -1));
					for (int i = 7; i <= 12; i++)
					{
						// Presets run from 7:00 to 12:00 in hourly steps, giving the values 420
						// through 720.
						DateTime dt = new DateTime(now.Year, now.Month, now.Day, i, 0, 0, 0, DateTimeKind.Local);
						_DefaultAlldayAlarmOptions.Add(new BaseOption<long>(DateTimeFormatter.Time(dt), 60 * i));
					}

					long currDefaultAlarmMinutes = 0;
					currDefaultAlarmMinutes = Prefs.Alarms.DefaultAlldayAlarmMinutes;
					if (currDefaultAlarmMinutes >= 0)
					{
						// Adding the stored minutes to today's midnight gives the time to display.
						// Example: 510 gives 8:30.
						DateTime dt = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, 0, DateTimeKind.Local);
						dt = dt.AddMinutes(currDefaultAlarmMinutes);
						// A value that rolls past midnight is not inserted. Example: 1,500 minutes
						// lands on the next day, so it is skipped.
						if (dt.Year == now.Year && dt.Month == now.Month && dt.Day == now.Day)
						{
							BaseOption<long> newOption = new BaseOption<long>(DateTimeFormatter.Time(dt), currDefaultAlarmMinutes);
							BaseOptionHelper.InsertOptionByValue(_DefaultAlldayAlarmOptions, newOption);
						}
					}
				}
				return _DefaultAlldayAlarmOptions;
			}
		}

		/// <summary>
		/// Two fixed choices, List and Detailed, with no extra entry for the stored value.
		/// </summary>
		private List<BaseOption<AlarmPrefs.NotificationStyleOption>>_NotificationStylesOptions = null;
		public List<BaseOption<AlarmPrefs.NotificationStyleOption>> NotificationStylesOptions
		{
			get
			{
				if (_NotificationStylesOptions == null)
				{
					_NotificationStylesOptions = new List<BaseOption<AlarmPrefs.NotificationStyleOption>>();
					_NotificationStylesOptions.Add(new BaseOption<AlarmPrefs.NotificationStyleOption>(App.GetString("MenuList"), AlarmPrefs.NotificationStyleOption.List));
					_NotificationStylesOptions.Add(new BaseOption<AlarmPrefs.NotificationStyleOption>(App.GetString("Detailed"), AlarmPrefs.NotificationStyleOption.Detailed));
				}
				return _NotificationStylesOptions;
			}
		}
		#endregion Options
	}
}
