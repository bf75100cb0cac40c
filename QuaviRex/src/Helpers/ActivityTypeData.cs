/*
 * Holds the spellings of one activity type and converts subjects between a prefixed form and a
 * bare form. StripTypeEx does the core work. It upper-cases the subject and tries the
 * parenthesised forms when the subject opens with "(". Otherwise it tries the dash forms when the
 * subject contains "-". It returns an ActivityTypeInfo holding the bare text, the prefix style
 * found and this type. StripType and GetFormatType each return one field of that result.
 * CombineType strips through StripType before it prepends the requested prefix. GetHistoryType
 * stands apart and maps NameEnglish to a history category according to UIMode.
 */
using QuaviRex.Database;
using static QuaviRex.Database.Histories;
using System;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// One activity type with localized and English names and abbreviations, used to find, strip
    /// and add subject prefixes such as "(Call)" or "Call-".
    /// </summary>
    public class ActivityTypeData
    {
        public long ID;
        /// <summary>
        /// Must be non-empty for any matching to happen. When it is empty, StripTypeEx gives None
        /// for every subject and CombineType returns the subject unchanged for the full-name
        /// styles.
        /// </summary>
        public string Name;
        public string NameEnglish;
        /// <summary>
        /// Matched when stripping but never written by CombineType, which only emits Name,
        /// NameEnglish, Abbreviation or AbbreviationEnglish.
        /// </summary>
        public string NameEnglishVariant1;
        public string Abbreviation;
        public string AbbreviationEnglish;
        /// <summary>
        /// Picks which name table GetHistoryType consults. Only 1 and 2 have tables, so any other
        /// value yields Other.
        /// </summary>
        public int    UIMode;
        public string Emoji;

        /// <summary>
        /// Returns just the bare text from StripTypeEx. On a match it is trimmed; with no match it
        /// is the input exactly as given, including an empty string.
        /// </summary>
        public string StripType(string sSubject)
        {
            ActivityTypeInfo activityTypeInfo = StripTypeEx(sSubject);
            if (activityTypeInfo == null) { return sSubject; }
            return activityTypeInfo.SubjectNoType;
        }
        /// <summary>
        /// Never returns null. An empty subject, an empty Name or no match gives FormatType.None
        /// with the subject unchanged. Matching is case-insensitive and tries Name, NameEnglish,
        /// NameEnglishVariant1, Abbreviation, AbbreviationEnglish in that order; the first hit
        /// wins.
        /// </summary>
        public ActivityTypeInfo StripTypeEx(string sSubject)
        {
            // With an empty Name, abbreviations are not tried either.
            if (sSubject == null || sSubject.Length == 0) { return new ActivityTypeInfo(sSubject, sSubject, ActivityTypeInfo.FormatType.None); }
            // This return and the one before it leave TypeData null, because they exit before
            // TypeData is assigned further down.
            if (Name == null || Name.Length == 0) { return new ActivityTypeInfo(sSubject, sSubject, ActivityTypeInfo.FormatType.None); }
            ActivityTypeInfo activityTypeInfo = null;

            // Matching runs on an upper-cased copy, but the cut is made on the original sSubject
            // at the same index, so the bare text keeps its casing. This relies on the
            // current-culture ToUpper not changing the string's length.
            string sSubjectUpper = sSubject.ToUpper();
            // A subject opening with "(" is tested only for the parenthesised forms, and the dash
            // forms are never tried for it. For example, "(x) Call-Lunch" stays unmatched for Name
            // "Call", because "CALL" is found at index 4, not 1.
            if (sSubjectUpper.StartsWith("("))
            {
                // IndexOf equal to 1 means the name starts right after "(". For Name "Call" and
                // "(call)x", Substring(5,1) is ")" and the result is "x". The Substring call needs
                // the subject to be longer than Name plus one character.
                if (sSubjectUpper.IndexOf(Name.ToUpper()) == 1 && sSubjectUpper.Length > Name.Length + 1 && sSubjectUpper.Substring(Name.Length + 1, 1).Equals(")"))
                {
                    // Eg: (Call) Call appointment
                    activityTypeInfo = new ActivityTypeInfo(sSubject.Substring(Name.Length + 2), sSubject, ActivityTypeInfo.FormatType.FullWithParenthesis);
                }
                else if (NameEnglish != null && NameEnglish.Length > 0 && sSubjectUpper.IndexOf(NameEnglish.ToUpper()) == 1 && sSubjectUpper.Length > NameEnglish.Length + 1 && sSubjectUpper.Substring(NameEnglish.Length + 1, 1).Equals(")"))
                {
                    // Same test with NameEnglish. It is reached only when Name did not match, so a
                    // subject using the English spelling is still recognised.
                    activityTypeInfo = new ActivityTypeInfo(sSubject.Substring(NameEnglish.Length + 2), sSubject, ActivityTypeInfo.FormatType.FullWithParenthesis);
                }
                else if (NameEnglishVariant1 != null && NameEnglishVariant1.Length > 0 && sSubjectUpper.IndexOf(NameEnglishVariant1.ToUpper()) == 1 && sSubjectUpper.Length > NameEnglishVariant1.Length + 1 && sSubjectUpper.Substring(NameEnglishVariant1.Length + 1, 1).Equals(")"))
                {
                    activityTypeInfo = new ActivityTypeInfo(sSubject.Substring(NameEnglishVariant1.Length + 2), sSubject, ActivityTypeInfo.FormatType.FullWithParenthesis);
                }
                else if (Abbreviation != null && Abbreviation.Length > 0 && sSubjectUpper.IndexOf(Abbreviation.ToUpper()) == 1 && sSubjectUpper.Length > Abbreviation.Length + 1 && sSubjectUpper.Substring(Abbreviation.Length + 1, 1).Equals(")"))
                {
                    // From here a match is recorded as an abbreviation style rather than a
                    // full-name style, and the cut length is that of the abbreviation.
                    activityTypeInfo = new ActivityTypeInfo(sSubject.Substring(Abbreviation.Length + 2), sSubject, ActivityTypeInfo.FormatType.AbbreviationWithParenthesis);
                }
                else if (AbbreviationEnglish != null && AbbreviationEnglish.Length > 0 && sSubjectUpper.IndexOf(AbbreviationEnglish.ToUpper()) == 1 && sSubjectUpper.Length > AbbreviationEnglish.Length + 1 && sSubjectUpper.Substring(AbbreviationEnglish.Length + 1, 1).Equals(")"))
                {
                    activityTypeInfo = new ActivityTypeInfo(sSubject.Substring(AbbreviationEnglish.Length + 2), sSubject, ActivityTypeInfo.FormatType.AbbreviationWithParenthesis);
                }
                // Trims the space usually left after ")" or "-", such as "(Call) Meeting" giving
                // "Meeting".
                if (activityTypeInfo != null && activityTypeInfo.SubjectNoType != null) { activityTypeInfo.SubjectNoType = activityTypeInfo.SubjectNoType.Trim(); }
                // SubjectWithType begins with "(", so trimming only removes trailing white space
                // from it.
                if (activityTypeInfo != null && activityTypeInfo.SubjectWithType != null) { activityTypeInfo.SubjectWithType = activityTypeInfo.SubjectWithType.Trim(); }
            }
            else if (sSubject.Contains("-"))
            {
                // The prefix must be followed directly by "-". With "Call-Lunch", Substring(4,1)
                // is "-" and the stripped subject is "Lunch".
                if (sSubjectUpper.StartsWith(Name.ToUpper()) && sSubjectUpper.Length > Name.Length && sSubjectUpper.Substring(Name.Length, 1).Equals("-"))
                {
                    // Eg: Call-Call appointment
                    activityTypeInfo = new ActivityTypeInfo(sSubject.Substring(Name.Length + 1), sSubject, ActivityTypeInfo.FormatType.FullWithDash);
                }
                else if (NameEnglish != null && NameEnglish.Length > 0 && sSubjectUpper.StartsWith(NameEnglish.ToUpper()) && sSubjectUpper.Length > NameEnglish.Length && sSubjectUpper.Substring(NameEnglish.Length, 1).Equals("-"))
                {
                    activityTypeInfo = new ActivityTypeInfo(sSubject.Substring(NameEnglish.Length + 1), sSubject, ActivityTypeInfo.FormatType.FullWithDash);
                }
                else if (NameEnglishVariant1 != null && NameEnglishVariant1.Length > 0 && sSubjectUpper.StartsWith(NameEnglishVariant1.ToUpper()) && sSubjectUpper.Length > NameEnglishVariant1.Length && sSubjectUpper.Substring(NameEnglishVariant1.Length, 1).Equals("-"))
                {
                    activityTypeInfo = new ActivityTypeInfo(sSubject.Substring(NameEnglishVariant1.Length + 1), sSubject, ActivityTypeInfo.FormatType.FullWithDash);
                }
                else if (Abbreviation != null && Abbreviation.Length > 0 && sSubjectUpper.StartsWith(Abbreviation.ToUpper()) && sSubjectUpper.Length > Abbreviation.Length && sSubjectUpper.Substring(Abbreviation.Length, 1).Equals("-"))
                {
                    activityTypeInfo = new ActivityTypeInfo(sSubject.Substring(Abbreviation.Length + 1), sSubject, ActivityTypeInfo.FormatType.AbbreviationWithDash);
                }
                else if (AbbreviationEnglish != null && AbbreviationEnglish.Length > 0 && sSubjectUpper.StartsWith(AbbreviationEnglish.ToUpper()) && sSubjectUpper.Length > AbbreviationEnglish.Length && sSubjectUpper.Substring(AbbreviationEnglish.Length, 1).Equals("-"))
                {
                    activityTypeInfo = new ActivityTypeInfo(sSubject.Substring(AbbreviationEnglish.Length + 1), sSubject, ActivityTypeInfo.FormatType.AbbreviationWithDash);
                }
                // For example, "Call-" alone passes the length guard (5 > 4), so it counts as a
                // match whose bare text is the empty string.
                if (activityTypeInfo != null && activityTypeInfo.SubjectNoType != null) { activityTypeInfo.SubjectNoType = activityTypeInfo.SubjectNoType.Trim(); }
                if (activityTypeInfo != null && activityTypeInfo.SubjectWithType != null) { activityTypeInfo.SubjectWithType = activityTypeInfo.SubjectWithType.Trim(); }
            }
            // No spelling matched, as with "Lunch - Call", where no spelling sits directly before
            // the dash. The input is returned untrimmed.
            if (activityTypeInfo == null) { activityTypeInfo = new ActivityTypeInfo(sSubject, sSubject, ActivityTypeInfo.FormatType.None); }

            // Every result that reaches this point, matched or not, refers back to this type.
            if(activityTypeInfo != null) { activityTypeInfo.TypeData = this;  }
            return activityTypeInfo;

        }
        /// <summary>
        /// Removes any existing prefix, then adds the requested one, so calling it twice does not
        /// stack prefixes. A missing name or abbreviation for the requested form returns the
        /// subject unchanged. FormatType.None returns the subject with its prefix stripped.
        /// </summary>
        public string CombineType(string sSubject, ActivityTypeInfo.FormatType formatType, bool bUseEnglish = false)
        {
            // An empty subject is not rejected and gets a bare prefix. For example, FullWithDash
            // with Name "Call" gives "Call-".
            if (sSubject == null) { return null; }
            // When the required full name is missing, the subject is returned as is, with any
            // existing prefix left in place. For the other styles this block has no effect.
            if (Name == null || Name.Length == 0 || (bUseEnglish && string.IsNullOrEmpty(NameEnglish)))
            {
                if(formatType == ActivityTypeInfo.FormatType.FullWithDash || formatType == ActivityTypeInfo.FormatType.FullWithParenthesis) { return sSubject; }
            }
            // With an empty Name but a set Abbreviation, the abbreviation styles still go ahead.
            // StripType then removes nothing, because StripTypeEx stops at the empty Name, so the
            // new prefix goes in front of any prefix the subject already had.
            if (Abbreviation == null || Abbreviation.Length == 0 || (bUseEnglish && string.IsNullOrEmpty(AbbreviationEnglish)))
            {
                if (formatType == ActivityTypeInfo.FormatType.AbbreviationWithDash || formatType == ActivityTypeInfo.FormatType.AbbreviationWithParenthesis) { return sSubject; }
            }
            // Only this type's own prefixes are stripped. Prefixes of other types stay in the
            // subject.
            sSubject = StripType(sSubject);
            // The strip above accepts any of the five spellings whatever bUseEnglish says. With
            // Name "Appel" and NameEnglish "Call", CombineType("(Call) Lunch",
            // FullWithParenthesis) first yields "Lunch" and then "(Appel) Lunch".
            switch (formatType)
            {
                // For example, "(Call) Lunch" strips and trims to "Lunch", then becomes
                // "Call-Lunch".
                case ActivityTypeInfo.FormatType.FullWithDash:           sSubject = (bUseEnglish ? NameEnglish                 : Name)                + "-"  + sSubject; break;
                // Parenthesis forms add a space after ")"; dash forms add none. Either way
                // StripTypeEx reads the result back.
                case ActivityTypeInfo.FormatType.FullWithParenthesis:    sSubject = "("             + (bUseEnglish ? NameEnglish       : Name)                + ") " + sSubject; break;
                // The guards at the top have already ensured that the chosen abbreviation,
                // localized or English, is non-empty. The same holds for the names in the two
                // full-name cases.
                case ActivityTypeInfo.FormatType.AbbreviationWithDash:   sSubject = (bUseEnglish ? AbbreviationEnglish         : Abbreviation)        + "-"  + sSubject; break;
                case ActivityTypeInfo.FormatType.AbbreviationWithParenthesis: sSubject = "(" + (bUseEnglish ? AbbreviationEnglish : Abbreviation)        + ") " + sSubject; break;
                
            }
            // A value outside the four cases, such as an integer cast to FormatType, also returns
            // the stripped subject.
            return sSubject;
        }
        /// <summary>
        /// Reports which prefix style the subject uses for this type, or None.
        /// </summary>
        public ActivityTypeInfo.FormatType GetFormatType(string sSubject)
        {
            // Reads only the Type field, so an empty subject or an empty Name reports None.
            ActivityTypeInfo activityTypeInfo = StripTypeEx(sSubject);
            if (activityTypeInfo == null) { return ActivityTypeInfo.FormatType.None; }
            return activityTypeInfo.Type;
        }
        /// <summary>
        /// Maps the English name to a history category, case-insensitively. Any other name, an
        /// empty NameEnglish, or a UIMode other than 1 or 2 gives Other. The two modes use
        /// different name sets; "Call", "Event" and "Other" appear in both.
        /// </summary>
        public HistoryType GetHistoryType()
        {
            // Other is the default, so the branches below that assign Other give the same result
            // as no match.
            HistoryType historyType = HistoryType.Other;

            if (NameEnglish != null && NameEnglish.Length > 0)
            {
                // In mode 1, only "Call", "Meet", "To-Do" and "Event" lead to something other than
                // Other; "Meet" and "Event" both give Event.
                if (UIMode == 1)
                {
                    // The comparison is culture-invariant and case-insensitive, unlike the
                    // current-culture ToUpper used when stripping.
                    if (NameEnglish.Equals("Call", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Call;
                    }
                    else if (NameEnglish.Equals("Meet", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Event;
                    }
                    else if (NameEnglish.Equals("To-Do", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Task;
                    }
                    else if (NameEnglish.Equals("Personal Activity", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Other;
                    }
                    else if (NameEnglish.Equals("Vacation", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Other;
                    }
                    else if (NameEnglish.Equals("Opportunity", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Other;
                    }
                    else if (NameEnglish.Equals("Event", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Event;
                    }
                    else if (NameEnglish.Equals("Other", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Other;
                    }
                }
                else if (UIMode == 2)
                {
                    if (NameEnglish.Equals("Form", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Other;
                    }
                    else if (NameEnglish.Equals("Appt", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Event;
                    }
                    else if (NameEnglish.Equals("Action", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Other;
                    }
                    else if (NameEnglish.Equals("E-Mail", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Email;
                    }
                    else if (NameEnglish.Equals("Event", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Event;
                    }
                    else if (NameEnglish.Equals("Other", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Other;
                    }
                    else if (NameEnglish.Equals("Call", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Call;
                    }
                    else if (NameEnglish.Equals("Sale", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Other;
                    }
                    else if (NameEnglish.Equals("Todo", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Task;
                    }
                    else if (NameEnglish.Equals("Anniversary", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Other;
                    }
                    else if (NameEnglish.Equals("Birthday", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Other;
                    }
                    else if (NameEnglish.Equals("Festival", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Other;
                    }
                    else if (NameEnglish.Equals("Reunion", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Other;
                    }
                    else if (NameEnglish.Equals("Retreat", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Other;
                    }
                    else if (NameEnglish.Equals("Occasion", StringComparison.InvariantCultureIgnoreCase))
                    {
                        historyType = HistoryType.Other;
                    }
                }
            }

            return historyType;
        }
    }
}
