/*
 * Holds one contact's details and builds two display strings: a one-line summary of name, company,
 * phone and time zone, and the contact's current local time labeled with its time zone name.
 */
using DraneBex;
using DraneBex.WPF;
using System;
namespace DraneBex
{
    public class ContactInfo
    {
        public long ID { get; set; }

        public string Name { get; set; }

        public string Company { get; set; }

        public string Phone { get; set; }

        public string TimeZone { get; set; }

        public string Address { get; set; }
        public string Email { get; set; }
        public string Note { get; set; }

        public FollowupItem NextAction { get; set; }

        /// <summary>
        /// Only these four fields are included, and missing ones print as empty parentheses, for
        /// example "(Company: )".
        /// </summary>
        public override string ToString()
        {
            string sInfo = "";
            sInfo += "(Name: " + (!string.IsNullOrEmpty(Name) ? Name : "") + ")";
            sInfo += ", (Company: " + (!string.IsNullOrEmpty(Company) ? Company : "") + ")";
            sInfo += ", (Phone: " + (!string.IsNullOrEmpty(Phone) ? Phone : "") + ")";
            sInfo += ", (TimeZone: " + (!string.IsNullOrEmpty(TimeZone) ? TimeZone : "") + ")";

            return sInfo;
        }

        public string TimeZoneDisplay
        {
            get
            {
                string sTimeZoneDisplay = null;

                if (!string.IsNullOrEmpty(TimeZone))
                {
                    // TimeZone must be a system time zone ID; an unknown ID makes
                    // FindSystemTimeZoneById throw.
                    TimeZoneInfo tzInfoAccount = TimeZoneInfo.FindSystemTimeZoneById(TimeZone);
                    DateTime timeUTC = DateTime.UtcNow;
                    DateTime timeLocal = DateTime.Now;
                    DateTime time = DateTime.MinValue;

                    string sTitle = null;
                    string sTime = null;

                    if (tzInfoAccount.IsDaylightSavingTime(timeLocal))
                    {
                        sTitle = tzInfoAccount.DaylightName;
                    }
                    else
                    {
                        sTitle = tzInfoAccount.StandardName;
                    }

                    time = TimeZoneInfo.ConvertTime(timeLocal, tzInfoAccount);

                    // The result stays null when the contact's zone shows the same clock time as
                    // this machine, so contacts in the same zone get no display.
                    if (!time.Equals(timeLocal))
                    {
                        // A same-day result shows the time alone; otherwise the date is added. For
                        // example, local 23:00 with a zone two hours ahead gives 01:00 the next
                        // day.
                        if (timeLocal.Year == time.Year && timeLocal.Month == time.Month && timeLocal.Day == time.Day)
                        {
                            sTime = DateTimeFormatter.Time(time);
                        }
                        else
                        {
                            sTime = DateTimeFormatter.MediumDateTime(time);
                        }
                    }

                    if (!string.IsNullOrEmpty(sTitle) && !string.IsNullOrEmpty(sTime))
                    {
                        sTimeZoneDisplay = sTitle + ": " + sTime;
                    }
                }
                
                return sTimeZoneDisplay;
            }
        }
    }
}
