/*
 * Runs the deal edit page, tying the record's openDate, estCloseDate and actualCloseDate fields to
 * quick-option bars and giving the base page the controls it needs through the property overrides.
 * Each bar lists items whose Value is a StartDateOption cast to long. Setting a value property
 * raises a change notice and writes the date worked out by GetDateFromStartDateOption into the
 * field. After a record loads, each value is found again by matching the stored date against every
 * item's date, or set to -1 when nothing matches. The open and estimated close handlers move the
 * other date, when it is set, so the open date does not fall after the estimated close.
 */
using QuaviRex.Controls;
using static QuaviRex.Controls.QuickOptionsHorizontalBar;
using QuaviRex.Database;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Pages.DealPages
{
  public partial class DealEditPage2020 : DealEditPage
  {
    new private const string TAG = "DealEditPage2020";
    /// <summary>
    /// Relative page address, handed to the base page through SelfUri.
    /// </summary>
    public static readonly Uri NAVIGATE_URI = new Uri("/Pages/DealPages/DealEditPage2020.xaml", UriKind.Relative);
    protected override Uri SelfUri
    {
      get
      {
        return NAVIGATE_URI;
      }
    }
    protected override SaveCancelMoreControl SaveCancelMore
    {
      get
      {
        return SaveCancelMoreControl;
      }
    }
    protected override Control FocusInitial
    {
      get
      {
        return TextBoxSubject;
      }
    }
    protected override TextBox TemplateNameControl
    {
      get
      {
        return TextBoxTemplate;
      }
    }
    protected override TextBox NoteFieldControl
    {
      get
      {
        return TextBoxNote;
      }
    }
    protected override RichTextBox RichNoteFieldControl
    {
      get
      {
        return RichTextBoxNote;
      }
    }
    protected override HtmlEditControls RichNoteFieldEditControl
    {
      get
      {
        return RichTextBoxEditControls;
      }
    }
    public static Size DefaultSize
    {
      get
      {
        return new Size(800, 0);
      }
    }

    /// <summary>
    /// Item lists are built lazily by their getters; the long values hold a StartDateOption as
    /// long, or -1 when no item is selected.
    /// </summary>
    ObservableCollection<QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem> _OpenDateQuickOptionItems;
    ObservableCollection<QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem> _EstimatedCloseDateQuickOptionItems;
    ObservableCollection<QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem> _ActualCloseDateQuickOptionItems;
    long _OpenDateQuickOptionValue = -1;
    long _EstimatedCloseDateQuickOptionValue = -1;
    long _ActualCloseDateQuickOptionValue = -1;

    public DealEditPage2020()
    {
      InitializeComponent();

      // Tells the base page which kind of record this page edits; set after InitializeComponent
      // has created the controls.
      PageRecordType = BaseTable.RecordType.Deal;
    }

    protected override void OnRecordLoaded()
    {
      base.OnRecordLoaded();

      // Each date's quick option is derived from the loaded record here. The estimated close
      // option is also re-derived when the open date handler moves that date.
      InitializeOpenDateQuickOptionValue();
      InitializeEstimatedCloseDateQuickOptionValue();
      InitializeActualCloseDateQuickOptionValue();
    }

    /// <summary>
    /// Members are numbered from 0 up, so the -1 "no selection" value never equals an option.
    /// </summary>
    enum StartDateOption : long
    {
      Today,
      Tomorrow,
      Monday,
      Tuesday,
      Wednesday,
      Thursday,
      Friday,
      Week1,
      Week2,
      Month1,
      Month2
    }

    /// <summary>
    /// Every result is a calendar day at 12:00 UTC, taken from the local date. Weekday options
    /// search forward from tomorrow, so they land 1 to 7 days ahead and never on today. For
    /// example, on a Monday, the Monday option gives the Monday 7 days later.
    /// </summary>
    DateTime GetDateFromStartDateOption(StartDateOption option)
    {
      var date = DateTime.MinValue;
      var today = DateTime.Today;
      var tomorrow = DateTime.MinValue;
      // initialize utc date to 12th hour
      today = new DateTime(today.Year, today.Month, today.Day, 12, 0, 0, 0, DateTimeKind.Utc);
      tomorrow = today.AddDays(1);

      switch (option)
      {
        case StartDateOption.Today:
          date = today;
          break;

        case StartDateOption.Tomorrow:
          date = tomorrow;
          break;

        case StartDateOption.Monday:
        case StartDateOption.Tuesday:
        case StartDateOption.Wednesday:
        case StartDateOption.Thursday:
        case StartDateOption.Friday:
        // The default case shares the weekday search; a value not named in the inner switch keeps
        // Monday as its target.
        default:
        {
          var desired_day_of_week = DayOfWeek.Monday;
          switch (option)
          {
            case StartDateOption.Monday:
              desired_day_of_week = DayOfWeek.Monday;
              break;
            case StartDateOption.Tuesday:
              desired_day_of_week = DayOfWeek.Tuesday;
              break;
            case StartDateOption.Wednesday:
              desired_day_of_week = DayOfWeek.Wednesday;
              break;
            case StartDateOption.Thursday:
              desired_day_of_week = DayOfWeek.Thursday;
              break;
            case StartDateOption.Friday:
              desired_day_of_week = DayOfWeek.Friday;
              break;
          }

          date = tomorrow;
          // Ends within seven steps, because one of any seven days in a row matches the target
          // weekday.
          for (; date.DayOfWeek != desired_day_of_week; date = date.AddDays(1))
          {
          }
        }
        break;

        case StartDateOption.Week1:
          date = today.AddDays(7);
          break;

        case StartDateOption.Week2:
          date = today.AddDays(14);
          break;

        case StartDateOption.Month1:
          // AddMonths moves the day back to the month's last day when needed. For example, Jan 31
          // plus one month gives the last day of February.
          date = today.AddMonths(1);
          break;

        case StartDateOption.Month2:
          date = today.AddMonths(2);
          break;
      }

      return date;
    }

    public ObservableCollection<QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem> OpenDateQuickOptionItems
    {
      get
      {
        // Built once and then reused. Order matters to the Initialize methods, where the first
        // match wins. If tomorrow is a Tuesday, both Tomorrow and Tuesday give the same date, and
        // Tomorrow is chosen.
        if (_OpenDateQuickOptionItems == null)
        {
          _OpenDateQuickOptionItems = new ObservableCollection<QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem>();

          _OpenDateQuickOptionItems.Add(new QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem(App.GetString("TodayWithShortcut"), (long)StartDateOption.Today));
          _OpenDateQuickOptionItems.Add(new QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem(App.GetString("TomorrowWithShortcut"), (long)StartDateOption.Tomorrow));

          _OpenDateQuickOptionItems.Add(new QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Monday), (long)StartDateOption.Monday));
          _OpenDateQuickOptionItems.Add(new QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Tuesday), (long)StartDateOption.Tuesday));
          _OpenDateQuickOptionItems.Add(new QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Wednesday), (long)StartDateOption.Wednesday));
          _OpenDateQuickOptionItems.Add(new QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Thursday), (long)StartDateOption.Thursday));
          _OpenDateQuickOptionItems.Add(new QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Friday), (long)StartDateOption.Friday));
        }

        return _OpenDateQuickOptionItems;
      }
    }

    public long OpenDateQuickOptionValue
    {
      get
      {
        return _OpenDateQuickOptionValue;
      }
      set
      {
        // The handler runs only on a real change, so choosing the selected item again writes
        // nothing.
        if (_OpenDateQuickOptionValue != value)
        {
          _OpenDateQuickOptionValue = value;
          OnPropertyChanged("OpenDateQuickOptionValue");
          OnOpenDateQuickOptionValueChanged();
        }
      }
    }

    private void InitializeOpenDateQuickOptionValue()
    {
      bool found_value = false;

      // A match needs exact tick equality with the computed noon value, so a stored date with any
      // other time of day matches no item.
      var open_date = BaseTable.ToDateTime(GetFieldLong("openDate", 0));

      foreach (var option in OpenDateQuickOptionItems)
      { 
        var opt = (StartDateOption)option.Value;
        if (open_date.Equals(GetDateFromStartDateOption(opt)))
        {
          // Goes through the setter, so when the value changes the handler also runs and writes
          // openDate again, with the estCloseDate check.
          OpenDateQuickOptionValue = (long)opt;
          found_value = true;
          break;
        }
      }

      // if not initialized, set to -1 for null
      if (!found_value)
      {
        // Sets the backing field directly so no handler runs and no date is written; the notice
        // still lets the bound bar clear its selection.
        _OpenDateQuickOptionValue = -1;
        OnPropertyChanged("OpenDateQuickOptionValue");
      }
    }

    /// <summary>
    /// The estimated close is moved first and openDate is written last. A nested estimated close
    /// handler, started by the re-derive, therefore still reads the old openDate.
    /// </summary>
    private void OnOpenDateQuickOptionValueChanged()
    {
      var date = GetDateFromStartDateOption((StartDateOption)OpenDateQuickOptionValue);

      DateTime open_date = BaseTable.ToDateTime(GetFieldLong("openDate", 0));
      DateTime est_close_date = BaseTable.ToDateTime(GetFieldLong("estCloseDate", 0));

      // validate that estCloseDate is not before open_date
      // if it was then we move it to the new value
      if (est_close_date != DateTime.MinValue && est_close_date != BaseTable.DateNotSet && est_close_date < date)
      {
        // Turns the chosen date back into the long form that the field stores.
        SetFieldLong("estCloseDate", BaseTable.ToDateTime(date, true));
        InitializeEstimatedCloseDateQuickOptionValue();
      }

      SetFieldLong("openDate", BaseTable.ToDateTime(date, true));
    }

    public ObservableCollection<QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem> EstimatedCloseDateQuickOptionItems
    {
      get
      {
        if (_EstimatedCloseDateQuickOptionItems == null)
        {
          _EstimatedCloseDateQuickOptionItems = new ObservableCollection<QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem>();

          _EstimatedCloseDateQuickOptionItems.Add(new QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem(App.GetString("TodayWithShortcut"), (long)StartDateOption.Today));
          _EstimatedCloseDateQuickOptionItems.Add(new QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem(App.GetString("TomorrowWithShortcut"), (long)StartDateOption.Tomorrow));

          // The labels come from the formatter's one-week and one-month duration texts; the values
          // pick Week1 and Month1, 7 days and one month after today.
          _EstimatedCloseDateQuickOptionItems.Add(new QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.GetDurationWeeks(1), (long)StartDateOption.Week1));
          _EstimatedCloseDateQuickOptionItems.Add(new QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.GetDurationMonths(1), (long)StartDateOption.Month1));
        }

        return _EstimatedCloseDateQuickOptionItems;
      }
    }

    public long EstimatedCloseDateQuickOptionValue
    {
      get
      {
        return _EstimatedCloseDateQuickOptionValue;
      }
      set
      {
        if (_EstimatedCloseDateQuickOptionValue != value)
        {
          _EstimatedCloseDateQuickOptionValue = value;
          OnPropertyChanged("EstimatedCloseDateQuickOptionValue");
          OnEstimatedCloseDateQuickOptionValueChanged();
        }
      }
    }

    private void InitializeEstimatedCloseDateQuickOptionValue()
    {
      bool found_value = false;

      // The value read here is estCloseDate, despite the variable's name.
      var open_date = BaseTable.ToDateTime(GetFieldLong("estCloseDate", 0));

      foreach (var option in EstimatedCloseDateQuickOptionItems)
      { 
        var opt = (StartDateOption)option.Value;
        if (open_date.Equals(GetDateFromStartDateOption(opt)))
        {
          // Goes through the setter, so the estimated close handler runs and may move openDate as
          // well.
          EstimatedCloseDateQuickOptionValue = (long)opt;
          found_value = true;
          break;
        }
      }

      // if not initialized, set to -1 for null
      if (!found_value)
      {
        // Bypasses the setter so that clearing the selection does not change estCloseDate.
        _EstimatedCloseDateQuickOptionValue = -1;
        OnPropertyChanged("EstimatedCloseDateQuickOptionValue");
      }
    }

    private void OnEstimatedCloseDateQuickOptionValueChanged()
    {
      var date = GetDateFromStartDateOption((StartDateOption)EstimatedCloseDateQuickOptionValue);

      DateTime open_date = BaseTable.ToDateTime(GetFieldLong("openDate", 0));
      DateTime est_close_date = BaseTable.ToDateTime(GetFieldLong("estCloseDate", 0));

      // validate that open_date is not after the new estCloseDate
      // if it was then we move it to the new value
      if (open_date != DateTime.MinValue && open_date != BaseTable.DateNotSet && open_date > date)
      {
        SetFieldLong("openDate", BaseTable.ToDateTime(date, true));
        InitializeOpenDateQuickOptionValue();
      }

      SetFieldLong("estCloseDate", BaseTable.ToDateTime(date, true));
    }

    public ObservableCollection<QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem> ActualCloseDateQuickOptionItems
    {
      get
      {
        if (_ActualCloseDateQuickOptionItems == null)
        {
          _ActualCloseDateQuickOptionItems = new ObservableCollection<QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem>();

          // Today is the only option here, so a loaded actualCloseDate matches only when it equals
          // today's noon value.
          _ActualCloseDateQuickOptionItems.Add(new QuaviRex.Controls.QuickOptionsHorizontalBar.QuickOptionItem(App.GetString("TodayWithShortcut"), (long)StartDateOption.Today));
        }

        return _ActualCloseDateQuickOptionItems;
      }
    }

    public long ActualCloseDateQuickOptionValue
    {
      get
      {
        return _ActualCloseDateQuickOptionValue;
      }
      set
      {
        if (_ActualCloseDateQuickOptionValue != value)
        {
          _ActualCloseDateQuickOptionValue = value;
          OnPropertyChanged("ActualCloseDateQuickOptionValue");
          OnActualCloseDateQuickOptionValueChanged();
        }
      }
    }

    private void InitializeActualCloseDateQuickOptionValue()
    {
      bool found_value = false;

      var open_date = BaseTable.ToDateTime(GetFieldLong("actualCloseDate", 0));

      foreach (var option in ActualCloseDateQuickOptionItems)
      { 
        var opt = (StartDateOption)option.Value;
        if (open_date.Equals(GetDateFromStartDateOption(opt)))
        {
          ActualCloseDateQuickOptionValue = (long)opt;
          found_value = true;
          break;
        }
      }

      // if not initialized, set to -1 for null
      if (!found_value)
      {
        _ActualCloseDateQuickOptionValue = -1;
        OnPropertyChanged("ActualCloseDateQuickOptionValue");
      }
    }

    /// <summary>
    /// Writes actualCloseDate with no check against the open or estimated close dates.
    /// </summary>
    private void OnActualCloseDateQuickOptionValueChanged()
    {
      var date = GetDateFromStartDateOption((StartDateOption)ActualCloseDateQuickOptionValue);

      SetFieldLong("actualCloseDate", BaseTable.ToDateTime(date, true));
    }

    protected override void OnLoaded()
    {
      base.OnLoaded();

      // Without autocomplete, the subject box's autocomplete items are left as they are.
      if (Prefs.General.UseAutocomplete)
      {
        TextBoxSubject.AutoCompleteItemsDelimited = Prefs.Deals.MRUSubject;
      }
    }
  }
}
