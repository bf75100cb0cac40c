/*
 * Year picker that shows ten consecutive years on buttons, from three before YearFocus to six
 * after. Previous and next buttons move the whole page by ten. The control is its own DataContext,
 * so the captions and the range text bind to the YearNName and YearRangeText properties. Every
 * change of YearFocus raises PropertyChanged for all of them and re-highlights the current
 * calendar year. Clicking a year button raises YearSelected with the year that button shows.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaviRex.Controls
{
  /// <summary>
  /// Interaction logic for YearPicker.xaml
  /// </summary>
  public partial class YearPicker : UserControl, System.ComponentModel.INotifyPropertyChanged
  {
    private const string TAG = "YearPicker";

    private int _YearFocus = 0;

    /// <summary>
    /// The setter notifies and re-highlights on every assignment, even when the value is unchanged.
    /// </summary>
    public int YearFocus
    {
      get { return _YearFocus; }
      set { _YearFocus = value; OnYearFocusChanged(); }
    }

    /// <summary>
    /// The range goes from YearFocus-3 to YearFocus+6, which matches the years on the
    /// buttons. For focus 2020 the text covers 2017 to 2026, as do the buttons.
    /// </summary>
    public int YearMin
    {
      get
      {
        return YearFocus - 3;
      }
    }

    public int YearMax
    {
      get
      {
        return YearFocus + 6;
      }
    }

    public YearPicker()
    {
      // YearFocus is set before InitializeComponent, so the highlight call inside its setter finds
      // Year1 still null and does nothing. The explicit UpdateSelectedYear call, made after the
      // buttons exist and DataContext is set, applies the highlight.
      YearFocus = DateTime.Now.Year;

      InitializeComponent();
      DataContext = this;

      UpdateSelectedYear();
    }

    /// <summary>
    /// Caption N shows YearFocus minus 4 plus N, so Year1Name equals YearMin and Year10Name equals
    /// YearMax.
    /// </summary>
    public string Year1Name
    {
      get { return (YearFocus - 3).ToString(); }
    }

    public string Year2Name
    {
      get { return (YearFocus - 2).ToString(); }
    }

    public string Year3Name
    {
      get { return (YearFocus - 1).ToString(); }
    }

    public string Year4Name
    {
      get { return YearFocus.ToString(); }
    }

    public string Year5Name
    {
      get { return (YearFocus + 1).ToString(); }
    }

    public string Year6Name
    {
      get { return (YearFocus + 2).ToString(); }
    }

    public string Year7Name
    {
      get { return (YearFocus + 3).ToString(); }
    }

    public string Year8Name
    {
      get { return (YearFocus + 4).ToString(); }
    }

    public string Year9Name
    {
      get { return (YearFocus + 5).ToString(); }
    }

    public string Year10Name
    {
      get { return (YearFocus + 6).ToString(); }
    }

    public string YearRangeText
    {
      get
      {
        // Passes the YearRange key with both bounds to App.GetString; bindings re-read it whenever
        // YearFocus changes, because OnYearFocusChanged notifies it.
        return App.GetString("YearRange", YearMin.ToString(), YearMax.ToString());
      }
    }

    private void YearPrevious_Click(object sender, RoutedEventArgs e)
    {
      // Moves by a full page of ten: focus 2020, showing 2017 to 2026, becomes 2010, showing 2007
      // to 2016.
      YearFocus -= 10;
    }

    private void Year1_Click(object sender, RoutedEventArgs e)
    {
      OnYearSelected(1);
    }

    private void Year2_Click(object sender, RoutedEventArgs e)
    {
      OnYearSelected(2);
    }

    private void Year3_Click(object sender, RoutedEventArgs e)
    {
      OnYearSelected(3);
    }

    private void Year4_Click(object sender, RoutedEventArgs e)
    {
      OnYearSelected(4);
    }

    private void Year5_Click(object sender, RoutedEventArgs e)
    {
      OnYearSelected(5);
    }

    private void Year6_Click(object sender, RoutedEventArgs e)
    {
      OnYearSelected(6);
    }

    private void Year7_Click(object sender, RoutedEventArgs e)
    {
      OnYearSelected(7);
    }

    private void Year8_Click(object sender, RoutedEventArgs e)
    {
      OnYearSelected(8);
    }

    private void Year9_Click(object sender, RoutedEventArgs e)
    {
      OnYearSelected(9);
    }

    private void Year10_Click(object sender, RoutedEventArgs e)
    {
      OnYearSelected(10);
    }

    private void YearNext_Click(object sender, RoutedEventArgs e)
    {
      // Forward page move: focus 2020 becomes 2030, showing 2027 to 2036.
      YearFocus += 10;
    }

    /// <summary>
    /// Payload for YearSelected carrying the chosen year; it does not derive from EventArgs.
    /// </summary>
    public class YearSelectedArgs
    {
      public int Year;

      public YearSelectedArgs(int iYear)
      {
        Year = iYear;
      }
    }

    public delegate void YearSelectedHandler(object source, YearSelectedArgs e);

    public event YearSelectedHandler YearSelected;

    private void OnYearSelected(int iYear)
    {
      if (YearSelected != null)
      {
        // Maps button index 1 to 10 back to the year it shows. With focus 2020, index 1 gives 2016
        // + 1 = 2017 and index 10 gives 2026, matching Year1Name and Year10Name. Nothing is raised
        // without subscribers.
        YearSelected(this, new YearSelectedArgs((YearFocus-4) + iYear));
      }
    }

    private void OnYearFocusChanged()
    {
      // The captions, bounds and range text all derive from YearFocus and have no setters, so each
      // must be notified by name here.
      OnPropertyChanged("Year1Name");
      OnPropertyChanged("Year2Name");
      OnPropertyChanged("Year3Name");
      OnPropertyChanged("Year4Name");
      OnPropertyChanged("Year5Name");
      OnPropertyChanged("Year6Name");
      OnPropertyChanged("Year7Name");
      OnPropertyChanged("Year8Name");
      OnPropertyChanged("Year9Name");
      OnPropertyChanged("Year10Name");
      OnPropertyChanged("YearFocus");
      OnPropertyChanged("YearMin");
      OnPropertyChanged("YearMax");
      OnPropertyChanged("YearRangeText");
      UpdateSelectedYear();
    }

    /// <summary>
    /// Maps index 1 to 10 to the matching button from the XAML; any other index returns null.
    /// </summary>
    private Button GetYearButton(int iYearIndex)
    {
      Button buttonReturn = null;

      switch (iYearIndex)
      {
        case 1: buttonReturn = Year1; break;
        case 2: buttonReturn = Year2; break;
        case 3: buttonReturn = Year3; break;
        case 4: buttonReturn = Year4; break;
        case 5: buttonReturn = Year5; break;
        case 6: buttonReturn = Year6; break;
        case 7: buttonReturn = Year7; break;
        case 8: buttonReturn = Year8; break;
        case 9: buttonReturn = Year9; break;
        case 10: buttonReturn = Year10; break;
      }

      return buttonReturn;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string sProperty)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
      }
    }

    private void UpdateSelectedYear()
    {
      // Does nothing until the XAML buttons exist.
      if (Year1 != null)
      {
        // The highlight follows the clock at the time of the call, so it only moves when YearFocus
        // changes or the control is built.
        DateTime dtNow = DateTime.Now;
        Button buttonHighlight = null;
        Button buttonOther = null;

        if ((dtNow.Year >= YearMin) && (dtNow.Year <= YearMax))
        {
          // This index is relative to YearMin. For focus 2020 with now 2020, 2020-2017+1 gives 4,
          // which is the Year4 button. Values outside 1 to 10 return null and nothing is
          // highlighted.
          buttonHighlight = GetYearButton(dtNow.Year - YearMin + 1);
        }

        for (int iYearIndex = 1; iYearIndex <= 10; ++iYearIndex)
        {
          // Every index from 1 to 10 yields a button, so buttonOther is never null here. With no
          // highlight target, all ten buttons fall to the reset branch.
          buttonOther = GetYearButton(iYearIndex);

          if (buttonOther == buttonHighlight)
          {
            // FindResource throws if either brush key cannot be found from this control.
            buttonOther.Background = (SolidColorBrush)FindResource("CalendarColorTodayBrush");
            buttonOther.BorderBrush = (SolidColorBrush)FindResource("CalendarColorTodayBorderBrush");
          }
          else
          {
            buttonOther.Background = null;
            buttonOther.BorderBrush = Brushes.Transparent;
          }
        }
      }
    }
  }
}
