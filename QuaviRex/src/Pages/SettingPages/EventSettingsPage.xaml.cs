/*
 * Backs a WPF settings page for calendar and event preferences by making the page its own
 * DataContext, so the XAML binds directly to the option lists and properties below, which read and
 * write App.Prefs.Events. Each option list is built on its first read and then cached in its
 * field. The custom-duration buttons null the default-duration cache and raise change
 * notifications so that list is rebuilt with the new values. Holiday choices flow from preferences
 * into ListHolidays on load and back into preferences on every selection change; HolidaysChanged
 * then makes OnUnloaded delete all holiday records once when the page is left. Between OnLoaded
 * and OnUnloaded the page listens for preference changes and rebuilds birthday or anniversary
 * internal events on a background task, while the purge button combines a date filter, an optional
 * user filter and a scan of recurrence rules to delete events after confirmation.
 */
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace QuaviRex.Pages.SettingPages
{
    /// <summary>
    /// Interaction logic for EventSettingsPage.xaml
    /// </summary>
    public partial class EventSettingsPage : BaseSettingsPage
    {
        // ************************************************************
        #region Data Members

        private const String TAG = "EventSettingsPage";

        /// <summary>
        /// Backing field for HolidayListDisplay. Only the property setter should write it, because
        /// the setter also raises the change notification that refreshes the bound text.
        /// </summary>
        private string _HolidayListDisplay;
        /// <summary>
        /// Set by ListHolidays_SelectionChanged and cleared at the end of OnLoaded, after the saved
        /// selection has been restored. Any selection events raised while restoring therefore do
        /// not count as user edits. Only a later change makes OnUnloaded delete the holiday
        /// records.
        /// </summary>
        protected bool HolidaysChanged = false;

        /// <summary>
        /// Caches for the bound option lists. Each stays null until its property is first read, and
        /// from then on that read returns the same list instance. _DefaultDurationOptions is the
        /// only one set back to null, by the custom-duration handlers, which forces a rebuild.
        /// </summary>
        private List<BaseOption<EventsPrefs.CalendarFormatOption>> _CalendarFormatOptions;
        private List<BaseOption<EventsPrefs.MonthViewCategoryColorOption>> _MonthViewCategoryColorOptions;
        private List<BaseOption<EventsPrefs.HourFormatOption>> _HourFormatOptions;
        private List<BaseOption<long>> _ReportStartTimeOptions;
        private List<BaseOption<long>> _ReportDurationOptions;
        private List<BaseOption<long>> _CallDurationOptions;
        private List<BaseOption<DayOfWeek>> _FirstDayOfWeekOptions;
        private List<BaseOption<long>> _DefaultDurationOptions;
        private List<BaseOption<long>> _StartOfDayOptions;
        private List<BaseOption<EventsPrefs.DisplayOnViewScreenOption>> _DisplayOnViewScreenOptions;
        private List<BaseOption<EventsPrefs.ShowStartTime>> _ShowStartTimeInDayViewOptions;
        private List<BaseOption<EventsPrefs.DayWeekInterval>> _DayWeekTimeIntervalOptions;
        private List<BaseOption<string>> _ActivityTypeOptions;
        private List<BaseOption<long>> _ShowNextActionDateOptions;
        private List<BaseOption<string>> _TimeZoneOptions;
        private List<BaseOption<long>> _AlldayRowsOptions;
        private List<BaseOption<ShowYearViewOption>> _ShowYearViewOptions;

        /// <summary>
        /// Folds the two year-view preferences, ShowYearView and ShowYearViewCategoryDots, into one
        /// three-way choice for a single selector. The ShowYearView property translates between the
        /// two forms.
        /// </summary>
        public enum ShowYearViewOption
        {
            Off,
            OnDots,
            OnNoDots
        }

        //uri
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/EventSettingsPage.xaml", UriKind.Relative);

        #endregion Data Members

        // ************************************************************
        #region Properties

        protected override Uri SelfUri
        {
            // Returns the same relative page URI that NAVIGATE_URI exposes to callers that
            // navigate here.
            get { return NAVIGATE_URI; }
        }

        protected override QuaviRex.Controls.TopBarControl TopBarControl
        {
            get { return null; } // this page does not show top bar control
        }

        protected override String PageDisplayName
        {
            // Resolves the title through App.GetString on each read, so the text comes from the
            // string resources rather than a literal.
            get { return App.GetString("SettingsCalendar"); }
        }

        public String HolidayListDisplay
        {
            // Holds the comma-joined holiday names, or the "None" resource text, as built by
            // UpdateHolidayListDisplay.
            get { return _HolidayListDisplay; }
            set
            {
                _HolidayListDisplay = value;
                // Raises the notification so the bound summary text updates as soon as the holiday
                // selection changes.
                OnPropertyChanged("HolidayListDisplay");
            }
        }

        public List<BaseOption<EventsPrefs.CalendarFormatOption>> CalendarFormatOptions
        {
            get
            {
                // The list is built only on the first read. Each entry pairs a resource-string
                // label with the enum value that the bound selector writes back into the
                // preferences.
                if (_CalendarFormatOptions == null)
                {
                    _CalendarFormatOptions = new List<BaseOption<EventsPrefs.CalendarFormatOption>>();
                    _CalendarFormatOptions.Add(new BaseOption<EventsPrefs.CalendarFormatOption>(App.GetString("CalendarFormatBradaVexOriginal"), EventsPrefs.CalendarFormatOption.BradaVexOriginal));
                    _CalendarFormatOptions.Add(new BaseOption<EventsPrefs.CalendarFormatOption>(App.GetString("CalendarFormatSubjectFollowedByLinkName"), EventsPrefs.CalendarFormatOption.SubjectLink));
                    _CalendarFormatOptions.Add(new BaseOption<EventsPrefs.CalendarFormatOption>(App.GetString("CalendarFormatSubjectPreceededByLinkName"), EventsPrefs.CalendarFormatOption.LinkSubject));
                    _CalendarFormatOptions.Add(new BaseOption<EventsPrefs.CalendarFormatOption>(App.GetString("CalendarFormatCompanyAndLinkName"), EventsPrefs.CalendarFormatOption.CompanyLink));
                }
                return _CalendarFormatOptions;
            }
        }

        public List<BaseOption<EventsPrefs.MonthViewCategoryColorOption>> MonthViewCategoryColorOptions
        {
            get
            {
                if (_MonthViewCategoryColorOptions == null)
                {
                    _MonthViewCategoryColorOptions = new List<BaseOption<EventsPrefs.MonthViewCategoryColorOption>>();
                    _MonthViewCategoryColorOptions.Add(new BaseOption<EventsPrefs.MonthViewCategoryColorOption>(App.GetString("OnBackground"), EventsPrefs.MonthViewCategoryColorOption.OnBackground));
                    _MonthViewCategoryColorOptions.Add(new BaseOption<EventsPrefs.MonthViewCategoryColorOption>(App.GetString("OnText"), EventsPrefs.MonthViewCategoryColorOption.OnText));
                }
                return _MonthViewCategoryColorOptions;
            }
        }

        public List<BaseOption<EventsPrefs.HourFormatOption>> HourFormatOptions
        {
            get
            {
                if (_HourFormatOptions == null)
                {
                    _HourFormatOptions = new List<BaseOption<EventsPrefs.HourFormatOption>>();
                    _HourFormatOptions.Add(new BaseOption<EventsPrefs.HourFormatOption>(App.GetString("Use12Hour"), EventsPrefs.HourFormatOption.Use12Hour));
                    _HourFormatOptions.Add(new BaseOption<EventsPrefs.HourFormatOption>(App.GetString("Use24Hour"), EventsPrefs.HourFormatOption.Use24Hour));
                }
                return _HourFormatOptions;
            }
        }

        public List<BaseOption<long>> ReportStartTimeOptions
        {
            get
            {
                if (_ReportStartTimeOptions == null)
                {
                    _ReportStartTimeOptions = new List<BaseOption<long>>();
                    // The hour format is read only while the list is first built, so the labels
                    // follow the format in effect at that moment for the life of this page
                    // instance. Both branches produce the same values, hours 0 to 8; only the
                    // labels differ.
                    if (App.Prefs.Events.HourFormatOptions == EventsPrefs.HourFormatOption.Use12Hour)
                    {
                        // Hour 0 is labelled "12am" in 12-hour form, so the list reads 12am, 1am,
                        // up to 8am for values 0 through 8.
                        _ReportStartTimeOptions.Add(new BaseOption<long>("12am", 0));
                        for (int i = 1; i <= 8; i++)
                        {
                            _ReportStartTimeOptions.Add(new BaseOption<long>(String.Format("{0}am", i), i));
                        }
                    }
                    else
                    {
                        for (int i = 0; i <= 8; i++)
                        {
                            // The literal leading zero is correct only because i stays a single
                            // digit. For example, i = 5 gives "05:00" and i = 0 gives "00:00".
                            _ReportStartTimeOptions.Add(new BaseOption<long>(String.Format("0{0}:00", i), i));
                        }
                    }
                }
                return _ReportStartTimeOptions;
            }
        }

        public List<BaseOption<long>> ReportDurationOptions
        {
            get
            {
                if (_ReportDurationOptions == null)
                {
                    _ReportDurationOptions = new List<BaseOption<long>>();
                    // Offers nine durations, from 8 to 16 hours inclusive. Each label comes from
                    // the TimeXHours resource with the hour count filled in; for example, i = 12
                    // stores the value 12.
                    for (int i = 8; i <= 16; i++)
                    {
                        _ReportDurationOptions.Add(new BaseOption<long>(App.GetString("TimeXHours", i.ToString()), i));
                    }
                }
                return _ReportDurationOptions;
            }
        }

        public List<BaseOption<long>> CallDurationOptions
        {
            get
            {
                if (_CallDurationOptions == null)
                {
                    _CallDurationOptions = new List<BaseOption<long>>();
                    // The same number is passed both to the label formatter and into the stored
                    // value, so a label and its value cannot drift apart. There are seven fixed
                    // choices, from 0 to 60.
                    _CallDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(0, false), 0));
                    _CallDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(5, false), 5));
                    _CallDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(10, false), 10));
                    _CallDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(15, false), 15));
                    _CallDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(20, false), 20));
                    _CallDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(30, false), 30));
                    _CallDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(60, false), 60));
                }
                return _CallDurationOptions;
            }
        }

        public List<BaseOption<DayOfWeek>> FirstDayOfWeekOptions
        {
            get
            {
                if (_FirstDayOfWeekOptions == null)
                {
                    _FirstDayOfWeekOptions = new List<BaseOption<DayOfWeek>>();
                    // Only three week starts are offered: Sunday, Monday and Saturday. Labels come
                    // from DateTimeFormatter.DayOfWeekName and values are DayOfWeek members.
                    _FirstDayOfWeekOptions.Add(new BaseOption<DayOfWeek>(DateTimeFormatter.DayOfWeekName(DayOfWeek.Sunday), DayOfWeek.Sunday));
                    _FirstDayOfWeekOptions.Add(new BaseOption<DayOfWeek>(DateTimeFormatter.DayOfWeekName(DayOfWeek.Monday), DayOfWeek.Monday));
                    _FirstDayOfWeekOptions.Add(new BaseOption<DayOfWeek>(DateTimeFormatter.DayOfWeekName(DayOfWeek.Saturday), DayOfWeek.Saturday));
                }
                return _FirstDayOfWeekOptions;
            }
        }

        public List<BaseOption<long>> DefaultDurationOptions
        {
            get
            {
                if (_DefaultDurationOptions == null)
                {
                    // Ten fixed choices come first. Up to three preference values are then merged
                    // in through BaseOptionHelper.InsertOptionByValue.
                    _DefaultDurationOptions = new List<BaseOption<long>>();
                    _DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(0, false), 0));
                    _DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(5, false), 5));
                    _DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(10, false), 10));
                    _DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(15, false), 15));
                    _DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(20, false), 20));
                    _DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(30, false), 30));
                    _DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(40, false), 40));
                    _DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(45, false), 45));
                    _DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(60, false), 60));
                    _DefaultDurationOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(120, false), 120));

                    // Each of the three stored values is checked for being non-negative before it
                    // is merged. A negative value, such as the -1 that CustomDurationText shows as
                    // "None", adds nothing to the list.
                    long lValue = 0;
                    lValue = App.Prefs.Events.CustomDurationMinutes;
                    if (lValue >= 0)
                    {
                        BaseOption<long> option = new BaseOption<long>(DateTimeFormatter.Duration((int)lValue, false), lValue);
                        BaseOptionHelper.InsertOptionByValue(_DefaultDurationOptions, option);
                    }

                    // The second custom duration is handled the same way as the first.
                    // ButtonCustomDuration2_Click changes it and then drops this cache.
                    lValue = App.Prefs.Events.CustomDurationMinutes2;
                    if (lValue >= 0)
                    {
                        BaseOption<long> option = new BaseOption<long>(DateTimeFormatter.Duration((int)lValue, false), lValue);
                        BaseOptionHelper.InsertOptionByValue(_DefaultDurationOptions, option);
                    }

                    // The saved default duration is merged last, using the same non-negative check
                    // as the two custom values.
                    lValue = App.Prefs.Events.DefaultDuration;
                    if (lValue >= 0)
                    {
                        BaseOption<long> option = new BaseOption<long>(DateTimeFormatter.Duration((int)lValue, false), lValue);
                        BaseOptionHelper.InsertOptionByValue(_DefaultDurationOptions, option);
                    }
                }
                return _DefaultDurationOptions;
            }
        }

        public List<BaseOption<long>> StartOfDayOptions
        {
            get
            {
                if (_StartOfDayOptions == null)
                {
                    // Lists the hours 5 to 9 as choices. The label for each is a real time of day
                    // passed through DateTimeFormatter.Time, so it follows the app's time format.
                    _StartOfDayOptions = new List<BaseOption<long>>();
                    DateTime dtNow = DateTime.Now;
                    for (long lHour = 5; lHour <= 9; lHour++)
                    {
                        // Today's date only carries the hour into the formatter; the date part
                        // never appears in the stored value, which is the bare hour (for example
                        // 7).
                        DateTime dt = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, (Int32)lHour, 0, 0, 0, DateTimeKind.Local);
                        _StartOfDayOptions.Add(new BaseOption<long>(DateTimeFormatter.Time(dt), lHour));
                    }

                    // A stored hour of 0 or more is merged into the list. The DateTime constructor
                    // accepts only hours 0 to 23 and throws ArgumentOutOfRangeException outside
                    // that range.
                    if (App.Prefs.Events.StartOfDayHour >= 0)
                    {
                        DateTime dt = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, (Int32)App.Prefs.Events.StartOfDayHour, 0, 0, 0, DateTimeKind.Local);
                        BaseOption<long> option = new BaseOption<long>(DateTimeFormatter.Time(dt), App.Prefs.Events.StartOfDayHour);
                        BaseOptionHelper.InsertOptionByValue(_StartOfDayOptions, option);
                    }
                }
                return _StartOfDayOptions;
            }
        }

        public List<BaseOption<EventsPrefs.DisplayOnViewScreenOption>> DisplayOnViewScreenOptions
        {
            get
            {
                if (_DisplayOnViewScreenOptions == null)
                {
                    // Four choices are offered, including an explicit None value. The
                    // IsDisplayOnViewScreenSupported flag is provided for hiding this setting.
                    _DisplayOnViewScreenOptions = new List<BaseOption<EventsPrefs.DisplayOnViewScreenOption>>();
                    _DisplayOnViewScreenOptions.Add(new BaseOption<EventsPrefs.DisplayOnViewScreenOption>(App.GetString("Tasks"), EventsPrefs.DisplayOnViewScreenOption.Tasks));
                    _DisplayOnViewScreenOptions.Add(new BaseOption<EventsPrefs.DisplayOnViewScreenOption>(App.GetString("Contacts"), EventsPrefs.DisplayOnViewScreenOption.Contacts));
                    _DisplayOnViewScreenOptions.Add(new BaseOption<EventsPrefs.DisplayOnViewScreenOption>(App.GetString("MonthView"), EventsPrefs.DisplayOnViewScreenOption.Month));
                    _DisplayOnViewScreenOptions.Add(new BaseOption<EventsPrefs.DisplayOnViewScreenOption>(App.GetString("None"), EventsPrefs.DisplayOnViewScreenOption.None));
                }
                return _DisplayOnViewScreenOptions;
            }
        }

        public List<BaseOption<EventsPrefs.ShowStartTime>> ShowStartTimeInDayViewOptions
        {
            get
            {
                if (_ShowStartTimeInDayViewOptions == null)
                {
                    // Four display modes are shown in the order Never, MinutesZero, OneLine,
                    // Always, with labels from the string resources.
                    _ShowStartTimeInDayViewOptions = new List<BaseOption<EventsPrefs.ShowStartTime>>();
                    _ShowStartTimeInDayViewOptions.Add(new BaseOption<EventsPrefs.ShowStartTime>(App.GetString("Never"), EventsPrefs.ShowStartTime.Never));
                    _ShowStartTimeInDayViewOptions.Add(new BaseOption<EventsPrefs.ShowStartTime>(App.GetString("WhenMinutezNotZero"), EventsPrefs.ShowStartTime.MinutesZero));
                    _ShowStartTimeInDayViewOptions.Add(new BaseOption<EventsPrefs.ShowStartTime>(App.GetString("FitOnOneLine"), EventsPrefs.ShowStartTime.OneLine));
                    _ShowStartTimeInDayViewOptions.Add(new BaseOption<EventsPrefs.ShowStartTime>(App.GetString("Always"), EventsPrefs.ShowStartTime.Always));
                }
                return _ShowStartTimeInDayViewOptions;
            }
        }

        public List<BaseOption<EventsPrefs.DayWeekInterval>> DayWeekTimeIntervalOptions
        {
            get
            {
                if (_DayWeekTimeIntervalOptions == null)
                {
                    // Labels are made from minute counts passed to DateTimeFormatter.Duration,
                    // while the stored values are DayWeekInterval members. For example, the 15
                    // label stores DayWeekInterval.Fifteen.
                    _DayWeekTimeIntervalOptions = new List<BaseOption<EventsPrefs.DayWeekInterval>>();
                    _DayWeekTimeIntervalOptions.Add(new BaseOption<EventsPrefs.DayWeekInterval>(DateTimeFormatter.Duration(10, false), EventsPrefs.DayWeekInterval.Ten));
                    _DayWeekTimeIntervalOptions.Add(new BaseOption<EventsPrefs.DayWeekInterval>(DateTimeFormatter.Duration(15, false), EventsPrefs.DayWeekInterval.Fifteen));
                    _DayWeekTimeIntervalOptions.Add(new BaseOption<EventsPrefs.DayWeekInterval>(DateTimeFormatter.Duration(20, false), EventsPrefs.DayWeekInterval.Twenty));
                    _DayWeekTimeIntervalOptions.Add(new BaseOption<EventsPrefs.DayWeekInterval>(DateTimeFormatter.Duration(30, false), EventsPrefs.DayWeekInterval.Thirty));
                    _DayWeekTimeIntervalOptions.Add(new BaseOption<EventsPrefs.DayWeekInterval>(DateTimeFormatter.Duration(60, false), EventsPrefs.DayWeekInterval.Hour));
                }
                return _DayWeekTimeIntervalOptions;
            }
        }

        public List<BaseOption<string>> ActivityTypeOptions
        {
            get
            {
                if (_ActivityTypeOptions == null)
                {
                    _ActivityTypeOptions = new List<BaseOption<string>>();
                    // The activity types come from ActivityTypeHelper for the current CRM style.
                    // Each option shows data.Name but stores data.NameEnglish, which matches
                    // OnLoaded seeding the default with DefaultEventTypeEnglish.
                    ActivityTypeHelper helper = new ActivityTypeHelper(App.Prefs.App.CRMStyle, true);
                    foreach (ActivityTypeData data in helper.ActivityTypeList)
                    {
                        BaseOption<string> option = new BaseOption<string>(data.Name, data.NameEnglish);
                        _ActivityTypeOptions.Add(option);
                    }
                }
                return _ActivityTypeOptions;
            }
        }

        public List<BaseOption<long>> ShowNextActionDateOptions
        {
            get
            {
                if (_ShowNextActionDateOptions == null)
                {
                    _ShowNextActionDateOptions = new List<BaseOption<long>>();
                    // Values are day counts at 365 per year, with no leap days: 1 year gives 365
                    // and 5 years give 1825. Only the labels come from GetDurationYears.
                    _ShowNextActionDateOptions.Add(new BaseOption<long>(DateTimeFormatter.GetDurationYears(1), 365));
                    _ShowNextActionDateOptions.Add(new BaseOption<long>(DateTimeFormatter.GetDurationYears(2), 730));
                    _ShowNextActionDateOptions.Add(new BaseOption<long>(DateTimeFormatter.GetDurationYears(3), 1095));
                    _ShowNextActionDateOptions.Add(new BaseOption<long>(DateTimeFormatter.GetDurationYears(4), 1460));
                    _ShowNextActionDateOptions.Add(new BaseOption<long>(DateTimeFormatter.GetDurationYears(5), 1825));
                }
                return _ShowNextActionDateOptions;
            }
        }

        public List<BaseOption<string>> TimeZoneOptions
        {
            get
            {
                if (_TimeZoneOptions == null)
                {
                    // The first entry stores an empty string under the "UsePCTimeZone" label, so
                    // an empty preference value means the PC's own time zone.
                    String strTimeZoneName = null;
                    _TimeZoneOptions = new List<BaseOption<string>>();
                    _TimeZoneOptions.Add(new BaseOption<string>(App.GetString("UsePCTimeZone"), ""));
                    foreach (TimeZoneInfo item in TimeZoneInfo.GetSystemTimeZones())
                    {
                        // Each system zone's Windows id goes through
                        // TimeZoneHelper.WindowsIDToStandardID. A zone whose result is null or
                        // empty is left out, and the stored value is the converted id, not the
                        // Windows id.
                        strTimeZoneName = TimeZoneHelper.WindowsIDToStandardID(item.Id);
                        if (!String.IsNullOrEmpty(strTimeZoneName))
                            _TimeZoneOptions.Add(new BaseOption<string>(item.DisplayName, strTimeZoneName));
                    }
                }
                return _TimeZoneOptions;
            }
        }

        public List<BaseOption<long>> AlldayRowsOptions
        {
            get
            {
                if (_AlldayRowsOptions == null)
                {
                    _AlldayRowsOptions = new List<BaseOption<long>>();
                    // The value 0 stands for Automatic, and 1 to 6 give a fixed number of all-day
                    // rows, with labels from matching resource keys.
                    _AlldayRowsOptions.Add(new BaseOption<long>(App.GetString("Automatic"), 0));
                    _AlldayRowsOptions.Add(new BaseOption<long>(App.GetString("Rows1"), 1));
                    _AlldayRowsOptions.Add(new BaseOption<long>(App.GetString("Rows2"), 2));
                    _AlldayRowsOptions.Add(new BaseOption<long>(App.GetString("Rows3"), 3));
                    _AlldayRowsOptions.Add(new BaseOption<long>(App.GetString("Rows4"), 4));
                    _AlldayRowsOptions.Add(new BaseOption<long>(App.GetString("Rows5"), 5));
                    _AlldayRowsOptions.Add(new BaseOption<long>(App.GetString("Rows6"), 6));
                }
                return _AlldayRowsOptions;
            }
        }

        public List<BaseOption<ShowYearViewOption>> ShowYearViewOptions
        {
            get
            {
                if (_ShowYearViewOptions == null)
                {
                    _ShowYearViewOptions = new List<BaseOption<ShowYearViewOption>>();
                    // Three choices mirror the ShowYearViewOption members. The selected value goes
                    // through the ShowYearView property rather than straight into a preference.
                    _ShowYearViewOptions.Add(new BaseOption<ShowYearViewOption>(App.GetString("Off"), ShowYearViewOption.Off));
                    _ShowYearViewOptions.Add(new BaseOption<ShowYearViewOption>(App.GetString("OnDots"), ShowYearViewOption.OnDots));
                    _ShowYearViewOptions.Add(new BaseOption<ShowYearViewOption>(App.GetString("OnNoDots"), ShowYearViewOption.OnNoDots));
                }
                return _ShowYearViewOptions;
            }
        }

        public bool ShowMultiUserDayViewOption
        {
            // This is true only when the product supports multiple users, the current user id is
            // positive and the Users table holds more than one record. It is computed on every
            // read, which queries the record count, and raises no change notification.
            get { return (Product.IsMultiUserSupported && App.CurrentUserID > 0 && App.DB.Users.GetRecordCount() > 1); }
        }

        public ShowYearViewOption ShowYearView
        {
            get
            {
                // Both flags are read to find the state. For example, ShowYearView true with
                // ShowYearViewCategoryDots false gives OnNoDots, and ShowYearView false gives Off
                // whatever the dots flag holds.
                if (App.Prefs.Events.ShowYearView)
                {
                    if (App.Prefs.Events.ShowYearViewCategoryDots)
                        return ShowYearViewOption.OnDots;
                    return ShowYearViewOption.OnNoDots;
                }
                return ShowYearViewOption.Off;
            }
            set
            {
                // The two On cases write both flags. Off clears only ShowYearView and leaves the
                // dots flag as it was; the getter ignores that flag while the year view is off.
                switch (value)
                {
                    case ShowYearViewOption.OnNoDots:
                        App.Prefs.Events.ShowYearView = true;
                        App.Prefs.Events.ShowYearViewCategoryDots = false;
                        break;
                    case ShowYearViewOption.OnDots:
                        App.Prefs.Events.ShowYearView = true;
                        App.Prefs.Events.ShowYearViewCategoryDots = true;
                        break;
                    case ShowYearViewOption.Off:
                        App.Prefs.Events.ShowYearView = false;
                        break;
                }
            }
        }

        public String BirthdayAlarmDisplay
        {
            // The text is computed from BirthdayReminder on each read. ButtonBirthdayAlarm_Click
            // raises the notification for this name after the value changes.
            get { return BuildRelativeAlarmDisplay(Prefs.Events.BirthdayReminder); }
        }

        public String AnniversaryAlarmDisplay
        {
            // This works like BirthdayAlarmDisplay but uses AnniversaryReminder, and
            // ButtonAnniversaryAlarm_Click refreshes it.
            get { return BuildRelativeAlarmDisplay(Prefs.Events.AnniversaryReminder); }
        }

        /// <summary>
        /// Is the DisplayOnViewScreenOption option supported?
        /// </summary>
        public Boolean IsDisplayOnViewScreenSupported
        {
            get
            {
                // This flag and each Is*Supported flag below return the negation of
                // Product.IsLiveDeskCal, so in that product variant every one of them is false.
                return !Product.IsLiveDeskCal;
            }
        }

        /// <summary>
        /// Is the Show Start Time on Week View option supported?
        /// </summary>
        public Boolean IsShowStartOnWeekViewSupported
        {
            get
            {
                return !Product.IsLiveDeskCal;
            }
        }

        /// <summary>
        /// Is the Show Duration on Week View option supported?
        /// </summary>
        public Boolean IsShowDurationOnWeekViewSupported
        {
            get
            {
                return !Product.IsLiveDeskCal;
            }
        }

        /// <summary>
        /// Is the Week View Interval option supported?
        /// </summary>
        public Boolean IsWeekViewIntervalSupported
        {
            get
            {
                return !Product.IsLiveDeskCal;
            }
        }

        /// <summary>
        /// Is the Show Next Actions Events To Date option supported?
        /// </summary>
        public Boolean IsShowNextActionsEventsToDateSupported
        {
            get
            {
                return !Product.IsLiveDeskCal;
            }
        }

        /// <summary>
        /// Is the Show Birthdays option supported?
        /// </summary>
        public Boolean IsShowBirthdaySupported
        {
            get
            {
                return !Product.IsLiveDeskCal;
            }
        }

        /// <summary>
        /// Is the Show Anniversaries option supported?
        /// </summary>
        public Boolean IsShowAnniversarySupported
        {
            get
            {
                return !Product.IsLiveDeskCal;
            }
        }


        /// <summary>
        /// Is the Show Year View option supported?
        /// </summary>
        public Boolean IsShowYearViewSupported
        {
            get
            {
                return !Product.IsLiveDeskCal;
            }
        }

        /// <summary>
        /// Is the LaunchListInEditMode option supported?
        /// </summary>
        public Boolean IsLaunchListInEditModeSupported
        {
            get
            {
                return !Product.IsLiveDeskCal;
            }
        }


        /// <summary>
        /// Loaded from HolidayHelper.GetHolidayListInfo when the page is created, before the
        /// constructor body runs. The constructor then sorts it by DisplayName, and that order
        /// drives both the holiday list and the summary text.
        /// </summary>
        public List<HolidayHelper.HolidayListInfo> HolidayListInfo { get; set; } = HolidayHelper.GetHolidayListInfo();

        #endregion Properties

        // ************************************************************
        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        public EventSettingsPage()
        {
            // InitializeComponent must run first so that named controls such as ListHolidays and
            // PopupHolidays exist before any handler uses them.
            InitializeComponent();
            // Making the page its own DataContext lets the XAML bindings resolve against the
            // properties in this class.
            this.DataContext = this;

            //sorty names
            HolidayListInfo.Sort((item1, item2) => { return item1.DisplayName.CompareTo(item2.DisplayName); });
        }


        #endregion Constructor

        // ************************************************************
        #region Events

        /// <summary>
        /// page loaded
        /// </summary>
        protected override void OnLoaded()
        {
            // The order matters here. The summary text is built from preferences, then the saved
            // selection is pushed into ListHolidays, and only then is HolidaysChanged cleared, so
            // events raised by the restore are discarded.
            base.OnLoaded();
            UpdateHolidayListDisplay();
            LoadSelectedHolidays();
            HolidaysChanged = false;
            // The handler is removed again in OnUnloaded. Because each load adds it once, a page
            // that is loaded again without that removal would run the birthday and anniversary
            // rebuilds more than once per change.
            Prefs.Events.OnPreferenceChanged += Events_OnPreferenceChanged;

            // A blank default activity type is replaced with the helper's English default event
            // type, in the same English form that ActivityTypeOptions stores as values.
            if (String.IsNullOrWhiteSpace(Prefs.Events.DefaultActivityType))
            {
                ActivityTypeHelper helper = new ActivityTypeHelper(App.Prefs.App.CRMStyle, true);
                Prefs.Events.DefaultActivityType = helper.DefaultEventTypeEnglish;
            }
        }

        /// <summary>
        /// page unloaded
        /// </summary>
        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            // Deletion runs once, when the page is left, rather than on each selection change,
            // however many times the selection was edited.
            if (HolidaysChanged)
            {
                Log.d(TAG, "Holiday settings changed, deleting all holiday records so they can be rebuilt");
                HolidayHelper.DeleteAllHolidays();
            }
            // This unsubscribes the handler added in OnLoaded, so preference changes made
            // elsewhere no longer trigger rebuilds from this page.
            Prefs.Events.OnPreferenceChanged -= Events_OnPreferenceChanged;
        }

        private void ButtonRebuildCalendarDisplay_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonRebuildCalendarDisplay_Click()");
            // When App.DB is null the handler does nothing, not even show the prompt. Otherwise it
            // clears the internal events, reschedules notifications with true and then reports
            // completion.
            if (App.DB != null)
            {
                App.DB.ClearInternalEvents();
                App.CurrentApp.AlarmManager.ScheduleNotifications(true);
                DialogPrompt.Show(App.GetString("RebuildCalendarDisplayComplete"), DialogPrompt.PromptType.OK);
            }
        }

        /// <summary>
        /// Updates the holiday list display.
        /// </summary>
        private void UpdateHolidayListDisplay()
        {
            // The result is built in HolidayListInfo order, which is sorted by name. For example,
            // if two entries named A and B are enabled the text is "A, B", and if none are enabled
            // it falls back to the "None" resource text.
            String strDisplay = "";
            List<String> selectedList = new List<String>();
            foreach (HolidayHelper.HolidayListInfo item in HolidayListInfo)
            {
                // A holiday counts as selected when its own boolean preference is true. A missing
                // preference defaults to false.
                if (App.Prefs.Events.GetUserPrefBool(item.Preference, false))
                    selectedList.Add(item.DisplayName);
            }

            foreach (String strName in selectedList)
            {
                if (strDisplay.Length > 0)
                    strDisplay += ", ";
                strDisplay += strName;
            }

            if (String.IsNullOrEmpty(strDisplay))
            {
                strDisplay = App.GetString("None");
            }
            HolidayListDisplay = strDisplay;
        }

        /// <summary>
        /// All preferences are read into a separate list before any item is added to
        /// ListHolidays.SelectedItems. If an Add raises SelectionChanged, that handler rewrites
        /// every holiday preference from the partial selection, and reading first keeps those
        /// writes from clearing entries that have not been read yet.
        /// </summary>
        private void LoadSelectedHolidays()
        {
            List<HolidayHelper.HolidayListInfo> selectedList = new List<HolidayHelper.HolidayListInfo>();
            foreach (HolidayHelper.HolidayListInfo item in HolidayListInfo)
            {
                if (App.Prefs.Events.GetUserPrefBool(item.Preference, false))
                    selectedList.Add(item);
            }
            foreach (HolidayHelper.HolidayListInfo item in selectedList)
            {
                ListHolidays.SelectedItems.Add(item);
            }
        }

        /// <summary>
        /// Holidays button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonHolidays_Click(object sender, RoutedEventArgs e)
        {
            // Opening the popup is the only step here. Marking the routed event handled stops it
            // from reaching handlers further up the element tree.
            PopupHolidays.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// List selection changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListHolidays_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Every holiday preference is written on each change, not only the item that changed:
            // selected items are set true and all others false, so the preferences always mirror
            // the whole list.
            foreach (HolidayHelper.HolidayListInfo item in HolidayListInfo)
            {
                if (ListHolidays.SelectedItems.Contains(item))
                    App.Prefs.Events.SetUserPref(item.Preference, true);
                else
                    App.Prefs.Events.SetUserPref(item.Preference, false);
            }

            // The summary is refreshed from the freshly written preferences, and the flag is set
            // so OnUnloaded deletes the holiday records.
            UpdateHolidayListDisplay();
            HolidaysChanged = true;
        }

        /// <summary>
        /// ButtonHolidayNone click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonHolidayNone_Click(object sender, RoutedEventArgs e)
        {
            // Only the selection is cleared here. The preferences are updated through the
            // selection-change handler, which writes false for every holiday.
            ListHolidays.SelectedItems.Clear();
        }

        /// <summary>
        /// ButtonHolidayAll click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonHolidayAll_Click(object sender, RoutedEventArgs e)
        {
            // Only items that cast to HolidayListInfo are added. Items already selected are
            // skipped by the Contains check, so nothing is added twice.
            foreach (var item in ListHolidays.Items)
            {
                HolidayHelper.HolidayListInfo holidayInfo = item as HolidayHelper.HolidayListInfo;
                if (holidayInfo != null)
                {
                    if (!ListHolidays.SelectedItems.Contains(item))
                        ListHolidays.SelectedItems.Add(item);
                }
            }
        }


        /// <summary>
        /// Button OK was clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonHolidayOK_Click(object sender, RoutedEventArgs e)
        {
            // Closing the popup is all that remains to do, because each selection change has
            // already been saved to preferences.
            PopupHolidays.IsOpen = false;
        }

        private void ButtonCustomDuration_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is seeded with the current custom value, or with 0 when that value is
            // negative (unset). A negative result is treated as no answer and changes nothing.
            long lResult = DialogTextInput.ShowDurationInput(ParentWindow, null, App.Prefs.Events.CustomDurationMinutes >= 0 ? App.Prefs.Events.CustomDurationMinutes : 0);
            if (lResult >= 0)
            {
                App.Prefs.Events.CustomDurationMinutes = lResult;

                // The label is refreshed first. The cached duration list is then dropped and its
                // binding notified, so the next read rebuilds it with the new custom value merged
                // in.
                OnPropertyChanged("CustomDurationText");

                _DefaultDurationOptions = null;
                OnPropertyChanged("DefaultDurationOptions");
            }
        }

        private void ButtonCustomDuration2_Click(object sender, RoutedEventArgs e)
        {
            // This mirrors ButtonCustomDuration_Click for the second custom duration, including
            // the reset to 0 for an unset value and the rebuild of the default-duration list.
            long lResult = DialogTextInput.ShowDurationInput(ParentWindow, null, App.Prefs.Events.CustomDurationMinutes2 >= 0 ? App.Prefs.Events.CustomDurationMinutes2 : 0);
            if (lResult >= 0)
            {
                App.Prefs.Events.CustomDurationMinutes2 = lResult;

                OnPropertyChanged("CustomDurationText2");

                _DefaultDurationOptions = null;
                OnPropertyChanged("DefaultDurationOptions");
            }
        }

        public string CustomDurationText
        {
            get
            {
                // Only -1 is shown as the "None" resource text. Any other value is cast to int and
                // formatted by DateTimeFormatter.Duration.
                return (App.Prefs.Events.CustomDurationMinutes == -1 ? App.GetString("None") : DateTimeFormatter.Duration((int)App.Prefs.Events.CustomDurationMinutes, false));
            }
        }

        public string CustomDurationText2
        {
            get
            {
                // Same rule as CustomDurationText, applied to CustomDurationMinutes2.
                return (App.Prefs.Events.CustomDurationMinutes2 == -1 ? App.GetString("None") : DateTimeFormatter.Duration((int)App.Prefs.Events.CustomDurationMinutes2, false));
            }
        }

        private void ButtonEmojis_Click(object sender, RoutedEventArgs e)
        {
            // The handler passes the page's ParentWindow as the owner to the shared static
            // routine.
            ShowEmojiEditList(ParentWindow);
        }

        /// <summary>
        /// Being static, this routine can be opened from any window that supplies an owner. The
        /// preference is changed only when the dialog returns a result whose Result flag is true.
        /// </summary>
        public static void ShowEmojiEditList(Window owner)
        {
            DialogTextInput.DialogTextInputResult result =
                DialogTextInput.Show(owner, App.GetString("Emojis"), App.Prefs.Events.EmojiCustomList);
            if (result != null && result.Result)
            {
                string strResults = "";

                // Every emoji that the AllEmojis extension finds in the entered text is
                // concatenated, so any non-emoji text the user typed is dropped.
                foreach (string strEmoji in result.Data.AllEmojis())
                    strResults += strEmoji;

                // An entry with no emojis at all is replaced by the built-in default list instead
                // of being saved empty.
                if (string.IsNullOrEmpty(strResults))
                    strResults = "📅📞🤝☑🐶🐱✈\uFE0F🚘☁🏛🕯\uFE0F😎🍂👩👨👪🎂🍕🌴🏖\uFE0F⚽🏈☀\uFE0F💲💳📈🚩";

                //add in first emojis
                foreach (string strEmoji in "📅📞🤝☑".AllEmojis())
                    if (!strResults.Contains(strEmoji))
                        strResults = strEmoji + strResults;

                // Each of the first four emojis that is missing from the result has been
                // prepended, so the saved list always contains them, whatever was entered.
                App.Prefs.Events.EmojiCustomList = strResults;
            }
        }
        private void ButtonPurgeRecords_Click(object sender, RoutedEventArgs e)
        {
            // Read-only users see the permission prompt, and the method returns before any dialog
            // or query runs.
            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            Log.d(TAG, "ButtonPurgeRecords_Click()");
            DialogPurgeCalendar dlg = new DialogPurgeCalendar();
            // The owner filter is offered only when multi-user mode is enabled in preferences, the
            // product supports it and the current user id is not 0.
            dlg.IncludeOwner = (App.Prefs.App.MultiUserEnabled && Product.IsMultiUserSupported && App.CurrentUserID != 0);
            if (ParentWindow != null)
                dlg.Owner = ParentWindow;

            if (dlg.ShowDialog() == true)
            {
                // The time of day is dropped, so the cutoff is local midnight at the start of the
                // chosen date.
                DateTime dtDate = new DateTime(dlg.DateSelected.Year, dlg.DateSelected.Month, dlg.DateSelected.Day, 0, 0, 0, 0, DateTimeKind.Local);
                List<String> args = new List<String>();
                // In delete-old mode the clause matches only non-recurring events that start at or
                // before the cutoff. Otherwise strWhere starts as null and receives only the user
                // filter, if one is added.
                String strWhere = dlg.IsDeleteOld ? "startTimestampUTC<=? AND (rrule is null OR length(rrule)=0)" : null;
                long lCount = 0;
                // The user filter string is the chosen user id, with ";0" appended when unassigned
                // events are included; for example, user 12 with unassigned gives "12;0". It is
                // null when no owner filter applies. Recurring ids are collected in both modes.
                List<long> recurringList = GetRecurringEventIdsEndingBeforeDate(dtDate, dlg.IncludeOwner ? dlg.UserID.ToString() + (dlg.IncludeUnassigned ? ";0" : "") : null);

                // Arguments must follow the order of the "?" placeholders. The cutoff comes first,
                // and AddUserFilterToQuery then appends its own clause and arguments to the same
                // strWhere and args.
                if (dlg.IsDeleteOld)
                    args.Add(BaseTable.ToDateTime(dtDate, true).ToString());

                if (dlg.IncludeOwner)
                {
                    String strValue = dlg.UserID.ToString();
                    if (dlg.IncludeUnassigned)
                        strValue += ";0";
                    Users.AddUserFilterToQuery(strValue, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, null, App.CurrentUserID, App.Prefs.App.MultiUserMultipleOwners, ref strWhere, ref args);
                }

                //get records to delete
                Log.d(TAG, "Deleting records since: " + dtDate.ToString());
                // An empty argument list is passed as null rather than as an empty array, and the
                // same rule applies to the delete call below.
                lCount = App.DB.Events.GetRecordCount(strWhere, args.Count > 0 ? args.ToArray() : null);
                // The total shown to the user is the filtered count plus the recurring ids.
                lCount += (recurringList != null ? recurringList.Count : 0);
                if (lCount > 0)
                {
                    // The confirmation shows the combined count. Nothing is deleted unless the
                    // user answers Yes.
                    if (DialogPrompt.Show(App.GetString("DeleteConfirmationEventMultiple", lCount.ToString()), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes)
                    {
                        // The filtered delete runs first. The recurring ids are then deleted one
                        // by one; in delete-old mode the filter itself excludes events with a
                        // recurrence rule.
                        App.DB.Events.DeleteRecords(strWhere, args.Count > 0 ? args.ToArray() : null);
                        if (recurringList != null && recurringList.Count > 0)
                        {
                            // The per-record deletes are wrapped in a single transaction, so they
                            // are committed together.
                            App.DB.BeginTransaction();
                            foreach (long lRecordID in recurringList)
                                App.DB.Events.DeleteRecord(lRecordID);
                            App.DB.CommitTransaction();
                        }
                        // Internal events are cleared after deleting so the calendar display no
                        // longer reflects the removed records.
                        App.DB.ClearInternalEvents();
                        DialogPrompt.Show(App.GetString("DeleteCompleted"), DialogPrompt.PromptType.OK);
                    }
                }
                else
                {
                    DialogPrompt.Show(App.GetString("NoRecordsToDelete"), DialogPrompt.PromptType.OK);
                }
            }
        }

        /// <summary>
        /// Returns ids of recurring events whose recurrence end date is before dtDate; events with
        /// an open-ended rule (end date DateTime.MaxValue) are never included. A user filter limits
        /// them to those owners, as for the other purged events.
        /// </summary>
        private List<long> GetRecurringEventIdsEndingBeforeDate(DateTime dtDate, String strUserFilter)
        {
            // The base clause selects only events that have a non-empty recurrence rule.
            List<long> ids = new List<long>();
            String where = "rrule NOT NULL AND length(rrule)>0";
            List<String> args = new List<String>();
            // The same user filter helper used by the purge appends its clause and arguments. With
            // no added arguments, null is passed to GetRecords.
            Users.AddUserFilterToQuery(strUserFilter, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, null, App.CurrentUserID, App.Prefs.App.MultiUserMultipleOwners, ref where, ref args);
            // The using block disposes the DataTable after the scan. A null or empty result leaves
            // the id list empty.
            using (DataTable records = App.DB.Events.GetRecords(where, args.Count > 0 ? args.ToArray() : null))
            {
                if (records != null && records.Rows.Count > 0)
                {
                    foreach (DataRow dr in records.Rows)
                    {
                        String strRecurrence = dr[Events.Fields.COL_RRULE] as String;
                        // The start time is converted from its stored long form because
                        // RecurringHelper works out the recurrence end from the rule together with
                        // the start.
                        DateTime dtStart = BaseTable.ToDateTime((long)dr[Events.Fields.COL_START_TIME_UTC]);
                        RecurringHelper helper = new RecurringHelper(strRecurrence, dtStart);
                        // The comparison is strict, so a series ending exactly at the cutoff is
                        // kept. For example, with a cutoff of local midnight on the chosen day, an
                        // end date one tick earlier qualifies.
                        if (helper.m_dtRecurrenceEndDate != DateTime.MaxValue && helper.m_dtRecurrenceEndDate < dtDate)
                            ids.Add((long)dr[Events.Fields.COL_ID]);
                    }
                }
            }
            return ids;
        }

        private void Events_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
        {
            // Names are compared exactly. Any other preference change is ignored by this handler.
            if (e.Name.Equals("showBirthdays"))
                OnShowBirthdaysChanged();
            if (e.Name.Equals("showAnnviersaries"))
                OnShowAnniverseriesChanged();
        }

        private void OnShowBirthdaysChanged()
        {
            // The work runs on a background task that is not awaited. Existing birthday internal
            // events are always removed, and they are added back only while BirthdaysShow is true,
            // so turning the option off leaves none.
            Task.Run(() =>
            {
                App.DB.DeleteAllContactBirthdayAnnviersaryInternalEvents(BaseTable.RecordType.Birthday);
                if (App.Prefs.Events.BirthdaysShow)
                    App.DB.AddBirthdaysToInternalEvents();
            });
        }

        private void OnShowAnniverseriesChanged()
        {
            // Same pattern as OnShowBirthdaysChanged, for anniversary internal events and the
            // AnniversariesShow preference.
            Task.Run(() =>
            {
                App.DB.DeleteAllContactBirthdayAnnviersaryInternalEvents(BaseTable.RecordType.Anniversary);
                if (App.Prefs.Events.AnniversariesShow)
                    App.DB.AddAnniversariesToInternalEvents();
            });
        }

        /// <summary>
        /// Typed text is passed to the VerifyNumber extension with 0 and long.MaxValue as the
        /// bounds before the box accepts it.
        /// </summary>
        private void TextBoxMaxEventsPerSlotDayView_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            ((System.Windows.Controls.TextBox)e.Source).VerifyNumber(e, 0, long.MaxValue);
        }

        private void ButtonBirthdayAlarm_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonBirthdayAlarm_Click()");
            // The picker's result is stored straight into the preference, and the display property
            // is then notified so its text is rebuilt.
            Prefs.Events.BirthdayReminder = ShowDayOfPicker(Prefs.Events.BirthdayReminder);
            OnPropertyChanged("BirthdayAlarmDisplay");
        }

        private void ButtonAnniversaryAlarm_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonAnniversaryAlarm_Click()");
            // Same flow as the birthday button, for AnniversaryReminder and its display text.
            Prefs.Events.AnniversaryReminder = ShowDayOfPicker(Prefs.Events.AnniversaryReminder);
            OnPropertyChanged("AnniversaryAlarmDisplay");
        }

        private long ShowDayOfPicker(long lCurrentValue)
        {
            // The dialog is set up for day-relative input only, with the start and end time parts
            // hidden and the current value preloaded.
            DialogDateTimePicker dlg = new DialogDateTimePicker();
            if (ParentWindow != null)
                dlg.Owner = ParentWindow;
            dlg.ShowEndTime = false;
            dlg.ShowStartTime = false;
            dlg.ShowDayRelative = true;
            dlg.DayRelativeTime = lCurrentValue;
            // The result starts as the current value, so that value is returned unchanged unless
            // the dialog's DayRelativeTime is taken.
            long lNewValue = lCurrentValue;

            if (dlg.ShowDialog() == false)
            {
                lNewValue = dlg.DayRelativeTime;
            }
            return lNewValue;
        }

        /// <summary>
        /// Build a display value for the day of Alarms.
        /// </summary>
        /// <param name="lValue">value in milleseconds before start.</param>
        /// <returns></returns>
        private String BuildRelativeAlarmDisplay(long lValue)
        {
            String strRes = null;
            String strPart1 = null;
            String strPart2 = null;
            long lDay = 0;
            long lHour = 0;
            long lMinute = 0;
            // The milliseconds are split into whole days, hours and minutes. For example,
            // 120,600,000 gives 2010 minutes, which is 33 hours and 30 minutes, then 1 day and 9
            // hours; the result is the DayBefore text plus the 09:30 time.
            lMinute = lValue / 60000;
            lHour = lMinute / 60;
            lMinute = lMinute % 60;
            lDay = lHour / 24;
            lHour = lHour % 24;

            // The split above is computed even for -1, but that value returns the "None" text and
            // never uses the parts.
            if (lValue == -1)
            {
                strRes = App.GetString("None");
            }
            else
            {
                // Offsets of 0 to 7 whole days map to their own resource strings. Larger offsets
                // show the "Other" text, but the time part is still appended.
                switch ((int)lDay)
                {
                    case 0:
                        strPart1 = App.GetString("DayOf");
                        break;
                    case 1:
                        strPart1 = App.GetString("DayBefore");
                        break;
                    case 2:
                        strPart1 = App.GetString("DayBefore2");
                        break;
                    case 3:
                        strPart1 = App.GetString("DayBefore3");
                        break;
                    case 4:
                        strPart1 = App.GetString("DayBefore4");
                        break;
                    case 5:
                        strPart1 = App.GetString("DayBefore5");
                        break;
                    case 6:
                        strPart1 = App.GetString("DayBefore6");
                        break;
                    case 7:
                        strPart1 = App.GetString("DayBefore7");
                        break;
                    default:
                        strPart1 = App.GetString("Other");
                        break;
                }

                DateTime dtNow = DateTime.Now;
                // The leftover hours and minutes are shown as a clock time on today's date through
                // DateTimeFormatter.Time, so they follow the app's time format.
                strPart2 = DateTimeFormatter.Time(new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, (Int32)lHour, (Int32)lMinute, 0, 0, DateTimeKind.Local));
                strRes = strPart1 + ", " + strPart2;
            }

            return strRes;
        }
        #endregion Events
    }
}
