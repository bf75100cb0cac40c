/*
 * Turns raw vCard text into a list of VCardData cards, each holding its property lines as
 * VCardLine objects. ParseVCard first rewrites every line ending as CRLF and splits the text into
 * lines. It rejoins folded PHOTO lines and quoted-printable soft breaks, then collects each
 * BEGIN:VCARD to END:VCARD block. ParseVCardEntry reads the block's VERSION and hands each inner
 * line to VCardLine.ParseVCardLine. That method splits the line into a name, parameters and a
 * value, and decodes the value through TranslateValue and FlushBytes. The getters then find a line
 * by name and occurrence and read one key from its Values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace QuaviRex.Helpers
{
    public class VCardData
    {
        private const string TAG = "VCardData";
        /// <summary>
        /// Holds the card's property lines in source order, without BEGIN and END; repeated names
        /// are all kept, and GetVCardLine's index picks among them.
        /// </summary>
        public List<VCardLine> Lines = new List<VCardLine>();
        /// <summary>
        /// Set from the last VERSION line in the card; only the exact texts 2.1, 3.0 and 4.0 let
        /// the card's lines be parsed.
        /// </summary>
        public string Version;
        public long RevisionDate;

        public string GetValue(string sName)
        {
            return GetValue(sName, 0);
        }

        public string GetValue(string sName, int iIndex)
        {
            return GetNamedValue(sName, "VALUE", iIndex);
        }

        /// <summary>
        /// Returns the first matching line's type list, joined with commas such as "HOME,VOICE", or
        /// null when it has none.
        /// </summary>
        public string GetType(string sName)
        {
            return GetType(sName, 0);
        }

        public string GetType(string sName, int iIndex)
        {
            return GetNamedValue(sName, "TYPE", iIndex);
        }

        /// <summary>
        /// Uppercases the key because Values is always written with uppercase keys and the
        /// dictionary compares keys case-sensitively. Returns null when no such line exists, when
        /// the key is absent, or when the key is stored as null, as TYPE can be.
        /// </summary>
        public string GetNamedValue(string sName, string sNamedValue, int iIndex)
        {
            VCardLine vCardLine = null;
            string sValue = null;
            vCardLine = GetVCardLine(sName, iIndex);
            if (vCardLine != null)
            {
                vCardLine.Values.TryGetValue(sNamedValue.ToUpper(), out sValue);
            }
            return sValue;
        }

        /// <summary>
        /// Finds the iIndex-th line, counting from zero, whose Name matches ignoring case. With
        /// lines TEL, EMAIL, TEL, the call ("tel", 1) returns the third line and ("tel", 2) returns
        /// null.
        /// </summary>
        public VCardLine GetVCardLine(string sName, int iIndex)
        {
            int iCount = 0;
            int iCtr = 0;
            int iFoundCount = 0;
            VCardLine vCardLine = null;
            bool bFound = false;
            iCount = Lines.Count;
            for (iCtr = 0; iCtr < iCount; iCtr++)
            {
                vCardLine = Lines[iCtr];
                if (vCardLine.Name.Equals(sName, StringComparison.InvariantCultureIgnoreCase))
                {
                    iFoundCount++;
                    // A negative index acts like 0, because the first match already makes
                    // iFoundCount exceed it.
                    if(iFoundCount > iIndex)
                    {
                        bFound = true;
                        break;
                    }
                }
            }
            // The reset is needed because after a full loop vCardLine still holds the last line
            // examined, which would otherwise be returned for a missing name.
            if (!bFound)
            {
                vCardLine = null;
            }
            return vCardLine;
        }
        
        /// <summary>
        /// Never returns null: null or empty input gives an empty list. An exception is logged, and
        /// the cards finished before it are still returned.
        /// </summary>
        public static List<VCardData> ParseVCard(string sVCard)
        {
            string[] vCardArray = null;
            int iArrayLength = 0;
            int iPos = 0;
            int iColonIndex = 0;
            string sLine = null;
            string sLeft = null;
            string sRight = null;
            List<string> arrayEntry = new List<string>();
            List<VCardData> arrayObject = new List<VCardData>();
            try
            {
                Log.d(TAG, "VCard Data: " + sVCard);
                if (sVCard != null && sVCard.Length > 0)
                {
                    // Convert all carriage returns to CRLF
                    if (sVCard.IndexOf("BEGIN:VCARD\r\n") < 0)
                    {
                        // The order of the three replacements makes every ending CRLF without
                        // doubling it: "a\rb\nc\r\nd" becomes "a\nb\nc\nd" and then
                        // "a\r\nb\r\nc\r\nd".
                        sVCard = sVCard.Replace("\r\n", "\r");
                        sVCard = sVCard.Replace("\r", "\n");
                        sVCard = sVCard.Replace("\n", "\r\n");
                    }
                    else if (sVCard.IndexOf("BEGIN:VCARD\n") < 0)
                    {
                        // This branch runs when a CRLF BEGIN line was found, so normalisation is
                        // skipped only when the text also contains a BEGIN line ending in a bare
                        // LF.
                        sVCard = sVCard.Replace("\r\n", "\r");
                        sVCard = sVCard.Replace("\r", "\n");
                        sVCard = sVCard.Replace("\n", "\r\n");
                    }
                    // Each array element is then handled as one physical line.
                    vCardArray = Utility.StringToArray(sVCard, "\r\n");
                    iArrayLength = vCardArray.Length;
                    for (iPos = 0; iPos < iArrayLength; iPos++)
                    {
                        sLine = vCardArray[iPos];
                        // Continuation lines of a PHOTO start with a space. Each one is appended
                        // without that space, and trailing '=' characters are stripped before each
                        // join and once more at the end. So "PHOTO;ENCODING=b:AB==" followed by "
                        // CD=" becomes "PHOTO;ENCODING=b:ABCD". Folded lines of other properties
                        // are not joined here.
                        if (sLine.StartsWith("PHOTO;", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            while (iPos + 1 < iArrayLength)
                            {
                                string sTemp = vCardArray[iPos + 1];
                                if (!sTemp.StartsWith(" ", System.StringComparison.InvariantCultureIgnoreCase))
                                    break;
                                while (sLine.EndsWith("=", System.StringComparison.InvariantCultureIgnoreCase))
                                    sLine = sLine.Substring(0, sLine.Length - 1);
                                sLine += sTemp.Substring(1);
                                iPos++;
                            }
                            while (sLine.EndsWith("=", System.StringComparison.InvariantCultureIgnoreCase))
                                sLine = sLine.Substring(0, sLine.Length - 1);
                        }
                        else while (sLine.EndsWith("=") && iPos + 1 < iArrayLength
                            && sLine.IndexOf("QUOTED-PRINTABLE", System.StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            // This is a quoted-printable soft break: the trailing '=' is dropped
                            // and the next line is appended verbatim, repeating while the result
                            // still ends in '='. The test looks at the whole line, so
                            // QUOTED-PRINTABLE appearing in the value also triggers the join.
                            sLine = sLine.Substring(0, sLine.Length - 1);
                            sLine += vCardArray[++iPos];
                        }
                        if (sLine != null && sLine.Length > 0)
                        {
                            // Lines with no colon, or with a colon in the first position, are
                            // dropped, and so are blank lines.
                            iColonIndex = sLine.IndexOf(':');
                            if (iColonIndex > 0)
                            {
                                sLeft = sLine.Substring(0, iColonIndex);
                                sRight = sLine.Substring(iColonIndex + 1);
                                if (sLeft.Equals("BEGIN", System.StringComparison.InvariantCultureIgnoreCase)
                                    && sRight.Equals("VCARD", System.StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Clearing here discards anything gathered since the last END,
                                    // such as stray lines before the first card or an unterminated
                                    // card followed by a new BEGIN.
                                    arrayEntry.Clear();
                                    arrayEntry.Add(sLine);
                                }
                                else if (sLeft.Equals("END", System.StringComparison.InvariantCultureIgnoreCase)
                                    && sRight.Equals("VCARD", System.StringComparison.InvariantCultureIgnoreCase))
                                {
                                    arrayEntry.Add(sLine);
                                    VCardData vCardData = new VCardData();
                                    // A card is kept only if ParseVCardEntry accepts it, so a card
                                    // with an unsupported VERSION is dropped. Lines after the last
                                    // END with no END of their own are never parsed.
                                    if (vCardData.ParseVCardEntry(arrayEntry))
                                    {
                                        arrayObject.Add(vCardData);
                                    }
                                    arrayEntry.Clear();
                                }
                                else
                                {
                                    arrayEntry.Add(sLine);
                                }
                            }
                        }
                    }
                }

            }
            catch (System.Exception exception)
            {
                Log.e(TAG, "ParseVCard()", exception);
            }
            return arrayObject;
        }

        /// <summary>
        /// Expects the list ParseVCard builds: the BEGIN line first, the END line last and at least
        /// one line between them. It fills this instance. Two passes are needed because VERSION may
        /// appear anywhere in the card, but it must be known before the lines are accepted.
        /// </summary>
        protected bool ParseVCardEntry(List<string> arrayEntry)
        {
            bool bResult = false;
            int iCount = 0;
            int iCtr = 0;
            int iColonIndex = 0;
            string sLine = null;
            string sRight = null;
            VCardLine vCardLine = null;
            try
            {
                if (arrayEntry != null && arrayEntry.Count > 2)
                {
                    iCount = arrayEntry.Count;
                    if(arrayEntry[0].Equals("BEGIN:VCARD", StringComparison.InvariantCultureIgnoreCase)
                        && arrayEntry[iCount - 1].Equals("END:VCARD", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A later VERSION line overwrites an earlier one. The value is not
                        // trimmed, so "3.0 " with a trailing space is later rejected.
                        for(iCtr = 1; iCtr < iCount-1; iCtr++)
                        {
                            sLine = arrayEntry[iCtr];
                            iColonIndex = sLine.IndexOf(':');
                            if(iColonIndex >= 0)
                            {
                                string sLeft = sLine.Substring(0, iColonIndex);
                                sRight = sLine.Substring(iColonIndex + 1);
                                if (sLeft.Equals("VERSION", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Version = sRight;
                                }
                            }
                        }
                    }

                    // This relies on Version being null on entry, as on the fresh instance
                    // ParseVCard creates. If the BEGIN/END check failed, Version stays null and
                    // the result is false.
                    if (Version != null && Version.Length > 0)
                    {
                        if (Version.Equals("2.1", StringComparison.InvariantCultureIgnoreCase) ||
                            Version.Equals("3.0", StringComparison.InvariantCultureIgnoreCase) ||
                            Version.Equals("4.0", StringComparison.InvariantCultureIgnoreCase))
                        {

                            // The VERSION line itself is parsed into a VCardLine as well. Lines
                            // that fail to parse are skipped silently, and the card is accepted
                            // even if none of them succeed.
                            for (iCtr = 1; iCtr < iCount - 1; iCtr++)
                            {
                                sLine = arrayEntry[iCtr];
                                vCardLine = new VCardLine();
                                if (vCardLine.ParseVCardLine(sLine, Version))
                                {
                                    Lines.Add(vCardLine);
                                }
                            }
                            bResult = true;
                        }
                    }

                }
            }
            catch (System.Exception exception)
            {
                // Logs the index and text of the line being handled when the failure happened.
                Log.d(TAG, "ParseVCardEntry() error line " + iCtr.ToString() + ":" + sLine, exception);
                bResult = false;
            }
            return bResult;

        }

    }

    /// <summary>
    /// Represents one property line: Name holds the text before the first ';' or ':', and Values
    /// maps uppercase parameter names to their values. The key VALUE holds the decoded value and
    /// the key TYPE holds the comma-joined type list.
    /// </summary>
    public class VCardLine
    {
        private const string TAG = "VCardLine";
        public string Name;
        /// <summary>
        /// The default comparer is case-sensitive, so every writer uses uppercase keys and readers
        /// must do the same.
        /// </summary>
        public Dictionary<string, string> Values = new Dictionary<string, string>();
        /// <summary>
        /// ParseVCardLine sets this before any value is translated. TranslateValue reads it to
        /// decide whether '=' starts a hex byte or is literal.
        /// </summary>
        private bool bQuotedPrintable = false;

        public VCardLine()
        {

        }

        /// <summary>
        /// Discards the parse result; code that needs to know about failure uses the default
        /// constructor and calls ParseVCardLine itself.
        /// </summary>
        public VCardLine(string sLine, string sVersion)
        {
            ParseVCardLine(sLine, sVersion);
        }

        /// <summary>
        /// Returns true once a non-empty line has been split and stored. Any exception, such as a
        /// bad hex pair, is logged and gives false.
        /// </summary>
        public bool ParseVCardLine(string sLine, string sVersion)
        {
            bool bResult = false;
            int iPos = 0;
            int iEqualPos = 0;
            int iSemiColonPos = 0;
            int iColonPos = 0;
            string sNamedValue = null;
            string sValue = null;
            string sType = null;
            string sLinePrint = sLine;
            bool bOverrideValueCheck = false;
            try
            {
                if (sLine != null && sLine.Length > 0)
                {
                    iSemiColonPos = sLine.IndexOf(";");
                    iColonPos = sLine.IndexOf(":");
                    // Only the part before the first colon is searched, so the word appearing in
                    // the value does not switch decoding on.
                    bQuotedPrintable = iColonPos > 0 && sLine.Substring(0, iColonPos).IndexOf("QUOTED-PRINTABLE", StringComparison.InvariantCultureIgnoreCase) >= 0;
                    if (iSemiColonPos >= 0 && iColonPos >= 0 && iSemiColonPos < iColonPos)
                    {
                        // Parameters are present, as in "TEL;TYPE=HOME:555": Name becomes TEL and
                        // "TYPE=HOME:555" is left to parse.
                        Name = sLine.Substring(0, iSemiColonPos);
                        sLine = sLine.Substring(iSemiColonPos + 1);
                    }
                    else if (iSemiColonPos < 0 || (iColonPos >= 0 && iColonPos < iSemiColonPos))
                    {
                        // There are no parameters: everything after the first colon is the value,
                        // so "EMAIL:a;b" keeps "a;b" whole.
                        Name = sLine.Substring(0, iColonPos);
                        sLine = sLine.Substring(iColonPos + 1);
                        bOverrideValueCheck = true;
                    }
                    // When the text contains no '=', only bare types can be present, so
                    // "HOME;VOICE:555" gives TYPE "HOME,VOICE" and VALUE "555". An '=' anywhere,
                    // even inside the value, sends the text to the loop below instead.
                    if (sLine.IndexOf("=") < 0 || bOverrideValueCheck)
                    {
                        iColonPos = sLine.IndexOf(":");
                        if (iColonPos >= 0 && !bOverrideValueCheck)
                        {
                            Values["TYPE"] = sLine.Substring(0, iColonPos).Replace(";", ",");
                            Values["VALUE"] = TranslateValue(sLine.Substring(iColonPos + 1));
                        }
                        else
                        {
                            Values["VALUE"] = TranslateValue(sLine);
                            // TYPE is stored as null explicitly, so the key exists but GetType
                            // returns null.
                            Values["TYPE"] = null;
                        }
                    }
                    else while (sLine.Length > 0)
                        {
                            // Once no colon remains, the rest is taken as the value; iPos starts
                            // at 0 so that this test also applies on the first pass.
                            if (iPos >= 0 && sLine.IndexOf(":") < 0)
                            {
                                Values["VALUE"] = TranslateValue(sLine);
                                sLine = "";
                                break;
                            }
                            iEqualPos = sLine.IndexOf("=");
                            iSemiColonPos = sLine.IndexOf(";");
                            iPos = sLine.IndexOf(":");
                            // A ';' before any '=' marks a bare type such as HOME; these are
                            // collected, comma-joined, in sType.
                            if (iSemiColonPos >= 0 && (iSemiColonPos < iEqualPos || iEqualPos < 0))
                            {
                                if (sType == null)
                                {
                                    sType = sLine.Substring(0, iSemiColonPos);
                                }
                                else
                                {
                                    sType = sType + "," + sLine.Substring(0, iSemiColonPos);
                                }
                                sLine = sLine.Substring(iSemiColonPos + 1);
                            }
                            else if (iEqualPos >= 0 && iEqualPos < iPos)
                            {
                                // This branch handles a named parameter. Tracing
                                // "TYPE=HOME;TYPE=VOICE:555": the key TYPE gets "HOME", which
                                // stops at the ';'. The second TYPE then appends VOICE, which
                                // stops at the ':', and "555" is left for the no-colon test above.
                                sNamedValue = sLine.Substring(0, iEqualPos);
                                sLine = sLine.Substring(iEqualPos + 1);
                                // Returns the index of the terminator that ends the parameter
                                // value.
                                iEqualPos = ParseVCardString(sLine);
                                if (iEqualPos >= 0)
                                {
                                    // Strip quotes from the value if they exist
                                    sValue = sLine.Substring(0, iEqualPos);
                                    if (sValue.StartsWith("\""))
                                        sValue = sValue.Substring(1);
                                    if (sValue.EndsWith("\""))
                                        sValue = sValue.Substring(0, sValue.Length - 1);

                                    // A repeated parameter is appended with a comma rather than
                                    // replacing the earlier value.
                                    if (Values.ContainsKey(sNamedValue.ToUpper()))
                                    {
                                        Values[sNamedValue.ToUpper()] = Values[sNamedValue.ToUpper()] + "," + sValue;
                                    }
                                    else
                                    {
                                        Values[sNamedValue.ToUpper()] = sValue;
                                    }
                                    // This skips the terminator. For a quoted value it skips the
                                    // closing quote and a ':' right after it; a following ';' is
                                    // then handled as an empty bare type.
                                    if (iEqualPos < sLine.Length && sLine[iEqualPos] == '"' && iEqualPos + 1 < sLine.Length
                                        && sLine[iEqualPos + 1] == ':')
                                        iEqualPos++;
                                    sLine = sLine.Substring(iEqualPos + 1);
                                }

                            }
                            else
                            {
                                // This branch is reached when no ';' comes before an '=' and the
                                // '=' is absent or lies beyond the first colon; all the remaining
                                // text becomes the value.
                                Values["VALUE"] = TranslateValue(sLine);
                                sLine = "";
                            }
                        }
                    // Bare types replace any TYPE= values collected above: "HOME;TYPE=X:1" ends
                    // with TYPE "HOME".
                    if (sType != null)
                    {
                        Values["TYPE"] = sType;
                    }
                    bResult = true;
                }
            }
            catch (System.Exception exception)
            {
                Log.e(TAG, "ParseVCardLine()", exception);
                Log.d(TAG, "ParseVCardLine() error on line: " + sLinePrint);
                bResult = false;
            }
            return bResult;

        }

        /// <summary>
        /// Returns the index of the character that ends a parameter value. A value starting with
        /// '"' ends at the next '"', so "\"a:b\";Q" gives 4 and the ':' inside is kept. Otherwise
        /// the value ends at the first ':' or ';', so "HOME;X" gives 4. A backslash skips the
        /// character after it. With no terminator the result is the string length, and a null or
        /// empty input gives 0.
        /// </summary>
        protected static int ParseVCardString(String sValue)
        {
            int iPos = 0;
            int iLength = 0;
            char cValue = '\0';
            bool bQuotedText = false;

            if (sValue != null && sValue.Length > 0)
            {
                if (sValue.StartsWith("\""))
                {
                    iPos++;
                    bQuotedText = true;
                }
                iLength = sValue.Length;
                for (; iPos < iLength; iPos++)
                {
                    cValue = sValue[iPos];
                    if (cValue == '\\')
                    {
                        iPos++;
                    }
                    else if ((bQuotedText && cValue == '"')
                        || (!bQuotedText && (cValue == ':' || cValue == ';')))
                    {
                        break;
                    }
                }
            }
            return iPos;
        }

        /// <summary>
        /// Decodes backslash escapes and, for quoted-printable lines, =XX hex pairs. Consecutive
        /// hex bytes are collected and converted together by FlushBytes. The input must not be
        /// null.
        /// </summary>
        protected String TranslateValue(String sValue)
        {
            int iPos = 0;
            int iLength = 0;
            StringBuilder stringBuilder = new StringBuilder();
            string sLine = null;
            char cValue = '\0';
            char cNext = '\0';
            char cNextNext = '\0';
            List<byte> byteList = new List<byte>();
            iLength = sValue.Length;
            for (iPos = 0; iPos < iLength; iPos++)
            {
                cValue = sValue[iPos];
                // Pending bytes are emitted before any other character so the text stays in order,
                // while a run of =XX pairs stays together as one byte sequence.
                if (cValue != '=' || !bQuotedPrintable)
                    FlushBytes(stringBuilder, byteList);
                if (cValue == '=' && bQuotedPrintable)
                {
                    // An '=' with fewer than two characters after it is dropped, and those
                    // characters are added as ordinary text. An '=' followed by CR or LF consumes
                    // two characters and adds nothing. A pair that is not hex throws
                    // FormatException, which makes ParseVCardLine return false.
                    if (iPos + 2 < iLength)
                    {
                        cNext = sValue[++iPos];
                        cNextNext = sValue[++iPos];
                        if (cNext != '\n' && cNext != '\r')
                        {
                            sLine = "";
                            sLine += cNext.ToString();
                            sLine += cNextNext.ToString();
                            // Bytes are gathered so a UTF-8 multi-byte sequence becomes one
                            // character.
                            byteList.Add((byte)int.Parse(sLine, System.Globalization.NumberStyles.HexNumber));
                        }
                    }
                }
                else if (cValue == '\\')
                {
                    // Known escapes are decoded; an unknown escaped character keeps its backslash,
                    // and a trailing lone backslash vanishes.
                    if (iPos + 1 < iLength)
                    {
                        cNext = sValue[++iPos];
                        if (cNext == 'r' || cNext == 'R')
                        {
                            stringBuilder.Append('\r');
                        }
                        else if (cNext == 'n' || cNext == 'N')
                        {
                            stringBuilder.Append('\n');
                        }
                        else if (cNext == '\\')
                        {
                            stringBuilder.Append('\\');
                        }
                        else if (cNext == ',')
                        {
                            stringBuilder.Append(',');
                        }
                        else if (cNext == ';')
                        {
                            stringBuilder.Append(';');
                        }
                        else
                        {
                            stringBuilder.Append('\\');
                            stringBuilder.Append(cNext);
                        }
                    }
                }
                else
                {
                    stringBuilder.Append(cValue);
                }
            }
            FlushBytes(stringBuilder, byteList);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Reads CHARSET from Values, which is why ParseVCardLine parses parameters before it
        /// translates the value. With UTF-8, "=C3=A9" becomes one character, é; otherwise each byte
        /// becomes the character with the same code, 0 to 255, giving two characters.
        /// </summary>
        private void FlushBytes(StringBuilder stringBuilder, List<byte> byteList)
        {
            string sCharset = null;
            if (byteList.Count > 0)
            {
                if (Values.TryGetValue("CHARSET", out sCharset) && sCharset != null
                    && sCharset.Equals("UTF-8", StringComparison.InvariantCultureIgnoreCase))
                {
                    stringBuilder.Append(Encoding.UTF8.GetString(byteList.ToArray()));
                }
                else
                {
                    foreach (byte bValue in byteList)
                        stringBuilder.Append((char)bValue);
                }
                // The list is cleared because it is reused for every run of hex bytes within the
                // value.
                byteList.Clear();
            }
        }
    }
}
