/*
 * Turns a JSON array of opening periods into a localized weekly timetable, one line per day,
 * Monday first and Sunday last, joined by carriage return and line feed. Each period's open and
 * close objects give a day index and a four-digit time. These land in two seven-slot lists indexed
 * by day and are formatted with DateTimeFormatter.Time. Input that is not a non-empty string is
 * returned unchanged, and a parse failure logs the raw JSON and yields null.
 */
using QuaviRex.Database;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class HoursJSONConverter : IValueConverter
    {
        private const string TAG = "HoursJSONConverter";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is string))
                return value;

            if (string.IsNullOrEmpty((string)value))
                return value;

            string sReturn = null;
            JArray jsonArray = null;
            JObject jsonClose = null;
            JObject jsonOpen = null;

            List<string> lstClose = new List<string>();
            List<string> lstOpen = new List<string>();
            string sTime = null;
            int iDayOfWeek = 0;

            try
            {
                jsonArray = JArray.Parse((string)value);

                // Pre-filling seven null slots lets a day with no period still print, as its name
                // followed by an empty range around the dash.
                while (lstClose.Count < 7)
                    lstClose.Add(null);

                while (lstOpen.Count < 7)
                    lstOpen.Add(null);

                foreach (var jsonItem in jsonArray)
                {
                    if (jsonItem is JObject)
                    {
                        var jsonObject = jsonItem.ToObject<JObject>();
                        jsonClose = jsonObject["close"].ToObject<JObject>();
                        jsonOpen = jsonObject["open"].ToObject<JObject>();

                        // Close and open days are read separately, so a period whose close day
                        // differs from its open day writes its close time into that other day's
                        // slot. Day indexes outside 0 to 6 are skipped.
                        iDayOfWeek = jsonClose["day"].ToObject<int>();
                        if (iDayOfWeek >= 0 && iDayOfWeek < lstOpen.Count)
                        {
                            sTime = jsonClose["time"].ToObject<string>();
                            // The first two characters are the hour and the next two the minutes,
                            // so "1730" becomes 17:30; the fixed calendar date only carries the
                            // time of day.
                            sTime = DateTimeFormatter.Time(new DateTime(2020, 1, 1, int.Parse(sTime.Substring(0, 2)), int.Parse(sTime.Substring(2, 2)), 0, 0, DateTimeKind.Local));
                            lstClose[iDayOfWeek] = sTime;
                        }

                        iDayOfWeek = jsonOpen["day"].ToObject<int>();
                        if (iDayOfWeek >= 0 && iDayOfWeek < lstOpen.Count)
                        {
                            sTime = jsonOpen["time"].ToObject<string>();
                            sTime = DateTimeFormatter.Time(new DateTime(2020, 1, 1, int.Parse(sTime.Substring(0, 2)), int.Parse(sTime.Substring(2, 2)), 0, 0, DateTimeKind.Local));
                            lstOpen[iDayOfWeek] = sTime;
                        }
                    }
                }

                // Build String (Localized Day of Week)
                sReturn = DateTimeFormatter.DayOfWeekName(DayOfWeek.Monday) + ": " + lstOpen[1] + " - " + lstClose[1] + "\r\n";
                sReturn += DateTimeFormatter.DayOfWeekName(DayOfWeek.Tuesday) + ": " + lstOpen[2] + " - " + lstClose[2] + "\r\n";
                sReturn += DateTimeFormatter.DayOfWeekName(DayOfWeek.Wednesday) + ": " + lstOpen[3] + " - " + lstClose[3] + "\r\n";
                sReturn += DateTimeFormatter.DayOfWeekName(DayOfWeek.Thursday) + ": " + lstOpen[4] + " - " + lstClose[4] + "\r\n";
                sReturn += DateTimeFormatter.DayOfWeekName(DayOfWeek.Friday) + ": " + lstOpen[5] + " - " + lstClose[5] + "\r\n";
                sReturn += DateTimeFormatter.DayOfWeekName(DayOfWeek.Saturday) + ": " + lstOpen[6] + " - " + lstClose[6] + "\r\n";
                // Slot 0 holds Sunday, matching DayOfWeek numbering, so Sunday is read from slot 0
                // and printed last, without a trailing line break.
                sReturn += DateTimeFormatter.DayOfWeekName(DayOfWeek.Sunday) + ": " + lstOpen[0] + " - " + lstClose[0];
            }
            catch (Exception e)
            {
                Log.e(TAG, "Convert()", e);
                Log.d(TAG, "JSON: " + (string)value);
            }

            return sReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
