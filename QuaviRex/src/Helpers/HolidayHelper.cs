using System;
using System.Collections.Generic;
using System.Globalization;
using QuaviRex.Database;
using QuaviRex.Prefs;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Holidays of the lists chosen in the event settings, written as all-day internal events of
    /// type Holiday for last year and the next five. Dates come from rules: a fixed date "MM-DD",
    /// the n-th weekday of a month "MM:n:DDD" (n = -1 for the last), or days from Easter "E+n";
    /// the Jewish, Muslim and Chinese dates come from the calendars .NET has for them.
    /// </summary>
    public static class HolidayHelper
    {
        private const string TAG = "HolidayHelper";
        private const int YEARS_BEFORE = 1;
        private const int YEARS_AFTER = 5;

        public class HolidayListInfo
        {
            public string Preference { get; set; }
            public string DisplayName { get; set; }
            internal string[] Rules;

            public override string ToString() { return DisplayName; }
        }

        private static HolidayListInfo List(string sPreference, string sDisplayName, params string[] rules)
        {
            return new HolidayListInfo { Preference = sPreference, DisplayName = sDisplayName, Rules = rules };
        }

        public static List<HolidayListInfo> GetHolidayListInfo()
        {
            return new List<HolidayListInfo>
            {
                List(EventsPrefs.PreferenceNames.HolidaysUS, "United States", "01-01 New Year's Day", "01:3:MON Martin Luther King Jr. Day", "02:3:MON Presidents' Day", "05:-1:MON Memorial Day", "06-19 Juneteenth", "07-04 Independence Day", "09:1:MON Labor Day", "10:2:MON Columbus Day", "11-11 Veterans Day", "11:4:THU Thanksgiving Day", "12-25 Christmas Day"),
                List(EventsPrefs.PreferenceNames.HolidaysCanada, "Canada", "01-01 New Year's Day", "E-2 Good Friday", "E+1 Easter Monday", "07-01 Canada Day", "09:1:MON Labour Day", "10:2:MON Thanksgiving", "11-11 Remembrance Day", "12-25 Christmas Day", "12-26 Boxing Day"),
                List(EventsPrefs.PreferenceNames.HolidaysUnitedKingdom, "United Kingdom", "01-01 New Year's Day", "E-2 Good Friday", "E+1 Easter Monday", "05:1:MON Early May Bank Holiday", "05:-1:MON Spring Bank Holiday", "08:-1:MON Summer Bank Holiday", "12-25 Christmas Day", "12-26 Boxing Day"),
                List(EventsPrefs.PreferenceNames.HolidaysGermany, "Germany", "01-01 Neujahr", "E-2 Karfreitag", "E+1 Ostermontag", "05-01 Tag der Arbeit", "E+39 Christi Himmelfahrt", "E+50 Pfingstmontag", "10-03 Tag der Deutschen Einheit", "12-25 1. Weihnachtstag", "12-26 2. Weihnachtstag"),
                List(EventsPrefs.PreferenceNames.HolidaysFrance, "France", "01-01 Jour de l'an", "E+1 Lundi de Pâques", "05-01 Fête du Travail", "05-08 Victoire 1945", "E+39 Ascension", "E+50 Lundi de Pentecôte", "07-14 Fête nationale", "08-15 Assomption", "11-01 Toussaint", "11-11 Armistice", "12-25 Noël"),
                List(EventsPrefs.PreferenceNames.HolidaysNetherlands, "Netherlands", "01-01 Nieuwjaarsdag", "E-2 Goede Vrijdag", "E+0 Eerste Paasdag", "E+1 Tweede Paasdag", "04-27 Koningsdag", "05-05 Bevrijdingsdag", "E+39 Hemelvaartsdag", "E+49 Eerste Pinksterdag", "E+50 Tweede Pinksterdag", "12-25 Eerste Kerstdag", "12-26 Tweede Kerstdag"),
                List(EventsPrefs.PreferenceNames.HolidaysSwitzerland, "Switzerland", "01-01 Neujahr", "01-02 Berchtoldstag", "E-2 Karfreitag", "E+1 Ostermontag", "E+39 Auffahrt", "E+50 Pfingstmontag", "08-01 Bundesfeier", "12-25 Weihnachten", "12-26 Stephanstag"),
                List(EventsPrefs.PreferenceNames.HolidaysItaly, "Italy", "01-01 Capodanno", "01-06 Epifania", "E+1 Lunedì dell'Angelo", "04-25 Festa della Liberazione", "05-01 Festa del Lavoro", "06-02 Festa della Repubblica", "08-15 Ferragosto", "11-01 Ognissanti", "12-08 Immacolata Concezione", "12-25 Natale", "12-26 Santo Stefano"),
                List(EventsPrefs.PreferenceNames.HolidaysSlovenia, "Slovenia", "01-01 Novo leto", "02-08 Prešernov dan", "E+1 Velikonočni ponedeljek", "04-27 Dan upora proti okupatorju", "05-01 Praznik dela", "06-25 Dan državnosti", "08-15 Marijino vnebovzetje", "10-31 Dan reformacije", "11-01 Dan spomina na mrtve", "12-25 Božič", "12-26 Dan samostojnosti in enotnosti"),
                List(EventsPrefs.PreferenceNames.HolidaysAustria, "Austria", "01-01 Neujahr", "01-06 Heilige Drei Könige", "E+1 Ostermontag", "05-01 Staatsfeiertag", "E+39 Christi Himmelfahrt", "E+50 Pfingstmontag", "E+60 Fronleichnam", "08-15 Mariä Himmelfahrt", "10-26 Nationalfeiertag", "11-01 Allerheiligen", "12-08 Mariä Empfängnis", "12-25 Christtag", "12-26 Stefanitag"),
                List(EventsPrefs.PreferenceNames.HolidaysSouthAfrica, "South Africa", "01-01 New Year's Day", "03-21 Human Rights Day", "E-2 Good Friday", "E+1 Family Day", "04-27 Freedom Day", "05-01 Workers' Day", "06-16 Youth Day", "08-09 National Women's Day", "09-24 Heritage Day", "12-16 Day of Reconciliation", "12-25 Christmas Day", "12-26 Day of Goodwill"),
                List(EventsPrefs.PreferenceNames.HolidaysCatholic, "Catholic", "01-06 Epiphany", "E-46 Ash Wednesday", "E-7 Palm Sunday", "E-2 Good Friday", "E+0 Easter Sunday", "E+39 Ascension", "E+49 Pentecost", "E+60 Corpus Christi", "08-15 Assumption", "11-01 All Saints' Day", "12-08 Immaculate Conception", "12-25 Christmas Day"),
                List(EventsPrefs.PreferenceNames.HolidaysFunDays, "Fun Days", "02-02 Groundhog Day", "02-14 Valentine's Day", "03-17 St. Patrick's Day", "04-01 April Fools' Day", "04-22 Earth Day", "05:2:SUN Mother's Day", "06:3:SUN Father's Day", "10-31 Halloween", "12-31 New Year's Eve"),
                List(EventsPrefs.PreferenceNames.HolidaysJapan, "Japan", "01-01 元日", "01:2:MON 成人の日", "02-11 建国記念の日", "02-23 天皇誕生日", "04-29 昭和の日", "05-03 憲法記念日", "05-04 みどりの日", "05-05 こどもの日", "07:3:MON 海の日", "08-11 山の日", "09:3:MON 敬老の日", "10:2:MON スポーツの日", "11-03 文化の日", "11-23 勤労感謝の日"),
                List(EventsPrefs.PreferenceNames.HolidaysAustralia, "Australia", "01-01 New Year's Day", "01-26 Australia Day", "E-2 Good Friday", "E+1 Easter Monday", "04-25 Anzac Day", "12-25 Christmas Day", "12-26 Boxing Day"),
                List(EventsPrefs.PreferenceNames.HolidaysNewZealand, "New Zealand", "01-01 New Year's Day", "01-02 Day after New Year's Day", "02-06 Waitangi Day", "E-2 Good Friday", "E+1 Easter Monday", "04-25 Anzac Day", "06:1:MON King's Birthday", "10:4:MON Labour Day", "12-25 Christmas Day", "12-26 Boxing Day"),
                List(EventsPrefs.PreferenceNames.HolidaysBelgian, "Belgium", "01-01 Nieuwjaar", "E+1 Paasmaandag", "05-01 Dag van de Arbeid", "E+39 O.L.H. Hemelvaart", "E+50 Pinkstermaandag", "07-21 Nationale feestdag", "08-15 O.L.V. Hemelvaart", "11-01 Allerheiligen", "11-11 Wapenstilstand", "12-25 Kerstmis"),
                List(EventsPrefs.PreferenceNames.HolidaysPolish, "Poland", "01-01 Nowy Rok", "01-06 Trzech Króli", "E+0 Wielkanoc", "E+1 Poniedziałek Wielkanocny", "05-01 Święto Pracy", "05-03 Święto Konstytucji 3 Maja", "E+49 Zielone Świątki", "E+60 Boże Ciało", "08-15 Wniebowzięcie NMP", "11-01 Wszystkich Świętych", "11-11 Święto Niepodległości", "12-25 Boże Narodzenie", "12-26 Drugi dzień Bożego Narodzenia"),
                List(EventsPrefs.PreferenceNames.HolidaysJewish, "Jewish", "H:1:1 Rosh Hashanah", "H:1:10 Yom Kippur", "H:1:15 Sukkot", "H:1:22 Shemini Atzeret", "H:3:25 Hanukkah", "H:-1:15 Passover", "H:-2:6 Shavuot"),
                List(EventsPrefs.PreferenceNames.HolidaysMuslim, "Muslim", "I:1:1 Islamic New Year", "I:3:12 Mawlid", "I:9:1 Ramadan begins", "I:10:1 Eid al-Fitr", "I:12:10 Eid al-Adha"),
                List(EventsPrefs.PreferenceNames.HolidaysChineseNewYear, "Chinese New Year", "C:1:1 Chinese New Year"),
                List(EventsPrefs.PreferenceNames.HolidaysMoonPhases, "Moon Phases", "M:0 New Moon", "M:2 Full Moon"),
            };
        }

        /// <summary>Writes the holidays of every chosen list, then marks them built.</summary>
        public static void AddHolidaysToInternalEvents()
        {
            if (App.DB == null || App.Prefs == null) { return; }

            DeleteHolidayRecords();
            int iCount = 0;
            if (App.Prefs.Events.HolidaysShow)
            {
                int iThisYear = DateTime.Now.Year;
                DateTime dtNow = DateTime.UtcNow;
                foreach (HolidayListInfo list in GetHolidayListInfo())
                {
                    if (!App.Prefs.Events.GetUserPrefBool(list.Preference, false)) { continue; }
                    for (int iYear = iThisYear - YEARS_BEFORE; iYear <= iThisYear + YEARS_AFTER; iYear++)
                    {
                        foreach (string sRule in list.Rules)
                        {
                            int iSpace = sRule.IndexOf(' ');
                            foreach (DateTime dtDate in GetDates(sRule.Substring(0, iSpace), iYear))
                            {
                                AddHoliday(sRule.Substring(iSpace + 1), list.DisplayName, dtDate, dtNow);
                                iCount++;
                            }
                        }
                    }
                }
            }
            Log.d(TAG, "AddHolidaysToInternalEvents() added " + iCount);
            App.Prefs.Events.HolidaysBuilt = true;
        }

        /// <summary>Removes every holiday record, so that they are built again from the settings.</summary>
        public static void DeleteAllHolidays()
        {
            if (App.DB == null) { return; }
            DeleteHolidayRecords();
            if (App.Prefs != null) { App.Prefs.Events.HolidaysBuilt = false; }
        }

        private static void DeleteHolidayRecords()
        {
            App.DB.InternalEvents.DeleteRecords(InternalEvents.Fields.RECORD_TYPE + "=?", new string[] { ((long)BaseTable.RecordType.Holiday).ToString() });
        }

        private static void AddHoliday(string sName, string sListName, DateTime dtDate, DateTime dtNow)
        {
            DateTime dtLocalMidnight = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, 0, 0, 0, 0, DateTimeKind.Local);
            Dictionary<string, object> map = new Dictionary<string, object>();
            map["isAllDay"] = 1L;
            map["master_id"] = 0L;
            map["internal_modifiedHH"] = BaseTable.ToDateTime(dtNow, true);
            map["createDate"] = BaseTable.ToDateTime(dtNow, true);
            map["internal_recordType"] = (long)BaseTable.RecordType.Holiday;
            map["recurring_parentId"] = 0L;
            map["subject"] = sName;
            map["location"] = sListName;
            map["completed"] = 0L;
            map["busyStatus"] = 0L;
            map["displayDay"] = BaseTable.ToDateTime(dtLocalMidnight, true);
            map["displayTime"] = (long)TimeSpan.FromHours(12).TotalMilliseconds;
            map["startUTC"] = BaseTable.ToDateTime(dtLocalMidnight, true);
            map["endUTC"] = BaseTable.ToDateTime(dtLocalMidnight.AddDays(1), true);
            map["alarmInstance"] = 0L;
            App.DB.InternalEvents.AddRecord(map);
        }

        private static readonly string[] DAYS = { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };

        /// <summary>The dates a rule gives in a Gregorian year.</summary>
        internal static IEnumerable<DateTime> GetDates(string sRule, int iYear)
        {
            string[] parts = sRule.Split(':');
            if (sRule.StartsWith("E"))
            {
                yield return EasterSunday(iYear).AddDays(int.Parse(sRule.Substring(1), CultureInfo.InvariantCulture));
            }
            else if (parts.Length == 1)
            {
                string[] md = sRule.Split('-');
                yield return new DateTime(iYear, int.Parse(md[0]), int.Parse(md[1]));
            }
            else if (parts[0] == "H" || parts[0] == "I" || parts[0] == "C")
            {
                Calendar calendar = parts[0] == "H" ? new HebrewCalendar() : parts[0] == "I" ? (Calendar)new UmAlQuraCalendar() : new ChineseLunisolarCalendar();
                int iMonth = int.Parse(parts[1], CultureInfo.InvariantCulture);
                int iDay = int.Parse(parts[2], CultureInfo.InvariantCulture);
                // Every calendar year that overlaps the Gregorian one; keep the dates inside it.
                int iFirst = calendar.GetYear(new DateTime(iYear, 1, 1));
                int iLast = calendar.GetYear(new DateTime(iYear, 12, 31));
                for (int y = iFirst; y <= iLast; y++)
                {
                    DateTime? dt = null;
                    try
                    {
                        // Month -1 is Nisan and -2 Sivan, counted from the year's end (a leap year has 13).
                        int m = iMonth > 0 ? iMonth : calendar.GetMonthsInYear(y) - (iMonth == -1 ? 5 : 3);
                        dt = calendar.ToDateTime(y, m, iDay, 0, 0, 0, 0);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // The calendar does not reach that year.
                    }
                    if (dt.HasValue && dt.Value.Year == iYear) { yield return dt.Value; }
                }
            }
            else if (parts[0] == "M")
            {
                // Mean synodic month from the new moon of 2000-01-06 18:14 UTC; phase 0 new, 2 full.
                const double SYNODIC = 29.530588853;
                DateTime dtBase = new DateTime(2000, 1, 6, 18, 14, 0, DateTimeKind.Utc).AddDays(SYNODIC * int.Parse(parts[1], CultureInfo.InvariantCulture) / 4);
                double dFirst = Math.Ceiling((new DateTime(iYear, 1, 1, 0, 0, 0, DateTimeKind.Utc) - dtBase).TotalDays / SYNODIC);
                for (double n = dFirst; ; n++)
                {
                    DateTime dt = dtBase.AddDays(n * SYNODIC).ToLocalTime();
                    if (dt.Year > iYear) { break; }
                    if (dt.Year == iYear) { yield return dt.Date; }
                }
            }
            else
            {
                int iMonth = int.Parse(parts[0], CultureInfo.InvariantCulture);
                int iWeek = int.Parse(parts[1], CultureInfo.InvariantCulture);
                DayOfWeek day = (DayOfWeek)Array.IndexOf(DAYS, parts[2]);
                DateTime dt;
                if (iWeek > 0)
                {
                    dt = new DateTime(iYear, iMonth, 1);
                    dt = dt.AddDays(((int)day - (int)dt.DayOfWeek + 7) % 7 + 7 * (iWeek - 1));
                }
                else
                {
                    dt = new DateTime(iYear, iMonth, DateTime.DaysInMonth(iYear, iMonth));
                    dt = dt.AddDays(-(((int)dt.DayOfWeek - (int)day + 7) % 7));
                }
                yield return dt;
            }
        }

        /// <summary>Western Easter Sunday (anonymous Gregorian algorithm).</summary>
        private static DateTime EasterSunday(int iYear)
        {
            int a = iYear % 19, b = iYear / 100, c = iYear % 100, d = b / 4, e = b % 4;
            int f = (b + 8) / 25, g = (b - f + 1) / 3, h = (19 * a + b - d - g + 15) % 30;
            int i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7, m = (a + 11 * h + 22 * l) / 451;
            int iMonth = (h + l - 7 * m + 114) / 31, iDay = (h + l - 7 * m + 114) % 31 + 1;
            return new DateTime(iYear, iMonth, iDay);
        }
    }
}
