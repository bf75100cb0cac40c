/*
 * Pulls contact details out of an email signature, and the first event date and time out of a
 * message body. ParseFooter splits the footer into lines and drops separator and "Sent from my"
 * lines. It then takes the first phone number and web address it finds, hands the remaining lines
 * to ParseAddress, and reads a name, job title and company from what is left; each step blanks the
 * lines it used, so the order matters. ParseEventInfo runs every BaseDateTimeSearch in
 * AlternateSearches over the body, keeps the match nearest the start, and otherwise falls back to
 * DateTime.TryParse on single lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Holds only static members and nested types; the lazily built search list is its only shared
    /// state.
    /// </summary>
    public class EmailParserHelper
    {
        /// <summary>
        /// Result of ParseFooter; each field ends up either a non-blank string or null, because
        /// ParseFooter turns blank values into null before returning.
        /// </summary>
        public class FooterInfo
        {
            public string Name;
            public string Company;
            /// <summary>
            /// May span several lines joined by "\n" when ParseAddress combined more than one line.
            /// </summary>
            public string Address;
            /// <summary>
            /// Kept as written in the line, with its spaces and punctuation, such as "(555)
            /// 555-1234".
            /// </summary>
            public string Phone;
            public string JobTitle;
            public string Website;
        }

        /// <summary>
        /// Returns true with a filled FooterInfo whenever at least one line survives the cleanup,
        /// even if no field could be read. Returns false with null for a blank footer or one made
        /// only of separator and "Sent from my" lines.
        /// </summary>
        public static bool ParseFooter(string sFooter, out FooterInfo footerInfo)
        {
            bool bSuccess = false;
            FooterInfo info = new FooterInfo();
            List<string> listLines = null;
            int iLineCount = 0;
            int i = 0;

            string sRemainingLine = null;

            if (!string.IsNullOrWhiteSpace(sFooter))
            {
                listLines = Utility.StringToList(sFooter, "\n");
                if ((listLines != null) && (listLines.Count > 0))
                {
                    iLineCount = listLines.Count;
                    // Walks backwards so RemoveAt does not shift lines still to be visited.
                    i = iLineCount - 1;
                    while (i >= 0)
                    {
                        string sLine = listLines[i];

                        // A line that is blank, or made only of dashes, only of asterisks or only
                        // of underscores (with spaces), counts as a separator and is dropped;
                        // "-----" and "***" go, but "-*-" stays because it mixes two characters.
                        if (sLine.Replace("-", "").Trim().Length == 0 || sLine.Replace("*", "").Trim().Length == 0 || sLine.Replace("_", "").Trim().Length == 0)
                        {
                            listLines.RemoveAt(i);
                        }
                        else if (sLine.IndexOf("Sent from my", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            // Any line containing this phrase, in any case, is dropped whole,
                            // together with any text around it.
                            listLines.RemoveAt(i);
                        }

                        i--;
                    }
                }

                // Checked again because the cleanup above may have removed every line.
                if ((listLines != null) && (listLines.Count > 0))
                {
                    iLineCount = listLines.Count;
                    i = 0;

                    // Look for Phone and Web lines and remove them from the remaining lines.
                    while (i < iLineCount)
                    {
                        sRemainingLine = listLines[i];
                        if (IsPhoneLine(sRemainingLine) && string.IsNullOrWhiteSpace(info.Phone))
                        {
                            info.Phone = ParsePhone(sRemainingLine, out sRemainingLine);
                        }
                        if (IsWebLine(sRemainingLine) && string.IsNullOrEmpty(info.Website))
                        {
                            info.Website = ParseWeb(sRemainingLine, out sRemainingLine);
                        }
                        // A line from which anything was taken is blanked whole, so leftover text
                        // such as that "|" is dropped rather than read later as a name or address
                        // line.
                        if (!sRemainingLine.Equals(listLines[i]))
                        {
                            // Mark the line for deletion
                            listLines[i] = "";
                        }
                        i++;
                    }

                    // Blank lines must go before ParseAddress, which picks lines by position and
                    // count.
                    RemoveBlankLines(listLines);

                    // ParseAddress blanks the lines it used; the next RemoveBlankLines closes
                    // those gaps so the name line sits at index 0.
                    info.Address = ParseAddress(listLines);

                    RemoveBlankLines(listLines);

                    string sJobTitle;
                    // Name, company and job title are read only when one or two lines remain; with
                    // three or more left they stay unset.
                    if (listLines.Count == 1)
                    {
                        // A single line gives the name and, after its last comma, the job title;
                        // see ParseName.
                        info.Name = ParseName(listLines[0], out info.JobTitle, false, false);
                    }
                    else if (listLines.Count == 2)
                    {
                        // With two lines, a title found on the first line is kept ahead of one
                        // from the second.
                        info.Name = ParseName(listLines[0], out sJobTitle, false, false);
                        if (!string.IsNullOrWhiteSpace(sJobTitle))
                        {
                            info.JobTitle = sJobTitle;
                        }
                        // When the first line already gave a title, the whole second line becomes
                        // the company; otherwise a "Title, Company" line is split, as in "Sales
                        // Manager, Acme Widgets" giving company "Acme Widgets" and title "Sales
                        // Manager".
                        info.Company = ParseName(listLines[1], out sJobTitle, !string.IsNullOrWhiteSpace(info.JobTitle), true);
                        if (string.IsNullOrWhiteSpace(info.JobTitle))
                        {
                            info.JobTitle = sJobTitle;
                        }
                    }

                    bSuccess = true;
                }
            }

            // Blank strings, including the "" ParseAddress returns when nothing passes IsAddress,
            // become null here.
            if (info != null)
            {
                info.Name = !string.IsNullOrWhiteSpace(info.Name) ? info.Name : null;
                info.Company = !string.IsNullOrWhiteSpace(info.Company) ? info.Company : null;
                info.JobTitle = !string.IsNullOrWhiteSpace(info.JobTitle) ? info.JobTitle : null;
                info.Address = !string.IsNullOrWhiteSpace(info.Address) ? info.Address : null;
                info.Phone = !string.IsNullOrWhiteSpace(info.Phone) ? info.Phone : null;
                info.Website = !string.IsNullOrWhiteSpace(info.Website) ? info.Website : null;
            }
            if (bSuccess)
            {
                footerInfo = info;
            }
            else
            {
                footerInfo = null;
            }
            return bSuccess;
        }

        /// <summary>
        /// Counts characters that char.IsDigit accepts; "(", "-" and "+" are not counted, so "(555)
        /// 555-1234" gives 10.
        /// </summary>
        private static int CountNumbers(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
            {
                return 0;
            }

            int iNumbers = 0;

            foreach (char c in sValue)
            {
                if (char.IsDigit(c))
                {
                    iNumbers++;
                }
            }

            return iNumbers;
        }

        /// <summary>
        /// ParseAddress treats a last line with two or more commas as a candidate one-line address.
        /// </summary>
        private static int CountCommas(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
            {
                return 0;
            }

            int iCommas = 0;

            foreach (char c in sValue)
            {
                if (c == ',')
                {
                    iCommas++;
                }
            }

            return iCommas;
        }

        /// <summary>
        /// Counts the words GetWords finds with its default separators, so "Doe, Jane" counts as 2.
        /// </summary>
        private static int CountWords(string sLine)
        {
            if (string.IsNullOrWhiteSpace(sLine))
            {
                return 0;
            }

            List<string> words = GetWords(sLine);
            if (words == null)
            {
                return 0;
            }

            return words.Count;
        }

        /// <summary>
        /// Splits only on the space character and, unless bCommaCountsAsSeparator is false, on
        /// commas; tabs stay inside words. Runs of separators give no empty words, so "Jane  Doe,
        /// CEO" gives "Jane", "Doe", "CEO", or "Jane", "Doe,", "CEO" with commas kept. Callers
        /// check for a blank line first, since a null line would throw on Length.
        /// </summary>
        private static List<string> GetWords(string sLine, bool bCommaCountsAsSeparator=true)
        {
            List<string> listWords = new List<string>();
            int i = 0;
            int iLength = sLine.Length;
            string sWord = "";

            for (i = 0; i < iLength; i++)
            {
                if ((sLine[i] != ' ') && ((!bCommaCountsAsSeparator) || (sLine[i] != ',')))
                {
                    sWord += sLine[i];
                }
                else
                {
                    if (sWord.Length > 0)
                    {
                        listWords.Add(sWord);
                    }
                    sWord = "";
                }
            }
            if (sWord.Length > 0)
            {
                listWords.Add(sWord);
            }
            // Drops words made only of other whitespace, such as a lone tab, which the split above
            // keeps.
            if ((listWords != null) && (listWords.Count > 0))
            {
                for (i = listWords.Count - 1; i >= 0; i--)
                {
                    if (string.IsNullOrWhiteSpace(listWords[i]))
                    {
                        listWords.RemoveAt(i);
                    }
                }
            }
            return listWords;
        }

        /// <summary>
        /// A line is a phone line exactly when ParsePhone finds a number in it; the remainder it
        /// returns is discarded.
        /// </summary>
        private static bool IsPhoneLine(string sLine)
        {
            if (string.IsNullOrWhiteSpace(sLine))
            {
                return false;
            }

            string sJunk = null;
            string sPhone = ParsePhone(sLine, out sJunk);

            if (!string.IsNullOrWhiteSpace(sPhone))
            {
                return true;
            }

            return false;
        }

        private static bool IsWebLine(string sLine)
        {
            if ((sLine.IndexOf(".com", StringComparison.InvariantCultureIgnoreCase) >= 0)
                || (sLine.IndexOf(".edu", StringComparison.InvariantCultureIgnoreCase) >= 0)
                || (sLine.IndexOf(".gov", StringComparison.InvariantCultureIgnoreCase) >= 0)
                || (sLine.IndexOf("http://", StringComparison.InvariantCultureIgnoreCase) >= 0)
                || (sLine.IndexOf("https://", StringComparison.InvariantCultureIgnoreCase) >= 0))
            {
                return true;
            }

            return false;
        }

        private static string ParsePhone(string sLine, out string sRemainingLine)
        {
            if (string.IsNullOrWhiteSpace(sLine))
            {
                sRemainingLine = sLine;
                return null;
            }

            string sPhone = "";
            List<string> listWords = GetWords(sLine);
            string sFirstWord = null;
            string sLastWord = null;

            foreach (string word in listWords)
            {
                if ((CountNumbers(word) > 0) && (word.Length <= 20) && (word.IndexOf("www.", StringComparison.InvariantCultureIgnoreCase) < 0))
                {
                    if (sFirstWord == null)
                    {
                        sFirstWord = word;
                    }
                    sPhone += word;
                    sLastWord = word;
                    // Stopping at ten digits leaves later digit words on the line in the
                    // remainder.
                    if (CountNumbers(sPhone) >= 10)
                    {
                        break;
                    }
                }
                else if (!word.Equals("-") && !word.Equals("(") && !word.Equals(")") && !word.Equals("+"))
                {
                    // sLastWord is left as is; it is read only after a later run reaches ten
                    // digits, which sets it again.
                    sPhone = "";
                    sFirstWord = null;
                }
            }

            // The 20-character limit also applies to the joined words. For "(555) 555-1234" the
            // words "(555)" and "555-1234" join to "(555)555-1234", 13 characters with 10 digits.
            // The first word is at 0, the last word is searched from 0 + (13 - 8) = 5 and found at
            // 6, so the substring takes 6 + 8 = 14 characters and returns "(555) 555-1234".
            if ((CountNumbers(sPhone) >= 10) && (sPhone.Length <= 20))
            {
                int iFirstIndex = sLine.IndexOf(sFirstWord);

                int iLastIndex = sLine.IndexOf(sLastWord, iFirstIndex + (sPhone.Length - sLastWord.Length));
                sPhone = sLine.Substring(iFirstIndex, (iLastIndex - iFirstIndex) + sLastWord.Length);
            }
            else
            {
                sPhone = "";
            }

            if (!string.IsNullOrWhiteSpace(sPhone))
            {
                sRemainingLine = sLine.Replace(sPhone, "").Trim();
            }
            else
            {
                sRemainingLine = sLine;
            }

            return sPhone;
        }

        /// <summary>
        /// Returns the first word, split on spaces and commas, that IsWebLine accepts, or "" if
        /// none, and removes every copy of it from the line for sRemainingLine; a blank line
        /// returns null.
        /// </summary>
        private static string ParseWeb(string sLine, out string sRemainingLine)
        {
            if (string.IsNullOrWhiteSpace(sLine))
            {
                sRemainingLine = sLine;
                return null;
            }


            string sWeb = "";
            List<string> listWords = GetWords(sLine);

            foreach (string word in listWords)
            {
                if (IsWebLine(word))
                {
                    sWeb = word;
                    break;
                }
            }

            if (!string.IsNullOrWhiteSpace(sWeb))
            {
                sRemainingLine = sLine.Replace(sWeb, "").Trim();
            }
            else
            {
                sRemainingLine = sLine;
            }

            return sWeb;
        }

        /// <summary>
        /// True when the line holds at least two consecutive words that have no digits and are
        /// longer than one character. "Jane Doe" passes, "J Doe" fails because "J" breaks the run,
        /// and "Jane Doe 3" passes on its first two words.
        /// </summary>
        private static bool IsNameLine(string sLine)
        {
            if (string.IsNullOrWhiteSpace(sLine))
            {
                return false;
            }

            bool bMatched = false;
            int iCountInRow = 0;
            int iLargest = 0;

            foreach (string word in GetWords(sLine))
            {
                if ((CountNumbers(word) == 0) && (word.Length > 1))
                {
                    iCountInRow++;
                }
                else
                {
                    if (iCountInRow > iLargest)
                    {
                        iLargest = iCountInRow;
                    }
                    iCountInRow = 0;
                }
            }
            // The last run is closed here, since no non-matching word follows it.
            if (iCountInRow > iLargest)
            {
                iLargest = iCountInRow;
            }
            if (iLargest >= 2)
            {
                bMatched = true;
            }

            return bMatched;
        }

        /// <summary>
        /// Removes from the end so each RemoveAt leaves the indices still to be checked unchanged.
        /// </summary>
        private static void RemoveBlankLines(List<string> list)
        {
            int i = 0;

            for (i = list.Count - 1; i >= 0; i--)
            {
                if (string.IsNullOrWhiteSpace(list[i]))
                {
                    list.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Accepts text only when Database.Contacts.ParseAddress succeeds and at least three of its
        /// five parts (two address lines, city, state, zip) are non-blank, so a result with only a
        /// street and a city is rejected.
        /// </summary>
        private static bool IsAddress(string sAddress)
        {
            if (string.IsNullOrWhiteSpace(sAddress))
            {
                return false;
            }

            bool bIsAddress = false;

            string sAddress1 = null;
            string sAddress2 = null;
            string sCity = null;
            string sState = null;
            string sZip = null;

            int iCount = 0;
            if (Database.Contacts.ParseAddress(sAddress, out sAddress1, out sAddress2, out sCity, out sState, out sZip))
            {
                iCount += !string.IsNullOrWhiteSpace(sAddress1) ? 1 : 0;
                iCount += !string.IsNullOrWhiteSpace(sAddress2) ? 1 : 0;
                iCount += !string.IsNullOrWhiteSpace(sCity) ? 1 : 0;
                iCount += !string.IsNullOrWhiteSpace(sState) ? 1 : 0;
                iCount += !string.IsNullOrWhiteSpace(sZip) ? 1 : 0;
                if (iCount >= 3)
                {
                    bIsAddress = true;
                }
            }

            return bIsAddress;
        }

        /// <summary>
        /// Looks for the address after the first line, which is left for the name. With four or
        /// more lines it also skips the second line, which is left for the company. On a match it
        /// blanks the lines used so ParseFooter can drop them. It returns null for fewer than two
        /// lines, and null or "" when nothing passes IsAddress.
        /// </summary>
        private static string ParseAddress(List<string> listLines)
        {
            if ((listLines == null) || (listLines.Count == 0))
            {
                return null;
            }

            if (listLines.Count < 2)
            {
                // No address probably just the name.
                return null;
            }

            string sAddress = null;

            // Two lines: only the second is tried, as a one-line address.
            if (listLines.Count == 2)
            {
                sAddress = listLines[1];
                if (IsAddress(sAddress))
                {
                    listLines[1] = "";
                }
                else
                {
                    sAddress = null;
                }
            }
            else if (listLines.Count == 3)
            {
                // Three lines: a last line with two or more commas is first tried alone, which
                // keeps the middle line for the company. If that fails, or there are fewer commas,
                // the last two lines are tried together, joined by "\n".
                if (CountCommas(listLines[2]) >= 2)
                {
                    sAddress = listLines[2];
                    if (IsAddress(sAddress))
                    {
                        listLines[2] = "";
                    }
                    else
                    {
                        sAddress = "";
                    }
                }
                if (string.IsNullOrWhiteSpace(sAddress))
                {
                    sAddress = listLines[1] + "\n" + listLines[2];
                    if (IsAddress(sAddress))
                    {
                        listLines[1] = "";
                        listLines[2] = "";
                    }
                    else
                    {
                        sAddress = "";
                    }
                }
            }
            else if (listLines.Count >= 4)
            {
                // Four or more lines: everything from index 2 to the end is joined and tried as
                // one address, and indexes 0 and 1 are never part of it. sAddress starts as null,
                // which C# concatenation treats as empty.
                for (int i = 2; i < listLines.Count; i++)
                {
                    sAddress += listLines[i] + "\n";
                }

                sAddress = sAddress.Trim();
                if (IsAddress(sAddress))
                {
                    for (int i = 2; i < listLines.Count; i++)
                    {
                        listLines[i] = "";
                    }
                }
                else
                {
                    sAddress = "";
                }
            }

            return sAddress;
        }

        /// <summary>
        /// Returns the name part of a line and, through sJobTitle, any title after its last comma.
        /// A non-company line that fails IsNameLine yields nothing. A line of at most two words, a
        /// line without a comma, and any line read when bJobTitleAlreadySet is true come back whole
        /// with no title.
        /// </summary>
        private static string ParseName(string sLine, out string sJobTitle, bool bJobTitleAlreadySet, bool bIsCompany)
        {
            if (string.IsNullOrWhiteSpace(sLine))
            {
                sJobTitle = null;
                return null;
            }


            // Company lines skip the IsNameLine test, so a one-word company such as "Acme" is
            // accepted whole.
            if (!IsNameLine(sLine) && !bIsCompany)
            {
                sJobTitle = null;
                return null;
            }

            List<string> words = GetWords(sLine);
            string sName = null;
            int iCommaIndex = sLine.LastIndexOf(",");
            string sJob = null;
            // The suffix match is exact and case-sensitive: "Inc" and "Inc." are rejoined to the
            // name, while "inc." is treated as a title.
            List<string> listSuffixes = new List<string>();
            listSuffixes.Add("Inc");
            listSuffixes.Add("Inc.");

            // Two words or fewer are kept whole, so "Doe, Jane" stays the name with no title.
            if (words.Count <= 2)
            {
                sName = sLine;
            }
            else if (iCommaIndex < 0)
            {
                sName = sLine;
            }
            else if (!bJobTitleAlreadySet)
            { 
                // We assume everything before the comma is the name. Everything after the comma is the JobTitle.
                sName = sLine.Substring(0, iCommaIndex).Trim();
                // "Jane Doe, Sales Manager" gives name "Jane Doe" and title "Sales Manager"; only
                // the last comma splits, so "Doe, Jane, Sales Manager" gives name "Doe, Jane".
                sJob = sLine.Substring(iCommaIndex + 1).Trim();
                // "Acme Widgets, Inc." stays whole as the name, rebuilt with ", " between the
                // trimmed parts.
                if (listSuffixes.Contains(sJob))
                {
                    sName = sName + ", " + sJob;
                    sJob = null;
                }
                // On a company line the order is taken as "Title, Company", so the two parts are
                // swapped.
                if (bIsCompany && !string.IsNullOrWhiteSpace(sName) && !string.IsNullOrWhiteSpace(sJob))
                {
                    string sSwap = sName;
                    sName = sJob;
                    sJob = sSwap;
                }
            }
            else
            {
                sName = sLine;
            }

            sJobTitle = sJob;
            return sName;
        }

        public static void Test()
        {
            TestPhone();
            TestFull();
        }

        private static void TestPhone()
        {
            string sRemainder = null;
            string sWeb = null;

            ParsePhone("555-555-1234 | www.supercompany.com", out sRemainder);
            ParsePhone("(555) 555-1234 | www.supercompany.com", out sRemainder);
            ParsePhone("www.supercompany.com | (555) 555-1234", out sRemainder);
            ParseWeb(sRemainder, out sWeb);
            // No digits, so "" is returned and the remainder is the whole line.
            ParsePhone("Super Person", out sRemainder);
        }

        private static void TestFull()
        {

        }

        /// <summary>
        /// DateTime.MinValue in either time means not set. Timezone is set only when GetTimeZone
        /// resolves a name, and then every time that was set holds UTC.
        /// </summary>
        public class EventInfo
        {
            public DateTime StartTime = DateTime.MinValue;
            public DateTime EndTime = DateTime.MinValue;
            public TimeZoneInfo Timezone;
        }

        /// <summary>
        /// Base for one date/time pattern. A subclass overrides Expression with its regular
        /// expression and CheckMatch with the code that turns a match into an EventInfo, using the
        /// protected helpers below. Each subclass calls base.CheckMatch first and builds its own
        /// result only when that returns null, which the base version always does.
        /// </summary>
        private class BaseDateTimeSearch
        {
            private const string TAG = "BaseDateTimeSearch";

            protected virtual string Expression { get; private set; }

            /// <summary>
            /// Returns the EventInfo from the first match, in text order, that CheckMatch accepts,
            /// and sets iStartIndex to where that match begins. Returns null with iStartIndex -1
            /// when no match is accepted.
            /// </summary>
            public EventInfo Parse(string sText, out int iStartIndex)
            {
                EventInfo info = null;

                iStartIndex = -1;

                MatchCollection matches = Regex.Matches(sText, Expression);
                if ((matches != null) && (matches.Count > 0))
                {
                    foreach (Match match in matches)
                    {
                        if (match.Success)
                        {
                            info = CheckMatch(match);
                            if (info != null)
                            {
                                iStartIndex = match.Index;
                                break;
                            }
                        }
                    }
                }

                return info;
            }

            /// <summary>
            /// Returns null; subclasses take that as the signal to parse the match themselves.
            /// </summary>
            protected virtual EventInfo CheckMatch(Match match)
            {
                return null;
            }

            /// <summary>
            /// Reads "h", "h:mm", "900" or "1000". With "pm" or "p", hours below 12 have 12 added,
            /// so "3:30" with "pm" gives 15:30, while "12" with "pm" stays 12. "am" or "a" changes
            /// only the hour 12, so "12" with "am" gives 0. A part that does not parse counts as 0.
            /// </summary>
            protected bool ParseTime(string sTime, string sAMPM, out int iHour, out int iMinute)
            {
                iHour = 0;
                iMinute = 0;

                if (string.IsNullOrWhiteSpace(sTime))
                {
                    return false;
                }

                string sHour = null;
                string sMinute = null;
                int iColon = sTime.IndexOf(":");

                // With a colon, the text after it is the minutes, so "3:30" gives hour 3 and
                // minute 30.
                if (iColon >= 0)
                {
                    sHour = sTime.Substring(0, iColon); 
                    sMinute = sTime.Substring(iColon + 1);
                }
                else if ((sTime.Length == 3) && sTime.EndsWith("00"))
                {
                    // Sometimes times will say "900" when they really mean "9:00".
                    sHour = sTime.Substring(0, 1);
                }
                else if ((sTime.Length == 4) && sTime.EndsWith("00"))
                {
                    // Sometimes times will say "1000" when they really mean "10:00".
                    sHour = sTime.Substring(0, 2);
                }
                else
                {
                    // Any other form is read whole as the hour, so "930" and "1230" give 930 and
                    // 1230 and fail the range check below; only a trailing "00" is read as a bare
                    // hour.
                    sHour = sTime;
                }
                int.TryParse(sHour, out iHour);
                if (!string.IsNullOrWhiteSpace(sMinute))
                {
                    int.TryParse(sMinute, out iMinute);
                }
                if (!string.IsNullOrWhiteSpace(sAMPM))
                {
                    if ((iHour < 12) && (sAMPM.Equals("pm", StringComparison.InvariantCultureIgnoreCase) || sAMPM.Equals("p", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        iHour += 12;
                    }
                    else if ((iHour == 12) && (sAMPM.Equals("am", StringComparison.InvariantCultureIgnoreCase) || sAMPM.Equals("a", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        iHour = 0;
                    }
                }
                // The range is checked after the am/pm shift, so "13" with "pm" stays 13 and
                // passes, while "25" fails.
                if ((iHour < 0) || (iHour >= 24) || (iMinute < 0) || (iMinute >= 60))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Replaces the time of day on dtDate with the parsed hour and minute, setting seconds
            /// and milliseconds to zero and keeping the date and Kind; a midnight date with "2:00"
            /// and "pm" becomes 14:00 the same day. When ParseTime fails, dtDate comes back as
            /// given.
            /// </summary>
            protected DateTime AddTime(DateTime dtDate, string sTime, string sAMPM)
            {
                int iHour = 0;
                int iMinute = 0;

                if (ParseTime(sTime, sAMPM, out iHour, out iMinute))
                {
                    dtDate = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, iHour, iMinute, 0, 0, dtDate.Kind);
                }

                return dtDate;
            }

            /// <summary>
            /// Builds "month day, year" and tries four exact formats with the invariant culture, so
            /// the month may be a number, a three-letter English abbreviation or a full English
            /// name. The result has Kind Local. A failed parse is logged and returns
            /// DateTime.MinValue, as a blank month or day does.
            /// </summary>
            protected DateTime ParseDate(string sMonth, string sDay, string sYear=null)
            {
                if (string.IsNullOrWhiteSpace(sMonth) || string.IsNullOrWhiteSpace(sDay))
                {
                    return DateTime.MinValue;
                }

                DateTime dtResult = DateTime.MinValue;
                System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;

                // A missing year means the current year from the local clock. A two-digit year
                // gets the first two digits of the current year in front, placing it in the
                // current century; other years pass through unchanged.
                if (string.IsNullOrWhiteSpace(sYear))
                {
                    DateTime dtNow = DateTime.Now;
                    sYear = dtNow.Year.ToString();
                }
                else if (sYear.Length == 2)
                {
                    sYear = DateTime.Now.Year.ToString().Substring(0, 2) + sYear;
                }
                // "Sept" is cut to "Sep" because the invariant abbreviation read by "MMM" has
                // three letters.
                if (sMonth.Equals("Sept", StringComparison.InvariantCultureIgnoreCase))
                {
                    sMonth = "Sep";
                }
                string sDate = sMonth + " " + sDay + ", " + sYear;
                bool bDateParsed = false;

                // For month "Feb" and day "10", the numeric formats fail and "MMM d, yyyy"
                // succeeds.
                bDateParsed = DateTime.TryParseExact(sDate, "M d, yyyy", provider, System.Globalization.DateTimeStyles.AssumeLocal, out dtResult);

                if (!bDateParsed)
                {
                    bDateParsed = DateTime.TryParseExact(sDate, "MM d, yyyy", provider, System.Globalization.DateTimeStyles.AssumeLocal, out dtResult);
                }
                if (!bDateParsed)
                {
                    bDateParsed = DateTime.TryParseExact(sDate, "MMM d, yyyy", provider, System.Globalization.DateTimeStyles.AssumeLocal, out dtResult);
                }
                if (!bDateParsed)
                {
                    bDateParsed = DateTime.TryParseExact(sDate, "MMMM d, yyyy", provider, System.Globalization.DateTimeStyles.AssumeLocal, out dtResult);
                }
                if (!bDateParsed)
                {
                    Log.d(TAG, "ParseDate(" + sMonth + ", " + sDay + ", " + sYear + ") failed");
                }
                
                return dtResult;
            }

            /// <summary>
            /// Resolves sTimeZone through the Windows-ID lookup, then the standard-ID lookup, and
            /// stores the first non-null result in info.Timezone. When a zone is found, each time
            /// that is not DateTime.MinValue is read as wall-clock time in that zone and converted
            /// to UTC, so this must run after StartTime and EndTime are set. Returns false for a
            /// blank name or an unknown zone, leaving the times as they were.
            /// </summary>
            protected bool GetTimeZone(string sTimeZone, EventInfo info)
            {
                if (string.IsNullOrWhiteSpace(sTimeZone))
                {
                    return false;
                }

                info.Timezone = TimeZoneHelper.WindowsIDToTimeZoneInfo(sTimeZone);
                if (info.Timezone == null)
                {
                    info.Timezone = TimeZoneHelper.StandardIDToTimeZoneInfo(sTimeZone);
                }
                if (info.Timezone != null)
                {
                    // We've created start/finish times using local time, but we need to set their kind to 'unspecified' so that we can convert them to UTC but tell it that it is based on the input time zone.
                    if (info.StartTime != DateTime.MinValue)
                    {
                        // Without the rebuild, the Local kind set by ParseDate would make
                        // ConvertTimeToUtc throw for any zone other than the local one;
                        // milliseconds are dropped here.
                        info.StartTime = new DateTime(info.StartTime.Year, info.StartTime.Month, info.StartTime.Day, info.StartTime.Hour, info.StartTime.Minute, info.StartTime.Second, 0, kind: DateTimeKind.Unspecified);
                        info.StartTime = TimeZoneInfo.ConvertTimeToUtc(info.StartTime, info.Timezone);
                    }
                    if (info.EndTime != DateTime.MinValue)
                    {
                        info.EndTime = new DateTime(info.EndTime.Year, info.EndTime.Month, info.EndTime.Day, info.EndTime.Hour, info.EndTime.Minute, info.EndTime.Second, 0, kind: DateTimeKind.Unspecified);
                        info.EndTime = TimeZoneInfo.ConvertTimeToUtc(info.EndTime, info.Timezone);
                    }
                }

                return info.Timezone != null;
            }
        }

        /// <summary>
        /// Matches a weekday, an optional comma, a month, a day number, the word "from", two times
        /// separated by spaces or dashes, and one am/pm marker. There is no year, so ParseDate uses
        /// the current year. Both times take the same marker: "2:00-3:30 pm" gives 14:00 and 15:30.
        /// </summary>
        private class DateDurationRange : BaseDateTimeSearch
        {
            protected override string Expression
            {
                get
                {
                    return @"(?<dayofweek>\w+),?\s*(?<month>\w+)\s+(?<dayofmonth>\d{1,2})\s+from\s+(?<timestart>\d+(:?\d{2,2})?)[\s\-]+(?<timeend>\d+(:?\d{2,2})?)\s*(?<ampm>\w{0,2})";
                }
            }

            protected override EventInfo CheckMatch(Match match)
            {
                var result = base.CheckMatch(match);
                if (result == null)
                {
                    result = new EventInfo();

                    result.StartTime = ParseDate(match.Groups["month"].Value, match.Groups["dayofmonth"].Value);
                    // The end time starts from the same date before its own time is added, so both
                    // fall on one day.
                    result.EndTime = result.StartTime;
                    result.StartTime = AddTime(result.StartTime, match.Groups["timestart"].Value, match.Groups["ampm"].Value);
                    result.EndTime = AddTime(result.EndTime, match.Groups["timeend"].Value, match.Groups["ampm"].Value);
                }
                // Discarding the result makes BaseDateTimeSearch.Parse go on to the next match.
                if ((result.StartTime == DateTime.MinValue) || (result.EndTime == DateTime.MinValue))
                {
                    result = null;
                }

                return result;
            }
        }

        /// <summary>
        /// Like DateDurationRange, but it needs a comma after the weekday, reads a year after the
        /// day, drops the word "from", and gives each time its own marker, as in "2 pm - 3 pm"
        /// after the date.
        /// </summary>
        private class DateDurationRange2WithNoTimezone : BaseDateTimeSearch
        {
            protected override string Expression
            {
                get
                {
                    return @"(?<dayofweek>\w+),\s*(?<month>\w+)\s+(?<dayofmonth>\d{1,2})[,\s]+(?<year>\d{2,4})\s+(?<timestart>\d+(:?\d{2,2})?)\s*(?<ampmstart>\w{0,2})[\s\-]+(?<timeend>\d+(:?\d{2,2})?)\s*(?<ampmend>\w{0,2})";
                }
            }

            protected override EventInfo CheckMatch(Match match)
            {
                var result = base.CheckMatch(match);
                if (result == null)
                {
                    result = new EventInfo();

                    result.StartTime = ParseDate(match.Groups["month"].Value, match.Groups["dayofmonth"].Value, match.Groups["year"].Value);
                    result.EndTime = result.StartTime;

                    result.StartTime = AddTime(result.StartTime, match.Groups["timestart"].Value, match.Groups["ampmstart"].Value);
                    result.EndTime = AddTime(result.EndTime, match.Groups["timeend"].Value, match.Groups["ampmend"].Value);
                }
                if ((result.StartTime == DateTime.MinValue) || (result.EndTime == DateTime.MinValue))
                {
                    result = null;
                }

                return result;
            }
        }

        /// <summary>
        /// Same shape as DateDurationRange2WithNoTimezone, except that the end marker needs one or
        /// two word characters and must be followed by whitespace and timezone text.
        /// </summary>
        private class DateDurationRange2WithTimezone : BaseDateTimeSearch
        {
            protected override string Expression
            {
                get
                {
                    return @"(?<dayofweek>\w+),\s*(?<month>\w+)\s+(?<dayofmonth>\d{1,2})[,\s]+(?<year>\d{2,4})\s+(?<timestart>\d+(:?\d{2,2})?)\s*(?<ampmstart>\w{0,2})[\s\-]+(?<timeend>\d+(:?\d{2,2})?)\s*(?<ampmend>\w{1,2})\s+(?<timezone>[\w\s-/&]*)";
                }
            }

            protected override EventInfo CheckMatch(Match match)
            {
                var result = base.CheckMatch(match);
                if (result == null)
                {
                    result = new EventInfo();

                    result.StartTime = ParseDate(match.Groups["month"].Value, match.Groups["dayofmonth"].Value, match.Groups["year"].Value);
                    result.EndTime = result.StartTime;

                    result.StartTime = AddTime(result.StartTime, match.Groups["timestart"].Value, match.Groups["ampmstart"].Value);
                    result.EndTime = AddTime(result.EndTime, match.Groups["timeend"].Value, match.Groups["ampmend"].Value);

                    // The result of GetTimeZone is not checked: with an unknown zone the times
                    // stay local and the match is still kept.
                    GetTimeZone(match.Groups["timezone"].Value, result);
                }
                if ((result.StartTime == DateTime.MinValue) || (result.EndTime == DateTime.MinValue))
                {
                    result = null;
                }

                return result;
            }
        }

        /// <summary>
        /// One date and time followed by a timezone in parentheses; only StartTime is set, and
        /// EndTime stays DateTime.MinValue.
        /// </summary>
        private class DateTimeWithTimezone : BaseDateTimeSearch
        {
            protected override string Expression
            {
                get
                {
                    return @"(?<dayofweek>\w+),\s*(?<month>\w+)\s+(?<dayofmonth>\d{1,2}),\s*(?<year>\d{2,4})\s+(?<timestart>\d+(:?\d{2,2})?)\s*(?<ampm>\w{0,2})\s*\((?<timezone>[\w\s-/&]*)\)";
                }
            }

            protected override EventInfo CheckMatch(Match match)
            {
                var result = base.CheckMatch(match);
                if (result == null)
                {
                    result = new EventInfo();

                    result.StartTime = ParseDate(match.Groups["month"].Value, match.Groups["dayofmonth"].Value, match.Groups["year"].Value);

                    result.StartTime = AddTime(result.StartTime, match.Groups["timestart"].Value, match.Groups["ampm"].Value);

                    GetTimeZone(match.Groups["timezone"].Value, result);
                }
                if (result.StartTime == DateTime.MinValue)
                {
                    result = null;
                }

                return result;
            }
        }

        /// <summary>
        /// Same as DateTimeWithTimezone without the parenthesized zone; where both match at one
        /// position, the order in AlternateSearches decides.
        /// </summary>
        private class DateTimeWithNoTimezone : BaseDateTimeSearch
        {
            protected override string Expression
            {
                get
                {                                   // Mon, Feb 10, 2020  11:45 am
                    return @"(?<dayofweek>\w+),\s*(?<month>\w+)\s+(?<dayofmonth>\d{1,2}),\s*(?<year>\d{2,4})\s+(?<timestart>\d+(:?\d{2,2})?)\s*(?<ampm>\w{0,2})";
                }
            }

            protected override EventInfo CheckMatch(Match match)
            {
                var result = base.CheckMatch(match);
                if (result == null)
                {
                    result = new EventInfo();

                    result.StartTime = ParseDate(match.Groups["month"].Value, match.Groups["dayofmonth"].Value, match.Groups["year"].Value);

                    result.StartTime = AddTime(result.StartTime, match.Groups["timestart"].Value, match.Groups["ampm"].Value);
                }
                if (result.StartTime == DateTime.MinValue)
                {
                    result = null;
                }

                return result;
            }
        }

        /// <summary>
        /// Time first, then a parenthesized zone, the word "on" and the date; the commas after the
        /// weekday and the day are optional here.
        /// </summary>
        private class TimeBeforeDateWithTimezone : BaseDateTimeSearch
        {
            protected override string Expression
            {
                get
                {                                // 10:00am (EST) on Wed, Feb 12, 2020
                    return @"(?<timestart>\d+(:?\d{2,2})?)\s*(?<ampm>\w{0,2})\s+\((?<timezone>[\w\s-/&]*)\)\s+on\s+(?<dayofweek>\w+),?\s*(?<month>\w+)\s+(?<dayofmonth>\d{1,2}),?\s*(?<year>\d{2,4})";
                }
            }

            protected override EventInfo CheckMatch(Match match)
            {
                var result = base.CheckMatch(match);
                if (result == null)
                {
                    result = new EventInfo();

                    result.StartTime = ParseDate(match.Groups["month"].Value, match.Groups["dayofmonth"].Value, match.Groups["year"].Value);
                    result.StartTime = AddTime(result.StartTime, match.Groups["timestart"].Value, match.Groups["ampm"].Value);

                    GetTimeZone(match.Groups["timezone"].Value, result);
                }
                if (result.StartTime == DateTime.MinValue)
                {
                    result = null;
                }

                return result;
            }
        }

        private class TimeBeforeDateWithNoTimezone : BaseDateTimeSearch
        {
            protected override string Expression
            {
                get
                {                                // 10:00am on Wed, Feb 12, 2020
                    return @"(?<timestart>\d+(:?\d{2,2})?)\s*(?<ampm>\w{0,2})\s+on\s+(?<dayofweek>\w+),?\s*(?<month>\w+)\s+(?<dayofmonth>\d{1,2}),?\s*(?<year>\d{2,4})";
                }
            }

            protected override EventInfo CheckMatch(Match match)
            {
                var result = base.CheckMatch(match);
                if (result == null)
                {
                    result = new EventInfo();

                    result.StartTime = ParseDate(match.Groups["month"].Value, match.Groups["dayofmonth"].Value, match.Groups["year"].Value);
                    result.StartTime = AddTime(result.StartTime, match.Groups["timestart"].Value, match.Groups["ampm"].Value);

                    // This pattern has no timezone group, so the value read is empty and
                    // GetTimeZone returns false without touching StartTime.
                    GetTimeZone(match.Groups["timezone"].Value, result);
                }
                if (result.StartTime == DateTime.MinValue)
                {
                    result = null;
                }

                return result;
            }
        }

        /// <summary>
        /// Returns false with null only for a blank body. Any other failure returns false with an
        /// empty EventInfo whose times are DateTime.MinValue.
        /// </summary>
        public static bool ParseEventInfo(string sBody, out EventInfo eventInfo)
        {
            if (string.IsNullOrWhiteSpace(sBody))
            {
                eventInfo = null;
                return false;
            }

            bool bSuccess = false;
            List<string> lines = null;
            DateTime date = DateTime.MinValue;
            eventInfo = new EventInfo();

            if (!bSuccess)
            {
                int iStartIndex = 0;
                int iStartIndexFound = -1;
                EventInfo infoFound = null;

                // Every search runs over the whole body and the match that starts earliest wins.
                // On a tie the search listed first is kept, because the comparison is strict.
                foreach (var alternate in AlternateSearches)
                {
                    infoFound = alternate.Parse(sBody, out iStartIndex);
                    if (infoFound != null)
                    {
                        if ((iStartIndex < iStartIndexFound) || (iStartIndexFound == -1))
                        {
                            eventInfo = infoFound;
                            iStartIndexFound = iStartIndex;
                            bSuccess = true;
                        }
                    }
                }
            }

            if (!bSuccess)
            {
                // Used when no pattern matched. Line endings are unified to "\n" and each line is
                // tried in order with DateTime.TryParse, which uses the current culture. The first
                // success sets only StartTime.
                sBody = sBody.Replace("\r\n", "\n");
                sBody = sBody.Replace("\r", "\n");
                lines = Utility.StringToList(sBody, "\n");
                if ((lines != null) && (lines.Count > 0) && !bSuccess)
                {
                    foreach (string line in lines)
                    {
                        // A line with dashes is first tried piece by piece, so a line such as
                        // "Team meeting - <date and time>" can match on the part after the dash
                        // before the whole line is tried.
                        if (line.Contains("-"))
                        {
                            List<string> dashes = Utility.StringToList(line, "-");
                            if (dashes != null)
                            {
                                foreach (string dash in dashes)
                                {
                                    if (DateTime.TryParse(dash, out date))
                                    {
                                        // Rebuilt so the result carries Kind Local, whatever
                                        // TryParse returned, with milliseconds dropped.
                                        eventInfo.StartTime = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, 0, DateTimeKind.Local);
                                        bSuccess = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // Stops at the first line that produced a date.
                        if (bSuccess)
                        {
                            break;
                        }

                        if (!bSuccess)
                        {
                            if (DateTime.TryParse(line, out date))
                            {
                                eventInfo.StartTime = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, 0, DateTimeKind.Local);
                                bSuccess = true;
                                break;
                            }
                        }
                    }
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Built on first use and then shared by every ParseEventInfo call.
        /// </summary>
        private static List<BaseDateTimeSearch> _AlternateSearches;
        private static List<BaseDateTimeSearch> AlternateSearches
        {
            get
            {
                if (_AlternateSearches == null)
                {
                    // Order matters only when two searches match at the same start index. Each
                    // with-timezone pattern is listed ahead of its no-timezone counterpart, so the
                    // version that also reads the zone wins.
                    _AlternateSearches = new List<BaseDateTimeSearch>();
                    _AlternateSearches.Add(new DateDurationRange());
                    _AlternateSearches.Add(new DateDurationRange2WithTimezone());
                    _AlternateSearches.Add(new DateDurationRange2WithNoTimezone());
                    _AlternateSearches.Add(new DateTimeWithTimezone());
                    _AlternateSearches.Add(new DateTimeWithNoTimezone());
                    _AlternateSearches.Add(new TimeBeforeDateWithTimezone());
                    _AlternateSearches.Add(new TimeBeforeDateWithNoTimezone());
                }

                return _AlternateSearches;
            }
        }
    }
}
