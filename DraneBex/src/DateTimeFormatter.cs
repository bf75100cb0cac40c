using System;
using System.Globalization;

namespace DraneBex
{
/// <summary>
/// Format date and time according to localization and device
/// </summary>
public class DateTimeFormatter
{
  /// <summary>
  /// Day in week and number
  /// </summary>
  public class WeekNumberInfo
  {
    public int WeekNumber = 0;
    public int DayInWeek = 0;
  }

  ////////// Static Variables //////////

  public static string DATE_FORMAT_MEDIUM_12 = null;
  public static string TIME_FORMAT = null;
  public static string AMPM_FORMAT = null;

  public const string DATETIME_FORMAT_CL = "yyyy-MM-dd HH:mm:ss";
  public const string DATE_FORMAT_CL = "yyyy-MM-dd";

  public static bool USES_AMPM = true;
  
  /// <summary>
  /// Initialize with Device settings
  /// </summary>
  public static void Initialize()
  {
    // http://msdn.microsoft.com/en-us/library/ms913844.aspx
    // http://msdn.microsoft.com/library/system.globalization.datetimeformatinfo.aspx

    DateTimeFormatInfo cf;

    cf = CultureInfo.CurrentCulture.DateTimeFormat;

    // Get proper medium format
    DATE_FORMAT_MEDIUM_12 = App.GetString("FormatMediumDate12");

    // The resource format is kept only when the culture's month-day pattern is the default "MMMM
    // d". For other cultures the pattern gets short month names plus ", yyyy", so "d MMMM" becomes
    // "d MMM, yyyy".
    if (!cf.MonthDayPattern.Equals("MMMM d"))
    {
      DATE_FORMAT_MEDIUM_12 = cf.MonthDayPattern;
      DATE_FORMAT_MEDIUM_12 = DATE_FORMAT_MEDIUM_12.Replace("MMMM", "MMM");
      DATE_FORMAT_MEDIUM_12 += ", yyyy";
    }

    // A "t" in the long time pattern marks a 12-hour culture.
    if (cf.LongTimePattern != null && cf.LongTimePattern.IndexOf("t") >= 0)
    {
      // Normal with AM/PM
      TIME_FORMAT = "h:mm";
      // Begins with a space, which Time removes with Substring(1). Because of this, Time writes
      // the marker directly after the minutes, as in 3:05pm.
      AMPM_FORMAT = " " + App.GetString("FormatAMPM");

      USES_AMPM = true;
    }
    else
    {
      // 24 Hour
      TIME_FORMAT = "H:mm";
      AMPM_FORMAT = null;

      USES_AMPM = false;
    }
  }

  /// <summary>
  /// Return Universal Datetime equivalent (MOX Format)
  /// </summary>
  /// <param name="dtValue">Date</param>
  /// <returns>UTC date string</returns>
  public static string DateTimeCL(DateTime dtValue)
  {
    return dtValue.ToString(DATETIME_FORMAT_CL);
  }

  /// <summary>
  /// Return date (without time) in MOX format
  /// </summary>
  /// <param name="dtValue">Date</param>
  /// <returns>UT date string</returns>
  public static string DateCL(DateTime dtValue)
  {
    return dtValue.ToString(DATE_FORMAT_CL);
  }

  ////////// Date and Time Output //////////

  /// <summary>
  /// Return medium date according to localized format
  /// </summary>
  /// <param name="dtValue">Date</param>
  /// <returns>Medium Date String</returns>
  public static string MediumDate(DateTime dtValue)
  {
    return dtValue.ToString(DATE_FORMAT_MEDIUM_12);
  }
  
  /// <summary>
  /// Return short date according to localized format
  /// </summary>
  /// <param name="dtValue">Date</param>
  /// <returns>Short Date String</returns>
  public static string ShortDate(DateTime dtValue)
  {
    return dtValue.ToString("d");
  }

  /// <summary>
  /// Return time according to localized format
  /// </summary>
  /// <param name="dtValue">Date</param>
  /// <returns>Time string</returns>
  public static string Time(DateTime dtValue)
  {
    // Initialize must run before this. While TIME_FORMAT is still null, ToString falls back to the
    // general date-time format.
    string sValue = dtValue.ToString(TIME_FORMAT);

    // Add AM/PM
    if (AMPM_FORMAT != null)
      sValue += dtValue.ToString(AMPM_FORMAT).ToLower().Substring(1);

    return sValue;
  }

  /// <summary>
  /// Return date and time in medium format
  /// </summary>
  /// <param name="dtValue">Date</param>
  /// <returns>Date and time string</returns>
  public static string MediumDateTime(DateTime dtValue)
  {
    return MediumDate(dtValue) + " " + Time(dtValue);
  }
  
  /// <summary>
  /// Return date and time in short format
  /// </summary>
  /// <param name="dtValue">Date</param>
  /// <returns>Date and time string</returns>
  public static string ShortDateTime(DateTime dtValue)
  {
    return ShortDate(dtValue) + " " + Time(dtValue);
  }


  ////////// Day Output //////////

  /// <summary>
  /// Get localized day of week name
  /// </summary>
  /// <param name="dayOfWeek">Day of week</param>
  /// <returns>Day of week name</returns>
  public static string DayOfWeekName(DayOfWeek dayOfWeek)
  {
    // Starts at a known Sunday and moves forward at most six days to reach the requested day, so
    // the name comes from the current culture.
    DateTime dt = new DateTime(2013, 9, 1); // September 1, 2013, Sunday
    
    while (dt.DayOfWeek != dayOfWeek)
      dt = dt.AddDays(1);
    
    return dt.ToString("dddd");
  }
  
  /// <summary>
  /// Get corresponding week number
  /// </summary>
  /// <param name="dtValue">Date</param>
  /// <param name="firstDayOfWeek">First day of week</param>
  /// <returns>Week number</returns>
  public static string WeekNumber(DateTime dtValue, DayOfWeek firstDayOfWeek)
  {
    WeekNumberInfo info = GetWeekNumber(dtValue, firstDayOfWeek);
    
    return "w" + info.WeekNumber.ToString();
  }

  /// <summary>
  /// Get week number info
  /// </summary>
  /// <param name="dtValue">Date</param>
  /// <param name="firstDayOfWeek">First day of week</param>
  /// <returns>Week number info</returns>
  public static WeekNumberInfo GetWeekNumber(DateTime dtValue, DayOfWeek firstDayOfWeek)
  {
    int iWeekNumber = 1;
    int iDayDiff = 0;
    int iYearDay = 0;
    int iDayInWeek = 0;
    DateTime dtYear = DateTime.Now;
    DateTime dt = DateTime.MinValue;
    bool bHadWholeWeek = false;
    
    iYearDay = dtValue.DayOfYear;
         
    dtYear = new DateTime(dtValue.Year, 1, 1);

    // If January 1 falls Sunday through Thursday, this year counts as having week 1. If it falls
    // on Friday or Saturday, the first days belong to the previous year's last week.
    if (dtYear.DayOfWeek <= DayOfWeek.Thursday)
    {
      iWeekNumber = 1;
      bHadWholeWeek = true;
    }
    else
    {
      iWeekNumber = 0;
    }

    // DayOfWeek compares as an integer with Sunday = 0. This compensates for the jump to the first
    // whole week below. For example, if January 1 is a Tuesday and the week starts on Sunday, the
    // first Sunday, January 6, starts week 2.
    if (dtYear.DayOfWeek > firstDayOfWeek)
      iWeekNumber++;
  
    // Find first day of week in year (may be part of last year)
    while (dtYear.DayOfWeek != firstDayOfWeek)
      dtYear = dtYear.AddDays(1);
  
    // Calculate weeks from there
    iDayDiff = iYearDay - dtYear.DayOfYear;

    // Dates before the first firstDayOfWeek of the year land here and are sorted out as week 0
    // below.
    if (iDayDiff < 0)
    {
      iWeekNumber = 0;
    }
    else
    {
      iWeekNumber += iDayDiff / 7;
    }
    
    // Gives a 1-based position from firstDayOfWeek. A negative difference such as -2 becomes 5,
    // then 6 after the increment.
    iDayInWeek = iDayDiff % 7;
    
    if (iDayInWeek < 0)
      iDayInWeek += 7;
      
    // So we go from 1 to 7
    iDayInWeek++;

    // What if this is the first week?
    if (iWeekNumber == 0)
    {
      if (bHadWholeWeek)
      {
        iWeekNumber = 1;
      }
      else
      {
        // The leading partial week is given the previous year's last week number: 52, or 53 when
        // the previous year's January 1 or December 31 falls on a Thursday.
        iWeekNumber = 52;
      
        // Deal with exceptions (2003 is 53, 2009 is 53)
        dt = new DateTime(dtValue.Year - 1, 1, 1);
        
        if (dt.DayOfWeek == DayOfWeek.Thursday)
          iWeekNumber = 53;

        dt = new DateTime(dtValue.Year - 1, 12, 31);
        
        if (dt.DayOfWeek == DayOfWeek.Thursday)
          iWeekNumber = 53;
      }
    }
    
    // Also handle case where we end at 53 (2008) where we should go to next year
    // Note: If it is a starting week, we will never have 53 as start of week,
    // only in middle of week
    if (iWeekNumber == 53)
    {
      // A week numbered 53 is renumbered 1 if the date one week later falls in week 2. In that
      // case the days belong to the next year's first week. This recursion ends because week 2 is
      // never 53.
      DateTime dtNext = new DateTime(dtValue.Ticks);

      dtNext = dtNext.AddDays(7);
      
      if (GetWeekNumber(dtNext, firstDayOfWeek).WeekNumber == 2)
        iWeekNumber = 1;
    }

    WeekNumberInfo info = new WeekNumberInfo();

    info.WeekNumber = iWeekNumber;
    info.DayInWeek = iDayInWeek;

    return info;
  }

  /// <summary>
  /// Get first day of week
  /// </summary>
  /// <returns>First day of week</returns>
  public static DayOfWeek FirstDayOfWeek
  {
    get
    {
      // Always Sunday, whatever the culture's setting.
      return DayOfWeek.Sunday;
    }
  }

  ////////// Relative Date Output //////////

  /// <summary>
  /// Get relative date output
  /// </summary>
  /// <param name="dtDate">Date</param>
  /// <param name="bIncludeTime">Include Time</param>
  /// <returns>Relative Date</returns>
  public static string GetRelativeDate(DateTime dtDate, bool bIncludeTime)
  {
    string sResult = null;
    DateTime dtNow = DateTime.Now;
    DateTime dtCur = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day);
    int iDiff = 0;
    
    // Truncate current date
    dtNow = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0);

    // Get days since
    iDiff = (int) (dtCur - dtNow).TotalDays;
    
    if (iDiff == 0)
    {
      sResult = App.GetString("Today");
      
      if (bIncludeTime)
        sResult += " " + Time(dtDate);
    }
    else if (iDiff == 1)
    {
      sResult = App.GetString("Tomorrow");
      
      if (bIncludeTime)
        sResult += " " + Time(dtDate);
    }
    else if (iDiff == -1)
    {
      sResult = App.GetString("Yesterday");

      if (bIncludeTime)
        sResult += " " + Time(dtDate);
    }
    else if (iDiff > 0 && iDiff < 7)
    {
      // Name of DoW
      sResult = DayOfWeekName(dtDate.DayOfWeek);
      
      if (bIncludeTime)
        sResult += " " + Time(dtDate);
    }
    else
    {
      if (bIncludeTime)
        sResult = MediumDateTime(dtDate);
      else
        sResult = MediumDate(dtDate);
    }
    
    return sResult;
  }

  ////////// CL Parsing Methods //////////
  /// <summary>
  /// Parse date from CL format
  /// </summary>
  /// <param name="sValue">Date</param>
  /// <returns>Date time object</returns>
  public static DateTime ParseDateCL(string sValue)
  {
    return DateTime.ParseExact(sValue, DATE_FORMAT_CL, CultureInfo.InvariantCulture);
  }

  /// <summary>
  /// Parse date and time from CL
  /// </summary>
  /// <param name="sValue">Date</param>
  /// <returns>Date time object</returns>
  public static DateTime ParseDateTimeCL(string sValue)
  {
    return DateTime.ParseExact(sValue, DATETIME_FORMAT_CL, CultureInfo.InvariantCulture);
  }

  /// <summary>
  /// Get duration
  /// </summary>
  /// <param name="iMinutes">Minutes</param>
  /// <returns>Duration of string</returns>
  public static string GetDuration(int iMinutes)
  {
    string sResult = null;
    
    switch (iMinutes)
    {
      case 0:
        sResult = App.GetString("Time0Minutes");
        break;
      case 5:
        sResult = App.GetString("Time5Minutes");
        break;
      case 10:
        sResult = App.GetString("Time10Minutes");
        break;
      case 15:
        sResult = App.GetString("Time15Minutes");
        break;
      case 20:
        sResult = App.GetString("Time20Minutes");
        break;
      case 30:
        sResult = App.GetString("Time30Minutes");
        break;
      case 45:
        sResult = App.GetString("Time45Minutes");
        break;
      case 60:
        sResult = App.GetString("Time1Hour");
        break;
      case 120:
        sResult = App.GetString("Time2Hour");
        break;
      case 180:
        sResult = App.GetString("Time3Hour");
        break;
      case 720:
        sResult = App.GetString("Time12Hour");
        break;
      case 1440:
        sResult = App.GetString("Days1");
        break;
      case 2880:
        sResult = App.GetString("Days2");
        break;
      case 10080:
        sResult = App.GetString("Time1Week");
        break;
      default:
        // Check if part of a week
        if (iMinutes % 10080 == 0)
        {
          sResult = App.GetString("TimeXWeeks", (iMinutes / 10080).ToString());
        }
        // Check if part of a day
        else if (iMinutes % 1440 == 0)
        {
          sResult = App.GetString("TimeXDays", (iMinutes / 1440).ToString());
        }
        // Check if hours
        else if (iMinutes % 60 == 0)
        {
          sResult = App.GetString("TimeXHours", (iMinutes / 60).ToString());
        }
        else if (iMinutes >= 0)
        {
          sResult = App.GetString("TimeXMinutes", iMinutes.ToString());
        }
        break;
    }
    
    return sResult;
  }
  
  /// <summary>
  /// Get duration days
  /// </summary>
  /// <param name="iDays">Days</param>
  /// <returns>Duration in days</returns>
  public static string GetDurationDays(int iDays)
  {
    string sResult = null;
    
    switch (iDays)
    {
      case 1:
        sResult = App.GetString("Days1");
        break;
      case 2:
        sResult = App.GetString("Days2");
        break;
      case 3:
        sResult = App.GetString("Days3");
        break;
      case 4:
        sResult = App.GetString("Days4");
        break;
      case 5:
        sResult = App.GetString("Days5");
        break;
      case 6:
        sResult = App.GetString("Days6");
        break;
      case 7:
        sResult = App.GetString("Days7");
        break;
      case 10:
        sResult = App.GetString("Days10");
        break;
      case 30:
        sResult = App.GetString("Days30");
        break;
      case 90:
        sResult = App.GetString("Days90");
        break;
      default:
        sResult = App.GetString("TimeXDays", iDays.ToString());
        break;
    }
    
    return sResult;
  }

  ////////// ISO8601 Conversion Methods //////////
  /// <summary>
  /// Convert ISO8601 duration to milliseconds
  /// </summary>
  /// <param name="sDuration">Duration</param>
  /// <returns>Total milliseconds</returns>
  public static long ConvertISO8601Duration(string sDuration)
  {
    // Returns milliseconds and assumes fixed lengths: a month is 30 days and a year is 365.25
    // days. For example, P1Y2M becomes (31557600 + 5184000) * 1000 ms.
    long lValue = 0;
    int iLength = 0;
    int i = 0;
    char cTok = '\0';
    bool bDate = false;
    bool bTime = false;

    string sArg = "";

    double iYear = 0;
    double iMonth = 0;
    double iDay = 0;
    double iHour = 0;
    double iMinute = 0;
    double iSecond = 0;

    iLength = sDuration.Length;

    for (i = 0; i < iLength; i++)
    {
      cTok = sDuration[i];

      // "M" means months before "T" and minutes after it. Once T is seen, a later P or T is
      // treated as an unknown letter, and its pending digits are dropped.
      if ((cTok == 'P') && (bDate == false))
      {
        bDate = true;
        bTime = false;

        sArg = "";
      }
      else if ((cTok == 'T') && (bTime == false))
      {
        bTime = true;
        bDate = false;

        sArg = "";
      }
      else if (Utility.isNumber(cTok) || cTok == '.' || cTok == '-')
      {
        sArg += cTok.ToString();
      }
      else if (bDate)
      {
        switch (cTok)
        {
          case 'Y':
            // Fractional text such as "1.5" is parsed as a number, so decimal parts are kept.
            Double.TryParse(sArg, NumberStyles.Float, CultureInfo.InvariantCulture, out iYear);
            break;
          case 'M':
            Double.TryParse(sArg, NumberStyles.Float, CultureInfo.InvariantCulture, out iMonth);
            break;
          case 'D':
            Double.TryParse(sArg, NumberStyles.Float, CultureInfo.InvariantCulture, out iDay);
            break;
          case 'S':
            Double.TryParse(sArg, NumberStyles.Float, CultureInfo.InvariantCulture, out iSecond);
            break;
        }

        sArg = "";
      }
      else if (bTime)
      {
        switch (cTok)
        {
          case 'H':
            Double.TryParse(sArg, NumberStyles.Float, CultureInfo.InvariantCulture, out iHour);
            break;
          case 'M': // Minute, not Month
            Double.TryParse(sArg, NumberStyles.Float, CultureInfo.InvariantCulture, out iMinute);
            break;
          case 'S':
            Double.TryParse(sArg, NumberStyles.Float, CultureInfo.InvariantCulture, out iSecond);
            break;
        }
        
        sArg = "";
      }
    }

    // Find Days
    double dValue = (iDay * 60 * 60 * 24) + (iHour * 60 * 60) + (iMinute * 60) + iSecond;

    // Find Months (some assumptions)
    if (iMonth != 0)
      dValue += iMonth * 30 * 60 * 60 * 24;

    // Find Years (some assumptions)
    if (iYear != 0)
      dValue += iYear * 365.25 * 60 * 60 * 24;

    // Convert to milliseconds
    lValue = (long) Math.Round(dValue * 1000);
    
    return lValue;
  }
}
}
