/*
 * Holds one activity subject in two forms, without and with its activity-type marker. It also
 * stores the FormatType that says how the marker is written, plus type data and an emoji.
 */
using QuaviRex.Database;
using static QuaviRex.Database.Histories;
using System;
using System.Windows;

namespace QuaviRex.Helpers
{
    public class ActivityTypeInfo
    {
        public string SubjectNoType;
        public string SubjectWithType;
        public FormatType Type;
        public ActivityTypeData TypeData;
        public string Emoji;

        public enum FormatType
        {
            None = 0,
            FullWithParenthesis = 1,            // (Call) Call Mr. John
            FullWithDash = 2,                   // Call-Call Mr. John
            AbbreviationWithParenthesis = 3,    // (C) Call Mr. John
            AbbreviationWithDash = 4            // C-Call Mr. John
        }
        public ActivityTypeInfo() { }
        /// <summary>
        /// Sets only the two subjects and the format; TypeData and Emoji stay null until a caller
        /// assigns them.
        /// </summary>
        public ActivityTypeInfo(string sSubjectNoType, string sSubjectWithType, FormatType type)
        {
            SubjectNoType = sSubjectNoType;
            SubjectWithType = sSubjectWithType;
            Type = type;
        }
    }
}
