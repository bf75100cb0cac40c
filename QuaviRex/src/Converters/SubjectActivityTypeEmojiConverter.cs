/*
 * Builds the displayed subject of a record. ActivityTypeHelper separates the activity type from
 * the subject, and an emoji prefix is kept, replaced by the type's emoji, or removed. The subject
 * may be formatted with a contact and company according to CalendarFormat, and the multi-value
 * path collapses the result to one line with SingleLineConverter. The multi-value inputs are
 * subject, record type, a semicolon list of contact names and a semicolon list of contact IDs. The
 * single-value path uses RecordType.Unknown with no contact.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using QuaviRex.Database;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Prefs;
using static QuaviRex.Database.BaseTable;

namespace QuaviRex.Converters
{
    public class SubjectActivityTypeEmojiConverter : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// Only the multi-value Convert uses this, after building the subject.
        /// </summary>
        private SingleLineConverter SingleLineConverter = new SingleLineConverter();
        public ActivityTypeHelper ActivityTypeHelper;
        public RecordType RecordType;
        public bool UseEmojis = false;
        public EventsPrefs.CalendarFormatOption CalendarFormat = EventsPrefs.CalendarFormatOption.None;
        /// <summary>
        /// Filled in by the caller. Only the first contact ID of a record is looked up.
        /// </summary>
        public Dictionary<long, string> ContactIDToCompany = new Dictionary<long, string>();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertSubject(value as string, RecordType.Unknown);
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string DisplaySubject = null;
            string ContactName = null;
            string Company = null;
            // Only the first name of the contact list is used.
            if (values.Length >= 3 && values[2] is string && !string.IsNullOrWhiteSpace(values[2] as string))
            {
                ContactName = values[2] as string;
                ContactName = BaseTable.FirstInList(ContactName);
            }
            // The company is only looked up for the CompanyLink format.
            if (CalendarFormat == EventsPrefs.CalendarFormatOption.CompanyLink && values.Length >= 4 && values[3] is string && !string.IsNullOrWhiteSpace(values[3] as string))
            {
                Company = GetCompany(values[2] as string, values[3] as string);
            }

            if (values != null && values.Length >= 2)
            {
                //Subject and RecordType
                if (values[1] is long || values[1] is int || values[1] is RecordType)
                {
                    DisplaySubject = ConvertSubject(values[0] as string, (RecordType)System.Convert.ToInt64(values[1]), ContactName, Company);
                }
            }
            if (!string.IsNullOrEmpty(DisplaySubject))
            {
                DisplaySubject = SingleLineConverter.Convert(DisplaySubject, DisplaySubject.GetType(), null, culture) as string;
            }
            return DisplaySubject;
        }

        private string ConvertSubject(string sSubject, RecordType recordType, string sContactName = null, string sCompany = null)
        {
            string sAddOn = null;
            string sEmojiDefault = null;
            bool RemoveAllEmojis = false;
            string sEmojiDefaultTask = null;
            // Notes, mail and journal records never show an emoji, and with UseEmojis off no
            // record does.
            if (recordType == RecordType.Note || recordType == RecordType.Mail || recordType == RecordType.Journal)
            {
                RemoveAllEmojis = true;
            }
            if (!UseEmojis)
            {
                RemoveAllEmojis = true;
            }
            // Without a loaded helper, the only change to the subject is emoji removal.
            if (ActivityTypeHelper != null && ActivityTypeHelper.IsLoaded)
            {
                ActivityTypeInfo ActivityTypeInfo = ActivityTypeHelper.GetActivityTypeInfo(sSubject);
                if (ActivityTypeInfo != null)
                {
                    // The type prefix is taken off the subject. When emojis are off, CombineType
                    // puts the type back in as text instead of an emoji.
                    sSubject = ActivityTypeInfo.SubjectNoType;
                    if (ActivityTypeInfo.TypeData != null)
                    {
                        sEmojiDefault = ActivityTypeInfo.Emoji;
                        if (!UseEmojis)
                        {
                            sSubject = ActivityTypeInfo.TypeData.CombineType(sSubject, ActivityTypeInfo.Type, false);
                        }
                    }
                    else
                    {
                        // The task-or-event default is chosen by the RecordType field, not by the
                        // recordType argument.
                        ActivityTypeData ActivityTypeData = ActivityTypeHelper.GetActivityTypeDataByID((RecordType == RecordType.Task) ? ActivityTypeHelper.DefaultTaskTypeEnglishID : ActivityTypeHelper.DefaultEventTypeEnglishID);
                        if (ActivityTypeData != null)
                        {
                            sEmojiDefault = ActivityTypeData.Emoji;
                        }
                    }


                }
                // The default task type's emoji is remembered so that a subject carrying only that
                // emoji shows none.
                if (RecordType == RecordType.Task)
                {
                    ActivityTypeData DefaultTaskTypeData = ActivityTypeHelper.GetActivityTypeDataByID(ActivityTypeHelper.DefaultTaskTypeEnglishID);
                    if (DefaultTaskTypeData != null)
                    {
                        sEmojiDefaultTask = DefaultTaskTypeData.Emoji;
                    }
                }

            }
            if (sSubject != null)
            {
                if (sSubject.HasEmoji() || RemoveAllEmojis)
                {
                    // RemoveEmojis returns the stripped emoji through sAddOn, so an emoji already
                    // in the subject takes precedence over the type's default emoji.
                    sSubject = sSubject.RemoveEmojis(out sAddOn);
                }
            }
            if (string.IsNullOrEmpty(sAddOn) && !string.IsNullOrEmpty(sEmojiDefault))
            {
                sAddOn = sEmojiDefault;
            }
            // Suppresses the default task emoji. When both are null the comparison is also true,
            // and sAddOn simply stays null.
            if (string.Equals(sEmojiDefaultTask, sAddOn))
            {
                sAddOn = null;
            }
            if (RemoveAllEmojis)
            {
                sAddOn = null;
            }

            // Contact and company formatting happens only when at least one of them is present.
            if (CalendarFormat != EventsPrefs.CalendarFormatOption.None)
            {
                if (!string.IsNullOrWhiteSpace(sContactName) || !string.IsNullOrWhiteSpace(sCompany))
                {
                    sSubject = CalendarFormatHelper.Format(CalendarFormat, sSubject, sContactName, sCompany);
                }
            }

            if (!string.IsNullOrEmpty(sAddOn))
            {
                // The emoji is added after formatting, so it always leads the final text.
                sSubject = sAddOn + sSubject;
            }
            return sSubject;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Parses the first entry of the semicolon ID list. A non-numeric ID, or an ID missing from
        /// ContactIDToCompany, gives null.
        /// </summary>
        private string GetCompany(string sContactNames, string sContactIds)
        {
            string ret = null;

            List<string> NameList = BaseTable.ToList(sContactNames, ';');
            List<string> IdList = BaseTable.ToList(sContactIds, ';');
            if (IdList != null && IdList.Count > 0 && !string.IsNullOrEmpty(IdList[0]))
            {
                long val = 0;
                if (long.TryParse(IdList[0], out val))
                {
                    if (ContactIDToCompany.ContainsKey(val))
                    {
                        ret = ContactIDToCompany[val];
                    }
                }
            }
            return ret;
        }
    }
}
