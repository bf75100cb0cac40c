/*
 * Turns a block of contact-note text into NoteData entries, rebuilds a note string from those
 * parts, and compares two NoteData lists. Parse walks the text line by line and asks
 * ParseNoteHeader whether each line opens a new entry. A header line supplies the timestamp, type,
 * subject and format, and the lines after it build up that entry's body until the next header.
 * NoteEntryToNote goes the other way: it prints the timestamp in the style the NoteFormat picks,
 * then an optional "(type)", a colon for non-CL formats, the subject, and the body on the lines
 * below. CompareNoteList relies on NoteData.Equals, which treats two subjects as equal when they
 * match either as given or with simple formatting tags removed.
 */
using QuaviRex.Database;
using QuaviRex.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

//  Helper class to take a CL format note and parse it into NoteData objects.
//  Also handles opposite format DPC

namespace QuaviRex.Helpers
{
    public static class NoteParser
    {
        const string DATETIME_FORMAT_CL = "yyyy-MM-dd HH:mm";

        //  Sample Note Item:
        //  2018-03-16 14:13 asd
        //  Sample From DPC:
        //  3/12/2018:  from infusionsoft - Hello
        //  32181.2036772 from infusionsoft 
        //  Note, Regarding ConceptBoard is also in DPC format, but is not part of a note
        public static List<NoteData> Parse(string sNote, List<ContactNotes.NoteFormat> listAllowedFormats)
        {
            // Blank or null input yields null rather than an empty list, so callers must check for
            // null.
            if (String.IsNullOrWhiteSpace(sNote))
            {
                return null;
            }

            List<NoteData> retVal = new List<NoteData>();

            // Windows and lone "\r" line endings are both reduced to "\n" before splitting, so a
            // "\r\n" pair never produces an empty line between two lines.
            sNote = sNote.Replace("\r\n", "\n");
            sNote = sNote.Replace("\r", "\n");

            List<string> listLines = sNote.ToList("\n");

            // curNote is the entry that continuation lines belong to, and sbNote holds its body
            // until the next header or the end of input closes it.
            NoteData curNote = null;

            StringBuilder sbNote = new StringBuilder();

            foreach (string sLine in listLines)
            {
                DateTime dtTimestamp = DateTime.MinValue;
                string sNoteType = null;
                string sSubject = null;
                ContactNotes.NoteFormat noteFormat = ContactNotes.NoteFormat.None;

                // A line counts as a header only if its prefix parses as a date and its detected
                // format is in listAllowedFormats; otherwise it is treated as body text, even when
                // it starts with a date.
                if (ParseNoteHeader(sLine, listAllowedFormats, out dtTimestamp, out sNoteType, out sSubject, out noteFormat))
                {
                    //  New Note Timestamp
                    if (curNote != null)
                    {
                        // The previous entry's body is written just before curNote is replaced,
                        // and trimming drops blank lines at its start and end.
                        curNote.Note = sbNote.ToString().Trim();
                        sbNote.Clear();
                    }
                    curNote = new NoteData();
                    curNote.Subject = sSubject;
                    curNote.Timestamp = dtTimestamp;
                    curNote.NoteType = sNoteType;
                    curNote.NoteFormat = noteFormat;
                    // Entries are added as soon as they are created, and their Note field is
                    // filled in later through the same object.
                    retVal.Add(curNote);
                }
                else
                {
                    //  Continuation of the previous note
                    if (curNote == null)
                    {
                        //  No timstamp at begining of note, so just add the note to the subject
                        curNote = new NoteData();
                        // Text before any header becomes a header-less entry whose subject is that
                        // first line, so an empty first line gives an empty subject; the lines
                        // after it form its body.
                        curNote.Subject = sLine;
                        curNote.NoteFormat = ContactNotes.NoteFormat.None;
                        retVal.Add(curNote);
                    }
                    else
                    {
                        // Lines are rejoined with "\r\n". A blank line that arrives while the body
                        // is still empty appends nothing, so leading blank lines vanish.
                        if (sbNote.Length > 0)
                        {
                            sbNote.Append("\r\n");
                        }
                        sbNote.Append(sLine);
                    }
                }
            }

            // Flushes the last entry's body; an entry with no body lines keeps Note as null rather
            // than "".
            if (sbNote.Length > 0 && curNote != null)
            {
                curNote.Note = sbNote.ToString().Trim();
            }

            return retVal;
        }

        //  Parse a line and determine if it is the start of a new note (timestamp at the front)
        private static bool ParseNoteHeader(string sLine, List<ContactNotes.NoteFormat> listAllowedFormats, out DateTime dtTimestamp, out string sNoteType,
            out string sSubject, out ContactNotes.NoteFormat noteFormat)
        {
            // Every output gets a default first, so a false return still leaves MinValue, empty
            // strings and None.
            dtTimestamp = DateTime.MinValue;
            sNoteType = "";
            sSubject = "";
            noteFormat = ContactNotes.NoteFormat.None;

            if (String.IsNullOrWhiteSpace(sLine))
            {
                return false;
            }

            bool bRetVal = false;
            int iSubjectIndex = -1;

            //  Check for CL format.  Start of a new note
            //  Timestamp - <(type)> - Note,[contents]
            //  2018-03-21 16:03 LUNCH 11:00 – 1.5 (Hourly)

            //  Check for DPC format
            //  3/12/2018:  Subject
            int iFirstColon = sLine.IndexOf(":");
            // iDateColon keeps the position of the first colon even when iFirstColon later moves
            // to a second colon.
            int iDateColon = iFirstColon;

            if (iFirstColon > 0)
            {
                // A second colon within nine characters of the first marks a time inside the date,
                // so the split point moves to it. Example: "3/12/2018 10:15: Hi" has colons at 12
                // and 15; 15 < 22, so the date text becomes "3/12/2018 10:15".
                int iSecondColon = sLine.IndexOf(":", iFirstColon + 1);

                if (iSecondColon >= 0 && iSecondColon < iFirstColon + 10) //  So I suppose this makes a hard limit at an AM/PM and 3-4 character timezone.. assuming there are seconds at the end
                {
                    iFirstColon = iSecondColon;
                }
            }

            int iFirstParen = sLine.IndexOf("(");
            
            if (iFirstColon >= 0)
            {
                iSubjectIndex = iFirstColon;
            }

            // An opening parenthesis after the split colon becomes the new split point, so the
            // date text stops before "(type)". A parenthesis before that colon does not move the
            // split.
            if (iFirstParen >= 0 && iFirstParen > iFirstColon)
            {
                iSubjectIndex = iFirstParen;
            }

            //  Check for YouCalled: which doesn't have a colon, but is the last bit of the string after the parenthesis
            if (iSubjectIndex < 0 && iDateColon > 0)
            {
                iSubjectIndex = iFirstParen;
            }

            // The date prefix must be shorter than 25 characters, so a colon or parenthesis far
            // into an ordinary line does not make it a header.
            if (iSubjectIndex >= 0 && iSubjectIndex < 25)
            {
                // These checks run in order, and a later match overwrites an earlier one. Example:
                // "3/12/2018 (Call) Hello" has no colon (-1) and a parenthesis at 10, so DateDPC
                // is chosen first and then -1 < 10 switches it to CL. "3/12/2018: Hello" splits at
                // the colon itself and ends as DateDPC.
                if (iFirstColon < 0)
                {
                    noteFormat = ContactNotes.NoteFormat.DateDPC;
                }

                if (iFirstColon < iSubjectIndex)
                {
                    noteFormat = ContactNotes.NoteFormat.CL;
                }

                if (iFirstColon == iSubjectIndex)
                {
                    noteFormat = ContactNotes.NoteFormat.DateDPC;
                }

                string sDate = sLine.Substring(0, iSubjectIndex).Trim();

                // A date ending in "a" or "p" gets "m" appended, so "10:15a" becomes "10:15am".
                // The format then becomes DateTimeDPC whatever was chosen before.
                if (sDate.EndsWith("a") || sDate.EndsWith("p"))
                {
                    sDate += "m";
                    noteFormat = ContactNotes.NoteFormat.DateTimeDPC;
                }

                // The format is checked before the date is parsed, so a disallowed format rejects
                // the line even when the date is valid. listAllowedFormats must not be null once a
                // line reaches this point.
                if (!listAllowedFormats.Contains(noteFormat))
                {
                    return false;
                }

                DateTime dtTemp = DateTime.MinValue;

                // This TryParse overload uses the current culture, so the prefixes accepted as
                // dates depend on it.
                if (DateTime.TryParse(sDate, out dtTemp))
                {
                    // The parsed ticks are kept unchanged and only labelled Local; no time-zone
                    // shift is applied.
                    dtTemp = new DateTime(dtTemp.Ticks, DateTimeKind.Local);
                    dtTimestamp = dtTemp;

                    if (iFirstParen >= 0)
                    {
                        int iCloseParen = sLine.IndexOf(")", iFirstParen);

                        if (iCloseParen >= 0)
                        {
                            iCloseParen++;
                            // In "3/12/2018 (Call) Hello" the parentheses are at 10 and 15, so
                            // iCloseParen becomes 16 and the slice "(Call)" is stripped to "Call".
                            sNoteType = sLine.Substring(iFirstParen, iCloseParen - iFirstParen);
                            sNoteType = sNoteType.Trim();

                            if (sNoteType.StartsWith("(") && sNoteType.EndsWith(")"))
                            {
                                sNoteType = sNoteType.Substring(1, sNoteType.Length-2);
                            }

                            // The subject starts one character past iCloseParen, which skips the
                            // character right after ")". In the example that is the space at 16,
                            // leaving "Hello".
                            if (iCloseParen + 1 >= sLine.Length)
                            {
                                sSubject = "";
                            }
                            else
                            {
                                sSubject = sLine.Substring(iCloseParen + 1);
                            }

                            sSubject = sSubject.Trim();
                        }
                        else
                        {
                            //  Not sure why this happens. Only know parenthesis means notetype follows
                            if (iSubjectIndex + 1 >= sLine.Length)
                            {
                                sSubject = "";
                            }
                            else
                            {
                                // With no closing parenthesis no type is taken, and the subject is
                                // everything after the split point, including the "(".
                                sSubject = sLine.Substring(iSubjectIndex + 1);
                            }
                            sSubject = sSubject.Trim();
                        }
                    }
                    else
                    {
                        // With no parenthesis at all, the subject is whatever follows the split
                        // colon, trimmed; a line that ends at the colon gives an empty subject.
                        if (iSubjectIndex + 1 >= sLine.Length)
                        {
                            sSubject = "";
                        }
                        else
                        {
                            sSubject = sLine.Substring(iSubjectIndex + 1);
                        }
                        sSubject = sSubject.Trim();
                    }

                    // True is returned only when the date parsed, so a short prefix that is not a
                    // valid date leaves the line as body text.
                    bRetVal = true;
                }
            }

            return bRetVal;
        }

        //  Convert the various parts of a note entry back into a real Note string, based on the specified format
        public static string NoteEntryToNote(string sSubject, string sNote, string sNoteType, DateTime dtTimestamp, ContactNotes.NoteFormat noteFormat)
        {
            // Returns null when both subject and body are blank, even if a type or a timestamp is
            // given.
            if (String.IsNullOrWhiteSpace(sSubject) && String.IsNullOrWhiteSpace(sNote))
            {
                return null;
            }

            string sRetVal = "";
            
            if (sSubject == null)
            {
                sSubject = "";
            }

            if (sNote == null)
            {
                sNote = "";
            }

            if (sNoteType == null)
            {
                sNoteType = "";
            }

            string sTime = null; 

            // MinValue is kept as the marker for "no timestamp"; any other value is converted to
            // local time before it is formatted.
            dtTimestamp = dtTimestamp == DateTime.MinValue ? dtTimestamp : dtTimestamp.ToLocalTime();

            if (dtTimestamp != DateTime.MinValue)
            {
                // None prints no time. CL and any unlisted format use the current culture's "g"
                // short date and time, and the two DPC formats use DateTimeFormatter.
                switch (noteFormat)
                {
                    case ContactNotes.NoteFormat.None:
                        break;

                    case ContactNotes.NoteFormat.CL:
                    default:
                        sTime = dtTimestamp.ToString("g");
                        break;

                    case ContactNotes.NoteFormat.DateDPC:
                        sTime = DateTimeFormatter.ShortDate(dtTimestamp);
                        break;

                    case ContactNotes.NoteFormat.DateTimeDPC:
                        sTime = DateTimeFormatter.ShortDateTime(dtTimestamp);
                        break;
                }
            }

            //  Remove any leading and trailing whitespace/return characters
            sSubject = sSubject.Trim();
            sNote = sNote.Trim();
            sNoteType = sNoteType.Trim();

            //  Generate the timestamp
            if (!String.IsNullOrWhiteSpace(sTime))
            {
                sRetVal += sTime;
            }

            //  Only DPC formatted notes have a note type
            if (sNoteType.Length > 0)
            {
                if (sRetVal.Length > 0)
                {
                    sRetVal += " ";
                }

                sRetVal += "(" + sNoteType + ")";
            }

            // Non-CL formats close the header with a colon, but only when a time was printed.
            // Example with type "Call" and subject "Hello": CL gives "<time> (Call) Hello", while
            // DateDPC gives "<date> (Call): Hello".
            if (noteFormat != ContactNotes.NoteFormat.CL && !String.IsNullOrWhiteSpace(sTime))
            {
                sRetVal += ":";
  
            }

            //  Generate the subject
            if (sSubject.Length > 0 && sRetVal.Length > 0)
            {
                sRetVal += " ";
            }

            sRetVal += sSubject;

            //  Generate the note
            if (!String.IsNullOrWhiteSpace(sNote))
            {
                if (sRetVal.Length > 0)
                {
                    // The body goes after "\r\n" only when something comes before it; Parse splits
                    // it back into separate lines.
                    sRetVal += "\r\n";
                }

                sRetVal += sNote;
            }

            return sRetVal;
        }

        /// <summary>
        /// Sorts two note lists by content. Entries of listContactNotes missing from
        /// listContactField go to listDeleted and the rest go to listSame; entries of
        /// listContactField missing from listContactNotes go to listAdded. Each item is checked
        /// against the whole other list with Equals, so the cost grows with the product of the two
        /// list sizes.
        /// </summary>
        public static void CompareNoteList(List<NoteData> listContactNotes, List<NoteData> listContactField,
            out List<NoteData> listDeleted, out List<NoteData> listAdded, out List<NoteData> listSame)
        {
            listDeleted = null;
            listAdded = null;
            listSame = null;

            // When both inputs are null or empty, all three outputs stay null rather than empty
            // lists.
            if ((listContactNotes == null || listContactNotes.Count == 0) && (listContactField == null || listContactField.Count == 0))
            {
                return;
            }

            if (listContactNotes == null)
            {
                // A null list on just one side is treated as empty, so every entry on the other
                // side ends up deleted or added.
                listContactNotes = new List<NoteData>();
            }

            if (listContactField == null)
            {
                listContactField = new List<NoteData>();
            }

            listDeleted = new List<NoteData>();
            listAdded = new List<NoteData>();
            listSame = new List<NoteData>();

            //  Any entries in ContactNotes that do not exist in ContactField are deleted
            foreach (NoteData noteField1 in listContactNotes)
            {
                bool bFound = false;

                foreach (NoteData noteField2 in listContactField)
                {
                    // Duplicates are not paired off, so two equal entries on one side both match a
                    // single entry on the other side.
                    if (noteField1.Equals(noteField2))
                    {
                        bFound = true;
                        break;
                    }
                }

                if (bFound == false)
                {
                    listDeleted.Add(noteField1);
                }
                else
                {
                    // listSame holds the objects from listContactNotes, not their matches from
                    // listContactField.
                    listSame.Add(noteField1);
                }
            }

            //  Any entries in the ContactField that do not exist in ContactNotes are new notes
            foreach (NoteData noteField1 in listContactField)
            {
                bool bFound = false;

                foreach (NoteData noteField2 in listContactNotes)
                {
                    if (noteField1.Equals(noteField2))
                    {
                        bFound = true;
                        break;
                    }
                }

                if (bFound == false)
                {
                    listAdded.Add(noteField1);
                }
            }
        }

        /// <summary>
        /// One parsed note entry. The parser never reads or sets ID, and ID takes no part in
        /// Equals, GetHashCode or ToString.
        /// </summary>
        public class NoteData
        {
            public long ID;
            /// <summary>
            /// MinValue means the entry had no header timestamp.
            /// </summary>
            public DateTime Timestamp = DateTime.MinValue;
            public string Subject;
            public string Note;
            public string NoteType;
            
            public string SubjectNoHTML
            {
                get
                {
                    // Removes only the listed bold, italic, underline and list tags, in any letter
                    // case; other markup, and tags that carry attributes, stay in place.
                    string sStripped = Subject;
                    if (sStripped != null)
                    {
                        sStripped = sStripped.Replace("<b>", "", StringComparison.InvariantCultureIgnoreCase);
                        sStripped = sStripped.Replace("</b>", "", StringComparison.InvariantCultureIgnoreCase);
                        sStripped = sStripped.Replace("<i>", "", StringComparison.InvariantCultureIgnoreCase);
                        sStripped = sStripped.Replace("</i>", "", StringComparison.InvariantCultureIgnoreCase);
                        sStripped = sStripped.Replace("<u>", "", StringComparison.InvariantCultureIgnoreCase);
                        sStripped = sStripped.Replace("</u>", "", StringComparison.InvariantCultureIgnoreCase);
                        sStripped = sStripped.Replace("<ul>", "", StringComparison.InvariantCultureIgnoreCase);
                        sStripped = sStripped.Replace("</ul>", "", StringComparison.InvariantCultureIgnoreCase);
                        sStripped = sStripped.Replace("<ol>", "", StringComparison.InvariantCultureIgnoreCase);
                        sStripped = sStripped.Replace("</ol>", "", StringComparison.InvariantCultureIgnoreCase);
                        sStripped = sStripped.Replace("<li>", "", StringComparison.InvariantCultureIgnoreCase);
                        sStripped = sStripped.Replace("</li>", "", StringComparison.InvariantCultureIgnoreCase);
                    }
                    return sStripped;
                }
            }

            public ContactNotes.NoteFormat NoteFormat;

            public override bool Equals(object obj)
            {
                if (obj == null || !(obj is NoteData))
                {
                    return false;
                }

                NoteData ndOther = (NoteData)obj;

                // Subjects match if they are equal as given or equal after SubjectNoHTML, so
                // "<b>Hi</b>" equals "Hi". Timestamp, body, type and format must match exactly,
                // and a null string equals only null.
                if (Timestamp == ndOther.Timestamp
                    && (String.Equals(Subject, ndOther.Subject) || String.Equals(SubjectNoHTML, ndOther.SubjectNoHTML))
                    && String.Equals(Note, ndOther.Note)
                    && String.Equals(NoteType, ndOther.NoteType)
                    && this.NoteFormat == ndOther.NoteFormat)
                {
                    return true;
                }

                return false;
            }

            public override int GetHashCode()
            {
                // Sums the field hashes, with null strings adding 0; like Equals, it leaves ID
                // out.
                return 0
                    + (Subject != null ? Subject.GetHashCode() : 0)
                    + (Note != null ? Note.GetHashCode() : 0)
                    + (NoteType != null ? NoteType.GetHashCode() : 0)
                    + Timestamp.GetHashCode()
                    + NoteFormat.GetHashCode();
            }

            public override string ToString()
            {
                string sRetVal = "";

                // Only the timestamp, in the culture's "g" form, and the subject are shown. The
                // body and type are left out, and a MinValue timestamp is skipped.
                if (Timestamp != DateTime.MinValue)
                {
                    sRetVal += Timestamp.ToString("g");
                }

                if (!String.IsNullOrWhiteSpace(Subject))
                {
                    if (sRetVal.Length > 0)
                    {
                        sRetVal += " ";
                    }

                    sRetVal += Subject;
                }

                return sRetVal;
            }
        }
    }
}
