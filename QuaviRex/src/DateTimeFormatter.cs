/*
 * Turns DateTime values into display strings and back, and builds the wording for event dates,
 * time ranges and durations. Initialize fills the shared static format fields from the current
 * culture and resources, and UpdateFormats later resets the time formats from the hour-format
 * preference. MediumDate, Time and the range methods read those fields, so they need one of these
 * calls first. The relative and range methods compare a start date with today and tomorrow from
 * the system clock, then join App.GetString words, medium dates, times and Duration text.
 * GetWeekNumber counts weeks from a chosen first weekday and feeds GetRelativeDate, while
 * ConvertISO8601Duration turns a duration string into milliseconds.
 */
using System;
using System.Globalization;

namespace QuaviRex {
    public class DateTimeFormatter {

        /// <summary>
        /// Passed to Log.d so the start and end messages of UpdateFormats carry this class's tag.
        /// </summary>
        private const string TAG = "DateTimeFormatter";

		//-----------------------------------------------------------------“
		// Constants

		public const string DATETIME_FORMAT_CL = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// The CL patterns do not depend on the culture; the DateCL, TimeCL and DateTimeCL
        /// formatters and the ParseXxxCL methods share them.
        /// </summary>
        public const string DATE_FORMAT_CL = "yyyy-MM-dd";
        public const string TIME_FORMAT_CL = "HH:mm:ss";
        /// <summary>
        /// Used in place of the medium patterns by MediumDate, LongDate and both parsers whenever
        /// USE_ISO_DATE is true.
        /// </summary>
        public const string DATE_FORMAT_ISO = "yyyy-MM-dd";

		//-----------------------------------------------------------------“
		// Variables

		public static string DATE_FORMAT_MEDIUM_12 = null;
        /// <summary>
        /// These stay null until Initialize runs. TIME_FORMAT is either "h:mm" or "H:mm",
        /// TIME_NO_MINUTES_FORMAT is always derived from it, and AMPM_FORMAT is null exactly when a
        /// 24-hour clock is in use.
        /// </summary>
        public static string TIME_FORMAT = null;
        public static string TIME_NO_MINUTES_FORMAT = null;
        public static string AMPM_FORMAT = null;
        public static string DATE_FORMAT_MEDIUM_NO_ABBREVIATION = null;
        /// <summary>
        /// Initialize sets this from the culture's long time pattern; UpdateFormats does not change
        /// it.
        /// </summary>
        public static bool USES_AMPM = true;
        /// <summary>
        /// Nothing in this class sets this flag; when true, medium and long dates print as
        /// yyyy-MM-dd.
        /// </summary>
        public static bool USE_ISO_DATE = false;

		//-----------------------------------------------------------------“
		// Public Methods

		public static void Initialize() {
            // Every default below comes from the current thread's culture, so a culture change
            // needs another Initialize call to take effect.
            DateTimeFormatInfo myDTFI = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat;

            // Without a running System.Windows Application, App.GetString is not called and a
            // built-in pattern is used instead.
            if (System.Windows.Application.Current != null) {
                DATE_FORMAT_MEDIUM_12 = App.GetString("FormatMediumDate12");
            } else {
                DATE_FORMAT_MEDIUM_12 = "MMM d, yyyy";
            }

            // Any culture whose month-day pattern is not "MMMM d" replaces the resource pattern.
            // For example, "d MMMM" becomes "d MMM" and then "d MMM, yyyy".
            if (!myDTFI.MonthDayPattern.Equals("MMMM d")) {
				DATE_FORMAT_MEDIUM_12 = myDTFI.MonthDayPattern;
				DATE_FORMAT_MEDIUM_12 = DATE_FORMAT_MEDIUM_12.Replace("MMMM", "MMM");
				DATE_FORMAT_MEDIUM_12 += ", yyyy";
			}
			DATE_FORMAT_MEDIUM_NO_ABBREVIATION = DATE_FORMAT_MEDIUM_12;
			// The long form only widens abbreviated months. "MMM d, yyyy" becomes "MMMM d, yyyy";
			// a pattern that already holds "MMMM" is kept, which stops "MMMMM" from appearing.
			if (!DATE_FORMAT_MEDIUM_NO_ABBREVIATION.Contains("MMMM")) {
				DATE_FORMAT_MEDIUM_NO_ABBREVIATION =
						DATE_FORMAT_MEDIUM_NO_ABBREVIATION.Replace("MMM", "MMMM");
			}

			// A 't' in the long time pattern marks a 12-hour culture. For example, "h:mm:ss tt"
			// selects "h:mm" plus an AM/PM suffix, while "HH:mm:ss" selects "H:mm" and no suffix.
			if (myDTFI.LongTimePattern != null && myDTFI.LongTimePattern.IndexOf("t") >= 0) {
				TIME_FORMAT = "h:mm";
                if (System.Windows.Application.Current != null) {
                    AMPM_FORMAT = " " + App.GetString("FormatAMPM");
                } else {
                    // The leading space keeps the two-character string a custom format; Time later
                    // strips that first character from the result.
                    AMPM_FORMAT = " t";
                }
				USES_AMPM = true;
			} else {
				TIME_FORMAT = "H:mm";
				AMPM_FORMAT = null;
				USES_AMPM = false;
			}
            // This must follow the TIME_FORMAT assignment, because the no-minutes format is
            // derived from it.
            UpdateTimeNoMinutesFormat();
        }

        public static void UpdateFormats() {
            Log.d(TAG, "UpdateFormats() START");
            // The user's hour-format preference overrides the culture detection made by
            // Initialize. The date patterns keep the values Initialize set.
            if (App.Prefs.Events.HourFormatOptions == QuaviRex.Prefs.EventsPrefs.HourFormatOption.Use12Hour) {
                TIME_FORMAT = "h:mm";
                AMPM_FORMAT = " " + App.GetString("FormatAMPM");
            } else {
                TIME_FORMAT = "H:mm";
                AMPM_FORMAT = null;
            }
            UpdateTimeNoMinutesFormat();
            Log.d(TAG, "UpdateFormats() END");
        }

        private static void UpdateTimeNoMinutesFormat()
        {
            // Removing ":mm" leaves a single letter, such as "h:mm" becoming "h". A lone letter
            // would be read as a standard format specifier, so a '%' is added to force the custom
            // meaning and give "%h".
            TIME_NO_MINUTES_FORMAT = TIME_FORMAT;
            TIME_NO_MINUTES_FORMAT = TIME_NO_MINUTES_FORMAT.Replace(":mm", "");
            if (TIME_NO_MINUTES_FORMAT.Length == 1)
            {
                TIME_NO_MINUTES_FORMAT = "%" + TIME_NO_MINUTES_FORMAT;
            }
        }


		/// <summary>
		/// These use the fixed CL patterns and ignore the shared, culture-derived fields.
		/// </summary>
		public static string DateTimeCL(DateTime dtValue) {
			return dtValue.ToString(DATETIME_FORMAT_CL);
		}
		public static string DateCL(DateTime dtValue) {
			return dtValue.ToString(DATE_FORMAT_CL);
		}
		public static string TimeCL(DateTime dtValue) {
			return dtValue.ToString(TIME_FORMAT_CL);
		}

		/// <summary>
		/// Uses the abbreviated-month pattern from Initialize unless USE_ISO_DATE is set.
		/// </summary>
		public static string MediumDate(DateTime dtValue) {
			if(USE_ISO_DATE) {
				return dtValue.ToString(DATE_FORMAT_ISO);
			}
			return dtValue.ToString(DATE_FORMAT_MEDIUM_12);
		}
		/// <summary>
		/// Same as MediumDate but with full month names, for example "MMMM d, yyyy".
		/// </summary>
		public static string LongDate(DateTime dtValue) {
			if (USE_ISO_DATE) {
				return dtValue.ToString(DATE_FORMAT_ISO);
			}
			return dtValue.ToString(DATE_FORMAT_MEDIUM_NO_ABBREVIATION);
		}
		/// <summary>
		/// Tries three parsers in order. First the medium pattern under the invariant culture, then
		/// the ISO pattern only when USE_ISO_DATE is set, and last a free parse with the current
		/// culture. AssumeUniversal reads the text as UTC, and the value returned is converted to
		/// local time.
		/// </summary>
		public static DateTime MediumDate(string sValue) {
			// DateTime.MinValue is what callers get when every parse attempt fails.
			DateTime dtValue = DateTime.MinValue;
			bool bOK = false;
			bOK = DateTime.TryParseExact(sValue, DATE_FORMAT_MEDIUM_12, CultureInfo.InvariantCulture,
					DateTimeStyles.AssumeUniversal, out dtValue);
			if(!bOK && USE_ISO_DATE) {
				// If this format failed, let's try the OTHER format
				bOK = DateTime.TryParseExact(sValue, DATE_FORMAT_ISO, CultureInfo.InvariantCulture, 
						DateTimeStyles.AssumeUniversal, out dtValue);
			}
			// On failure TryParse sets dtValue to DateTime.MinValue, so a value from an earlier
			// attempt never leaks through.
			if(!bOK) {
				// If this format failed, let's try the host format
				DateTime.TryParse(sValue, out dtValue);
			}
			return dtValue;
		}

		public static string ShortDate(DateTime dtValue) {
			// "d" is the culture's standard short date pattern, not a day-of-month specifier,
			// because it is a single character.
			return dtValue.ToString("d");
		}

		public static string Time(DateTime dtValue) {
			// The suffix is formatted separately, lowercased and trimmed of its first character.
			// With AMPM_FORMAT " t" at 15:05, the time gives "3:05", the suffix gives " P", then "
			// p", then "p", so the result is "3:05p".
			string sTime = dtValue.ToString(TIME_FORMAT);
			if(AMPM_FORMAT != null) {
				sTime += dtValue.ToString(AMPM_FORMAT).ToLower().Substring(1);
            }
            return sTime;
        }
        public static string TimeNoMinutesIfZero(DateTime dtValue)
        {
            // Only the minute is checked, so seconds never stop the shortened form.
            if (dtValue.Minute > 0)
            {
                return Time(dtValue);
            }
			// On the hour this gives, for example, "3" plus "p" with a 12-hour clock, or "15" with
			// "%H".
			string sTime = dtValue.ToString(TIME_NO_MINUTES_FORMAT);
			if (AMPM_FORMAT != null) {
				sTime += dtValue.ToString(AMPM_FORMAT).ToLower().Substring(1);
			}
			return sTime;
        }

		public static string MediumDateTime(DateTime dtValue) {
			// The date part honours USE_ISO_DATE through MediumDate, and the time part honours the
			// 12/24-hour choice through Time.
			return MediumDate(dtValue) + " " + Time(dtValue);
		}
		public static DateTime MediumDateTime(string sValue) {
			DateTime dtValue = DateTime.MinValue;
			// Date and time are parsed as one exact pattern joined by a single space, matching the
			// layout that MediumDateTime(DateTime) produces.
			string sFormat = DATE_FORMAT_MEDIUM_12 + " " + TIME_FORMAT;
			if (USE_ISO_DATE) {
				sFormat = DATE_FORMAT_ISO + " " + TIME_FORMAT;
			}
			if (!DateTime.TryParseExact(sValue, sFormat,
					CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out dtValue)) {
				// If this format failed, let's try the host format
				DateTime.TryParse(sValue, out dtValue);
			}
			return dtValue;
		}
		public static string LongDateTime(DateTime dtValue) {
			// Full month names are used here, joined to Time with one space.
			return dtValue.ToString(DATE_FORMAT_MEDIUM_NO_ABBREVIATION) + " " + Time(dtValue);
		}

		public static string ShortDateTime(DateTime dtValue) {
			return ShortDate(dtValue) + " " + Time(dtValue);
		}

		public static string DayOfWeekName(DayOfWeek dayOfWeek) {
			// The loop starts from a fixed day and steps forward at most six times until the
			// weekday matches, then formats that weekday's full name in the current culture.
			DateTime dayValue = new DateTime(2013, 9, 1, 0, 0, 0, 0);		// Month is 1-12
			while (dayValue.DayOfWeek != dayOfWeek) {
				dayValue = dayValue.AddDays(1);
			}
			return dayValue.ToString("dddd");
		}
		public static string DayOfWeekNameSingleLetter(DayOfWeek dayOfWeek) {
			DateTime dayValue = new DateTime(2013, 9, 1, 0, 0, 0, 0);	// Month is 1-12
			while (dayValue.DayOfWeek != dayOfWeek) {
				dayValue = dayValue.AddDays(1);
			}
			string sDay = dayValue.ToString("dddd");
			// The name is cut to its first character; a name of zero or one character is returned
			// unchanged.
			if (sDay != null && sDay.Length > 1) {
				sDay = sDay.Substring(0, 1);
			}
			return sDay;
		}
		/// <summary>
		/// WeekNumber is the week of the year; DayInWeek is the 1-based position of the date
		/// counted from the chosen first weekday, so a date that falls on that weekday has
		/// DayInWeek 1.
		/// </summary>
		public class WeekNumberInfo {
			public int WeekNumber;
			public int DayInWeek;
		}

		public static string WeekNumber(DateTime dtValue, DayOfWeek firstDayOfWeek) {
			DateTimeFormatter.WeekNumberInfo weekNumberInfo = GetWeekNumber(dtValue, firstDayOfWeek);
			// Produces a label such as "w12".
			return "w" + weekNumberInfo.WeekNumber;
		}

		/// <summary>
		/// Counts weeks from the first firstDayOfWeek in the year and adjusts the days before it.
		/// Worked example with weeks starting on Monday and Jan 1 a Wednesday: the start value is 1
		/// and then 2, the first Monday is day 6, and day 10 gives 2 + 4/7 = week 2 with DayInWeek
		/// 5. Day 2 is before that Monday, so it falls back to week 1 with DayInWeek 4.
		/// </summary>
		public static WeekNumberInfo GetWeekNumber(DateTime dtValue, DayOfWeek firstDayOfWeek) {
			int iWeekNumber = 1;
			int iDayDifference = 0;
			int iDayOfYear = 0;
			int iDayInWeek = 0;
			DateTime dateFirstDay = DateTime.Now;
			DateTime dateTemp;
			bool bStartsInPreviousYear = false;

			iDayOfYear = dtValue.DayOfYear;
			dateFirstDay = new DateTime(dtValue.Year, 1, 1, 0, 0, 0, 0);
			// DayOfWeek counts Sunday as 0 through Saturday as 6. A Jan 1 from Sunday to Thursday
			// means week 1 already holds days of this year.
			if (dateFirstDay.DayOfWeek <= DayOfWeek.Thursday) {
				iWeekNumber = 1;
				bStartsInPreviousYear = true;
			} else {
				iWeekNumber = 0;
			}
			// If Jan 1 comes after the first weekday, the partial week before the first full week
			// counts as one more week.
			if (dateFirstDay.DayOfWeek > firstDayOfWeek) {
				iWeekNumber += 1;
			}
			// Moves forward to the first day in the year that falls on firstDayOfWeek, at most six
			// days.
			while (dateFirstDay.DayOfWeek != firstDayOfWeek) {
				dateFirstDay = dateFirstDay.AddDays(1);
			}

			// A negative value means the date lies before that first full week.
			iDayDifference = iDayOfYear - dateFirstDay.DayOfYear;
			if (iDayDifference < 0) {
				iWeekNumber = 0;
			} else {
				iWeekNumber += iDayDifference / 7;
			}
			// C# '%' keeps the sign, so a negative difference is wrapped into 0..6. For example,
			// -4 % 7 is -4, which becomes 3 and then 4 after the +1.
			iDayInWeek = iDayDifference % 7;
			if (iDayInWeek < 0) {
				iDayInWeek += 7;
			}

			iDayInWeek += 1;

			// Days before the first full week when Jan 1 was late in the week are treated as the
			// previous year's last week. That week is 53 when Jan 1 or Dec 31 of the previous year
			// is a Thursday, and 52 otherwise.
			if (iWeekNumber == 0) {
				// When week 1 began in the previous year, early days are still week 1. Otherwise
				// they belong to the previous year's last week.
				if (bStartsInPreviousYear) {
					iWeekNumber = 1;
				} else {
					//  Number will be 53 (two techniques)
					//		- If Jan 1 starts on a Thursday
					//		- If Dec 31 ends on a Thursday
					iWeekNumber = 52;

					// Either test sets 53. The one-day check on the previous year's Jan 1 and Dec
					// 31 is spelled out for both ends.
					dateTemp = new DateTime(dtValue.Year - 1, 1, 1, 0, 0, 0, 0);
					if (dateTemp.DayOfWeek == DayOfWeek.Thursday) {
						iWeekNumber = 53;
					}

					dateTemp = new DateTime(dtValue.Year - 1, 12, 31, 0, 0, 0, 0);
					if (dateTemp.DayOfWeek == DayOfWeek.Thursday) {
						iWeekNumber = 53;
					}
				}
			}

			//  MSDN says that if this falls on last day(s) of the year, that it's actually considered the first week
			//  of the next unless the following week is the last one of the year
			if (iWeekNumber == 53) {
				// If the date seven days later computes as week 2, this date is counted as week 1.
				// The call recurses into GetWeekNumber.
				DateTime dt2 = new DateTime(dtValue.Ticks);
				dt2 = dt2.AddDays(7);
				if (GetWeekNumber(dt2, firstDayOfWeek).WeekNumber == 2) {
					iWeekNumber = 1;
				}
			}
			return new WeekNumberInfo() { WeekNumber = iWeekNumber, DayInWeek = iDayInWeek };
		}

		public static DayOfWeek FirstDayOfWeek {
			get {
				// The first weekday comes from the application object, not from the culture.
				return App.CurrentApp.FirstDayOfWeek;
			}
		}

		public static string GetRelativeDate(DateTime dtDate, bool bIncludeTime) {
			// Same as the three-argument form with "Today" shown.
			return GetRelativeDate(dtDate, bIncludeTime, false);
		}
		public static string GetRelativeDate(DateTime dtDate, bool bIncludeTime,
				bool bHideToday) {
			String sResult = null;

			// Today is read from the clock on every call, so results change at midnight.
			DateTime dtToday = DateTime.Now;
			DateTime dtTarget = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, 0, 0, 0);
			int iDays = 0;
			WeekNumberInfo todayWeekInfo = GetWeekNumber(dtToday, DateTimeFormatter.FirstDayOfWeek);
			WeekNumberInfo targetWeekInfo = GetWeekNumber(dtDate, DateTimeFormatter.FirstDayOfWeek);
			// Only the week numbers are compared, not the years.
			bool bSameWeek = ((todayWeekInfo != null) && (targetWeekInfo != null) &&
					(todayWeekInfo.WeekNumber == targetWeekInfo.WeekNumber));

			// Both ends are cut to midnight, so iDays counts calendar days. For example, 23:50
			// today and 00:10 tomorrow give 1.
			dtToday = new DateTime(dtToday.Year, dtToday.Month, dtToday.Day, 0, 0, 0);
			iDays = (int) (dtTarget - dtToday).TotalDays;

			// With bHideToday and a time, the result is just the time with no leading space;
			// without a time it is an empty string.
			if(iDays == 0) {
				if(!bHideToday) {
					sResult = App.GetString("Today");
				} else {
					sResult = "";
				}
				if(bIncludeTime) {
					if(sResult.Length>0) {
						sResult += " ";
					}
					sResult += Time(dtDate);
				}
			} else if(iDays == 1) {
				sResult = App.GetString("Tomorrow");
				if(bIncludeTime) {
					sResult += " " + Time(dtDate);
				}
			} else if(iDays == -1) {
				sResult = App.GetString("Yesterday");
				if(bIncludeTime) {
					sResult += " " + Time(dtDate);
				}
			} else if ((iDays > 0) && (iDays < 7) && (bSameWeek != false)) {
				sResult = DayOfWeekName(dtDate.DayOfWeek);
				if (bIncludeTime) {
					sResult += " " + Time(dtDate);
				}
			} else if(bIncludeTime) {
				sResult = MediumDateTime(dtDate);
			} else {
				sResult = MediumDate(dtDate);
			}
			return sResult;
		}

		/// <summary>
		/// This routine is used to describe an event
		/// </summary>
		/// <param name="dtStart"></param>
		/// <param name="dtEnd"></param>
		/// <param name="bAllday"></param>
		/// <returns></returns>
		public static string GetRelativeDateRange(DateTime dtStart, DateTime dtEnd, bool bAllday) {
			String sResult = null;

			DateTime dtToday = DateTime.Now;
			DateTime dtTomorrow = dtToday.AddDays(1);

			bool bStartsToday = false;
			bool bStartsTomorrow = false;
			bool bStartAndEndSameDay = false;
			// bOneDay needs exact equality, ticks included; the event then shows only its start
			// time.
			bool bOneDay = dtStart.Equals(dtEnd);
			bool bDurationPositive = true;
			bool bWeeks = false;
			int iDurationMinutes;
			// The cast truncates to whole minutes. Whether the duration is positive is decided
			// before the all-day extra is added.
			iDurationMinutes = (int) (dtEnd - dtStart).TotalMinutes;
			if(iDurationMinutes < 0) {
				bDurationPositive = false;
			}
			// Adding a day makes the end date inclusive for all-day events. For example, start and
			// end on consecutive midnights give 1440 + 1440 = 2880 minutes, which Duration shows
			// as its "Days2" text.
			if(bAllday) {
				iDurationMinutes = iDurationMinutes + (60 * 24);
			}

			if((dtStart.Year == dtToday.Year) && (dtStart.Month == dtToday.Month) &&
				(dtStart.Day == dtToday.Day)) {
				bStartsToday = true;
			}
			if((dtStart.Year == dtTomorrow.Year) && (dtStart.Month == dtTomorrow.Month) &&
				(dtStart.Day == dtTomorrow.Day)) {
				bStartsTomorrow = true;
			}
			if((dtStart.Year == dtEnd.Year) && (dtStart.Month == dtEnd.Month) &&
				(dtStart.Day == dtEnd.Day)) {
				bStartAndEndSameDay = true;
			}

			// The branches are tried in order, all-day first, then today, tomorrow, same day and
			// multi-day. A negative duration prints the end time or date instead of a length.
			if((bAllday != false) && (bStartsToday != false) && (bStartAndEndSameDay != false)) {
				sResult = App.GetString("Allday") + " " + App.GetString("Today");
			} else if((bAllday != false) && (bStartsTomorrow != false) &&
					(bStartAndEndSameDay != false)) {
				sResult = App.GetString("Allday") + " " + App.GetString("Tomorrow");
			} else if((bAllday != false) && (bStartAndEndSameDay != false)) {
				sResult = App.GetString("Allday") + " " + MediumDate(dtStart);
			} else if(bAllday != false) {
				if(bDurationPositive) {
					sResult = App.GetString("Allday") + " " + MediumDate(dtStart) + " - " +
							Duration(iDurationMinutes, bWeeks);
				} else {
					sResult = App.GetString("Allday") + " " + MediumDate(dtStart) + " - " +
							MediumDate(dtEnd);
				}
			} else if((bStartsToday != false) && (bStartAndEndSameDay != false)) {
				// For same-day events, the end is shown as a Duration such as "1 hour" after the
				// start time; bWeeks is false, so Duration is called unabbreviated.
				if(bOneDay == false) {
					if(bDurationPositive) {
						sResult = App.GetString("Today") + " " + Time(dtStart) + " - " +
								Duration(iDurationMinutes, bWeeks);
					} else {
						sResult = App.GetString("Today") + " " + Time(dtStart) + " - " + Time(dtEnd);
					}
				} else {
					sResult = App.GetString("Today") + " " + Time(dtStart);
				}
			} else if((bStartsTomorrow != false) && (bStartAndEndSameDay != false)) {
				if(bOneDay == false) {
					if(bDurationPositive) {
						sResult = App.GetString("Tomorrow") + " " + Time(dtStart) + " - " +
								Duration(iDurationMinutes, bWeeks);
					} else {
						sResult = App.GetString("Tomorrow") + " " + Time(dtStart) + " - " +
								Time(dtEnd);
					}
				} else {
					sResult = App.GetString("Tomorrow") + " " + Time(dtStart);
				}
			} else if(bStartAndEndSameDay != false) {
				if(bOneDay == false) {
					if(bDurationPositive) {
						sResult = MediumDate(dtStart) + " " + Time(dtStart) + " - " +
								Duration(iDurationMinutes, bWeeks);
					} else {
						sResult = MediumDate(dtStart) + " " + Time(dtStart) + " - " + Time(dtEnd);
					}
				} else {
					sResult = MediumDate(dtStart) + " " + Time(dtStart);
				}
			} else if(bDurationPositive) {
				sResult = MediumDateTime(dtStart) + " - " + Duration(iDurationMinutes, bWeeks);
			} else {
				sResult = MediumDateTime(dtStart) + " - " + MediumDateTime(dtEnd);
			}
			return sResult;

		}
		/// <summary>
		/// Follows the same decision tree as GetRelativeDateRange but never prints the date. Every
		/// all-day case yields only the "Allday" string, and timed same-day events yield "start -
		/// length" or "start - end".
		/// </summary>
		public static string GetTimeRange(DateTime dtStart, DateTime dtEnd, bool bAllday) {
			String sResult = null;

			DateTime dtToday = DateTime.Now;
			DateTime dtTomorrow = dtToday.AddDays(1);

			bool bStartsToday = false;
			bool bStartsTomorrow = false;
			bool bStartAndEndSameDay = false;
			bool bOneDay = dtStart.Equals(dtEnd);
			bool bDurationPositive = true;
			bool bWeeks = false;
			int iDurationMinutes;
			iDurationMinutes = (int) (dtEnd - dtStart).TotalMinutes;
			if(iDurationMinutes < 0) {
				bDurationPositive = false;
			}
			if(bAllday) {
				iDurationMinutes = iDurationMinutes + (60 * 24);
			}

			if((dtStart.Year == dtToday.Year) && (dtStart.Month == dtToday.Month) &&
				(dtStart.Day == dtToday.Day)) {
				bStartsToday = true;
			}
			if((dtStart.Year == dtTomorrow.Year) && (dtStart.Month == dtTomorrow.Month) &&
				(dtStart.Day == dtTomorrow.Day)) {
				bStartsTomorrow = true;
			}
			if((dtStart.Year == dtEnd.Year) && (dtStart.Month == dtEnd.Month) &&
				(dtStart.Day == dtEnd.Day)) {
				bStartAndEndSameDay = true;
			}

			// All four all-day branches give the same text, whatever the day or the sign of the
			// duration.
			if((bAllday != false) && (bStartsToday != false) && (bStartAndEndSameDay != false)) {
				sResult = App.GetString("Allday");
			} else if((bAllday != false) && (bStartsTomorrow != false) &&
					(bStartAndEndSameDay != false)) {
				sResult = App.GetString("Allday");
			} else if((bAllday != false) && (bStartAndEndSameDay != false)) {
				sResult = App.GetString("Allday");
			} else if(bAllday != false) {
				if(bDurationPositive) {
					sResult = App.GetString("Allday");
				} else {
					sResult = App.GetString("Allday");
				}
			} else if((bStartsToday != false) && (bStartAndEndSameDay != false)) {
				if(bOneDay == false) {
					if(bDurationPositive) {
						sResult = Time(dtStart) + " - " + Duration(iDurationMinutes, bWeeks);
					} else {
						sResult = Time(dtStart) + " - " + Time(dtEnd);
					}
				} else {
					sResult = Time(dtStart);
				}
			} else if((bStartsTomorrow != false) && (bStartAndEndSameDay != false)) {
				if(bOneDay == false) {
					if(bDurationPositive) {
						sResult = Time(dtStart) + " - " + Duration(iDurationMinutes, bWeeks);
					} else {
						sResult = Time(dtStart) + " - " + Time(dtEnd);
					}
				} else {
					sResult = Time(dtStart);
				}
			} else if(bStartAndEndSameDay != false) {
				if(bOneDay == false) {
					if(bDurationPositive) {
						sResult = Time(dtStart) + " - " + Duration(iDurationMinutes, bWeeks);
					} else {
						sResult = Time(dtStart) + " - " + Time(dtEnd);
					}
				} else {
					sResult = Time(dtStart);
				}
			} else if(bDurationPositive) {
				sResult = MediumDateTime(dtStart) + " - " + Duration(iDurationMinutes, bWeeks);
			} else {
				sResult = MediumDateTime(dtStart) + " - " + MediumDateTime(dtEnd);
			}
			return sResult;

		}
		/// <summary>
		/// Like GetRelativeDateRange without the today and tomorrow wording, so the start date is
		/// always shown as a medium date.
		/// </summary>
		public static string GetDateRange(DateTime dtStart, DateTime dtEnd, bool bAllday) {
			String sResult = null;

			DateTime dtToday = DateTime.Now;
			DateTime dtTomorrow = dtToday.AddDays(1);

			bool bStartAndEndSameDay = false;
			bool bOneDay = dtStart.Equals(dtEnd);
			bool bDurationPositive = true;
			bool bWeeks = false;
			int iDurationMinutes;
			iDurationMinutes = (int) (dtEnd - dtStart).TotalMinutes;
			if(iDurationMinutes < 0) {
				bDurationPositive = false;
			}
			if(bAllday) {
				iDurationMinutes = iDurationMinutes + (60 * 24);
			}

			if((dtStart.Year == dtEnd.Year) && (dtStart.Month == dtEnd.Month) &&
				(dtStart.Day == dtEnd.Day)) {
				bStartAndEndSameDay = true;
			}

			// Same-day all-day events show only the start date; longer all-day events add the
			// inclusive length, with the extra day counted.
			if((bAllday != false) && (bStartAndEndSameDay != false)) {
				sResult = App.GetString("Allday") + " " + MediumDate(dtStart);
			} else if(bAllday != false) {
				if(bDurationPositive) {
					sResult = App.GetString("Allday") + " " + MediumDate(dtStart) + " - " +
							Duration(iDurationMinutes, bWeeks);
				} else {
					sResult = App.GetString("Allday") + " " + MediumDate(dtStart) + " - " +
							MediumDate(dtEnd);
				}
			} else if(bStartAndEndSameDay != false) {
				if(bOneDay == false) {
					if(bDurationPositive) {
						sResult = MediumDate(dtStart) + " " + Time(dtStart) + " - " +
								Duration(iDurationMinutes, bWeeks);
					} else {
						sResult = MediumDate(dtStart) + " " + Time(dtStart) + " - " + Time(dtEnd);
					}
				} else {
					sResult = MediumDate(dtStart) + " " + Time(dtStart);
				}
			} else if(bDurationPositive) {
				sResult = MediumDateTime(dtStart) + " - " + Duration(iDurationMinutes, bWeeks);
			} else {
				sResult = MediumDateTime(dtStart) + " - " + MediumDateTime(dtEnd);
			}
			return sResult;

		}

		/// <summary>
		/// Blank or whitespace-only text returns DateTime.MinValue; any other text must match the
		/// CL pattern exactly, or ParseExact throws FormatException.
		/// </summary>
		public static DateTime ParseDateCL(string sValue) {
			if(string.IsNullOrWhiteSpace(sValue)) {
				return DateTime.MinValue;
			}
			return DateTime.ParseExact(sValue, DATE_FORMAT_CL, CultureInfo.InvariantCulture);
		}
		public static DateTime ParseTimeCL(string sValue) {
			if(string.IsNullOrWhiteSpace(sValue)) {
				return DateTime.MinValue;
			}
			return DateTime.ParseExact(sValue, TIME_FORMAT_CL, CultureInfo.InvariantCulture);
		}
		public static DateTime ParseDateTimeCL(string sValue) {
			if(string.IsNullOrWhiteSpace(sValue)) {
				return DateTime.MinValue;
			}
			return DateTime.ParseExact(sValue, DATETIME_FORMAT_CL, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// With bAbbreviated, only values under an hour or whole hours get the short resource
		/// texts. Everything else, such as 90, falls through to the long table and then the
		/// breakdown, which still abbreviates its parts and joins them with spaces.
		/// </summary>
		public static string Duration(int iMinutes, bool bAbbreviated=false) {
			string sDuration = null;
			if(bAbbreviated) {
				// Return having to include prefix if possible
				if((iMinutes<60) || ((iMinutes % 60)==0)) {
					// Zero minutes fails the iMinutes > 0 test and takes the minutes branch, which
					// gives the "0 minutes" abbreviation.
					if(iMinutes>0 && ((iMinutes % 60)==0)) {
						// Full hours
						switch(iMinutes / 60) {
							case 0:
								sDuration = App.GetString("Time0HoursAbbreviated");
                                break;
							case 1:
								sDuration = App.GetString("Time1HourAbbreviated");
                                break;
							default:
								sDuration = App.GetString("TimeXHoursAbbreviated",
										(iMinutes / 60).ToString());
                                break;
						}
					} else {
						// Full Minutes
						switch(iMinutes) {
							case 0:
								sDuration = App.GetString("Time0MinutesAbbreviated");
                                break;
							case 1:
								sDuration = App.GetString("Time1MinuteAbbreviated");
                                break;
							default:
								sDuration = App.GetString("TimeXMinutesAbbreviated",
										iMinutes.ToString());
                                break;
						}
					}
					return sDuration;
				}
			}

			// Non-abbreviated version or has to be with prefix
			switch(iMinutes) {
				case 0:
					sDuration = App.GetString("Time0Minutes");
                    break;
				case 1:
					sDuration = App.GetString("Time1Minute");
                    break;
				case 5:
					sDuration = App.GetString("Time5Minutes");
                    break;
				case 10:
					sDuration = App.GetString("Time10Minutes");
                    break;
				case 15:
					sDuration = App.GetString("Time15Minutes");
                    break;
				case 20:
					sDuration = App.GetString("Time20Minutes");
                    break;
				case 30:
					sDuration = App.GetString("Time30Minutes");
                    break;
				case 45:
					sDuration = App.GetString("Time45Minutes");
                    break;
				case 60:
					sDuration = App.GetString("Time1Hour");
                    break;
				case 120:
					sDuration = App.GetString("Time2Hour");
                    break;
				case 180:
					sDuration = App.GetString("Time3Hour");
                    break;
				case 720:
					sDuration = App.GetString("Time12Hour");
                    break;
				case 1440:
					sDuration = App.GetString("Days1");
                    break;
				case 2880:
					sDuration = App.GetString("Days2");
                    break;
				case 10080:
					sDuration = App.GetString("Time1Week");
                    break;
				default:
					// The checks run from weeks down to hours, so the largest unit that divides
					// exactly wins. For example, 20160 gives 2 weeks, 4320 gives 3 days and 1500
					// gives 25 hours instead of a day and an hour.
					if((iMinutes % 10080)==0) {
						sDuration = App.GetString("TimeXWeeks", (iMinutes / 10080).ToString());
                    } else if((iMinutes % 1440)==0) {
						sDuration = App.GetString("TimeXDays", (iMinutes / 1440).ToString());
                    } else if((iMinutes % 60)==0) {
						sDuration = App.GetString("TimeXHours", (iMinutes / 60).ToString());
                    } else {
						// A negative count that is not a whole number of hours skips the
						// breakdown, and the method returns null.
						if(iMinutes >= 0) {
							int iMinuteRemainder = iMinutes;
							int iDayDuration = 0;
							int iHourDuration = 0;
							int iMinuteDuration = 0;

							// Splits into days, hours and minutes. For example, 1530 gives 1 day
							// with a remainder of 90, then 1 hour and 30 minutes, joined by ", "
							// in the long form or a space when abbreviated; zero parts are left
							// out.
							iDayDuration = iMinuteRemainder / 1440;
							iMinuteRemainder = iMinuteRemainder -
									(iDayDuration * 1440);
							iHourDuration = iMinuteRemainder / 60;
							iMinuteRemainder = iMinuteRemainder -
									(iHourDuration * 60);
							iMinuteDuration = iMinuteRemainder;

							sDuration = "";
							if(iDayDuration>0) {
								if(sDuration.Length > 0) {
									if(!bAbbreviated) {
										sDuration += ", ";
                                    } else {
										sDuration += " ";
                                    }
                                }
								sDuration += GetDurationDays(iDayDuration);
                            }
							if(iHourDuration>0) {
							    if(sDuration.Length > 0) {
							        if(!bAbbreviated) {
							            sDuration += ", ";
                                    } else {
							            sDuration += " ";
                                    }
                                }
							    sDuration += GetDurationHours(iHourDuration, bAbbreviated);
					        }
							if(iMinuteDuration>0) {
							    if(sDuration.Length>0) {
							        if(!bAbbreviated) {
							            sDuration += ", ";
                                    } else {
							            sDuration += " ";
                                    }
                                }
							    sDuration += GetDurationMinutes(iMinuteDuration, bAbbreviated);
					        }
				        }
					}
					break;
			}

			return sDuration;
		}

		/// <summary>
		/// The long form has named texts for 0, 1, 5, 10, 15, 20, 30 and 45 minutes; all other
		/// counts use the "TimeXMinutes" template with the number. The short form only names 0 and
		/// 1.
		/// </summary>
		public static string GetDurationMinutes(int iMinutes, bool bAbbreviate=false) {
			string sResult = null;
			if(!bAbbreviate) {
				switch(iMinutes) {
					case 0:
						sResult = App.GetString("Time0Minutes");
                        break;
					case 1:
						sResult = App.GetString("Time1Minutes");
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
					default:
						sResult = App.GetString("TimeXMinutes", iMinutes.ToString());
                        break;
				}
			} else {
				switch(iMinutes) {
					case 0:
						sResult = App.GetString("Time0MinutesAbbreviated");
                        break;
					case 1:
						sResult = App.GetString("Time1MinuteAbbreviated");
                        break;
					default:
						sResult = App.GetString("TimeXMinutesAbbreviated", iMinutes.ToString());
                        break;
				}
			}
			return sResult;
		}
		/// <summary>
		/// The long form has no zero case, so 0 hours goes through the "TimeXHours" template with
		/// "0".
		/// </summary>
		public static string GetDurationHours(int iHours, bool bAbbreviate = false) {
			string sResult = null;
			if(!bAbbreviate) {
				switch(iHours) {
					case 1:
						sResult = App.GetString("Time1Hour");
                        break;
					case 2:
						sResult = App.GetString("Time2Hour");
                        break;
					case 3:
						sResult = App.GetString("Time3Hour");
                        break;
					case 12:
						sResult = App.GetString("Time12Hour");
                        break;
					default:
						sResult = App.GetString("TimeXHours", iHours.ToString());
                        break;
				}
			} else {
				switch(iHours) {
					case 0:
						sResult = App.GetString("Time0HoursAbbreviated");
                        break;
					case 1:
						sResult = App.GetString("Time1HourAbbreviated");
                        break;
					default:
						sResult = App.GetString("TimeXHoursAbbreviated", iHours.ToString());
                        break;
				}
			}
			return sResult;
		}
		/// <summary>
		/// Every case passes the count along as the template argument, including the fixed 0 to 3
		/// texts.
		/// </summary>
		public static string GetDurationDays(int iDays) {
			string sResult = null;
			switch(iDays) {
				case 0:
					sResult = App.GetString("Time0Days", iDays.ToString());
                    break;
				case 1:
					sResult = App.GetString("Time1Days", iDays.ToString());
                    break;
				case 2:
					sResult = App.GetString("Time2Days", iDays.ToString());
                    break;
				case 3:
					sResult = App.GetString("Time3Days", iDays.ToString());
                    break;
				default:
					sResult = App.GetString("TimeXDays", iDays.ToString());
                    break;
			}
			return sResult;
		}
		/// <summary>
		/// The named texts cover 0 to 3 weeks; larger counts use the "TimeXWeeks" template with the
		/// number.
		/// </summary>
		public static string GetDurationWeeks(int iWeeks) {
			string sResult = null;
			switch(iWeeks) {
				case 0:
					sResult = App.GetString("Time0Weeks", iWeeks.ToString());
                    break;
				case 1:
					sResult = App.GetString("Time1Week", iWeeks.ToString());
                    break;
				case 2:
					sResult = App.GetString("Time2Weeks", iWeeks.ToString());
                    break;
				case 3:
					sResult = App.GetString("Time3Weeks", iWeeks.ToString());
                    break;
				default:
					sResult = App.GetString("TimeXWeeks", iWeeks.ToString());
                    break;
			}
			return sResult;
		}
		/// <summary>
		/// The named texts cover 0 to 3 months; larger counts use the "TimeXMonths" template with
		/// the number.
		/// </summary>
		public static string GetDurationMonths(int iMonths) {
			string sResult = null;
			switch(iMonths) {
				case 0:
					sResult = App.GetString("Time0Month", iMonths.ToString());
                    break;
				case 1:
					sResult = App.GetString("Time1Month", iMonths.ToString());
                    break;
				case 2:
					sResult = App.GetString("Time2Month", iMonths.ToString());
                    break;
				case 3:
					sResult = App.GetString("Time3Month", iMonths.ToString());
                    break;
				default:
					sResult = App.GetString("TimeXMonths", iMonths.ToString());
                    break;
			}
			return sResult;
		}
		/// <summary>
		/// The named texts cover 0 to 3 years; larger counts use the "TimeXYears" template with the
		/// number.
		/// </summary>
		public static string GetDurationYears(int iYears) {
			string sResult = null;
			switch(iYears) {
				case 0:
					sResult = App.GetString("Time0Years", iYears.ToString());
                    break;
				case 1:
					sResult = App.GetString("Time1Years", iYears.ToString());
                    break;
				case 2:
					sResult = App.GetString("Time2Years", iYears.ToString());
                    break;
				case 3:
					sResult = App.GetString("Time3Years", iYears.ToString());
                    break;
				default:
					sResult = App.GetString("TimeXYears", iYears.ToString());
                    break;
			}
			return sResult;
		}

		/// <summary>
		/// Parses an ISO 8601 duration such as "P23DT23H" into milliseconds. A 'P' starts the date
		/// part and a 'T' starts the time part; digits, '.' and '-' collect into a buffer until a
		/// unit letter consumes it. The same letter 'M' means months after 'P' and minutes after
		/// 'T'. Fractional numbers such as "1.5" are kept; unparseable numbers leave that unit at
		/// zero.
		/// </summary>
		public static long ConvertISO8601Duration(string sDuration) {
			// Each unit keeps the value of the last matching letter. A letter the switches do not
			// know, such as 'W', only clears the buffer.
			long millis = 0;
			int iIndex = 0;
			int iLen = 0;
			char c;
			bool bP = false;
			bool bT = false;
			string sTemp = "";
			double iY = 0;
			double iM = 0;
			double iD = 0;
			double iH = 0;
			double iMi = 0;
			double iS = 0;

			// P23DT23H
			iLen = sDuration.Length;
			// A null string throws NullReferenceException when its Length is read, so callers must
			// pass text.
			for(iIndex = 0; iIndex < iLen; iIndex++) {
				c = sDuration[iIndex];
				// 'P' and 'T' switch sections and drop any pending digits. A 'P' that comes after
				// 'T' starts a new date section, because bP was cleared.
				if((c == 'P') && !bP) {
					bP = true;
					bT = false;
					sTemp = "";
				} else if((c == 'T') && !bT) {
					bT = true;
					bP = false;
					sTemp = "";
				} else if(Utility.isNumber(c) || (c == '.') || (c == '-')) {
					sTemp += c.ToString();
				} else if(bP) {
					// In the date section an 'S' is also taken as seconds, and an 'H' is ignored.
					switch(c) {
						case 'Y':
							double.TryParse(sTemp, NumberStyles.Float, CultureInfo.InvariantCulture, out iY);
							break;
						case 'M':
							double.TryParse(sTemp, NumberStyles.Float, CultureInfo.InvariantCulture, out iM);
							break;
						case 'D':
							double.TryParse(sTemp, NumberStyles.Float, CultureInfo.InvariantCulture, out iD);
							break;
						case 'S':
							double.TryParse(sTemp, NumberStyles.Float, CultureInfo.InvariantCulture, out iS);
							break;
					}
					// The buffer is cleared after each unit letter, so "P1Y2M" reads 1 year and 2
					// months as separate numbers.
					sTemp = "";
				} else if(bT) {
					switch(c) {
						case 'H':
							double.TryParse(sTemp, NumberStyles.Float, CultureInfo.InvariantCulture, out iH);
							break;
						case 'M':
							double.TryParse(sTemp, NumberStyles.Float, CultureInfo.InvariantCulture, out iMi);
							break;
						case 'S':
							double.TryParse(sTemp, NumberStyles.Float, CultureInfo.InvariantCulture, out iS);
							break;
					}
					sTemp = "";
				}
			}
			// The sum is built in seconds and scaled to milliseconds at the end. Example: P23DT23H
			// gives 23*86400 + 23*3600 = 2070000 seconds, which is 2070000000 ms.
			double dSeconds = (iD * 86400) + (iH * 3600) + (iMi * 60) + iS;
			// Months are counted as 30 days. For example, P1M gives 2592000 seconds, which is
			// 2592000000 ms.
			if(iM != 0) {
				dSeconds = dSeconds + (iM * 30 * 86400);
			}
			if(iY != 0) {
				// Years are counted as 365.25 days. For example, P1Y gives 31557600 seconds.
				dSeconds = dSeconds + (iY * 365.25 * 86400);
			}
			// The sum is rounded to the nearest millisecond, so fractional seconds such as
			// "PT1.0005S" do not simply lose their tail.
			millis = (long) Math.Round(dSeconds * 1000);

			return millis;
		}

	}
}
