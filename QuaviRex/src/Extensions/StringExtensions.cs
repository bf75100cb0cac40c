/*
 * String helpers for case-aware replacement, emoji detection and removal, word capitalization, web
 * address detection, delimiter splitting and counting. The emoji routines walk a string in units
 * of one char, a surrogate pair, or a char followed by U+FE0F. Each unit is classified by its
 * first code point with IsEmoji(int), whose fixed ranges decide what counts as an emoji
 * everywhere. RemoveEmojis feeds HasEmoji, and ToArray feeds ToList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace QuaviRex.Extensions
{
    public static class StringExtensions
    {
        //Replaces the first occurrence of oldValue using the given comparison
        public static string Replace(this string sValue, string oldValue, string newValue, StringComparison comparisonType)
        {
            // Check inputs
            if (string.IsNullOrEmpty(sValue))
            {
                // Same as original .NET C# string.Replace behavior
                return sValue;
            }

            string strRetValue = "";
            int iIndex = 0;

            // Only the first match is replaced: "Hello hello" with "HELLO" to "Hi" under
            // OrdinalIgnoreCase gives "Hi hello". An empty oldValue matches at 0, so newValue is
            // put at the front.
            iIndex = sValue.IndexOf(oldValue, comparisonType);
            if (iIndex >= 0)
            {
                if (iIndex > 0)
                {
                    strRetValue = sValue.Substring(0, iIndex);
                }

                // A null newValue simply deletes the match.
                if (newValue != null)
                {
                    strRetValue += newValue;
                }

                // Appends whatever follows the match; a match that ends the string adds nothing.
                if ((iIndex + oldValue.Length) < sValue.Length)
                {
                    strRetValue += sValue.Substring(iIndex + oldValue.Length);
                }
            }
            else
            {
                strRetValue = sValue;
            }
            return strRetValue;
        }

        /// <summary>
        /// Runs the full removal and reports whether any emoji unit was collected; null gives
        /// false.
        /// </summary>
        public static bool HasEmoji(this string sValue)
        {
            if (sValue == null)
            {
                return false;
            }

            bool bRetValue = false;
            string sEmoji = null;//don't need this, but am using this to comply with existing code

            sValue = RemoveEmojis(sValue, out sEmoji);
            if (string.IsNullOrEmpty(sEmoji) == false)
            {
                bRetValue = true;
            }

            return bRetValue;
        }

        /// <summary>
        /// Drops the collected emojis and returns only the remaining text.
        /// </summary>
        public static string RemoveEmojis(this string sValue)
        {
            string sEmoji = null; //don't need this, but am using this to comply with existing code
            return RemoveEmojis(sValue, out sEmoji);
        }

        /// <summary>
        /// Builds two strings in one pass: non-emoji units go to the result and emoji units to
        /// sEmojis, which is null rather than empty when nothing matched. For example, "A" + U+2600
        /// + U+FE0F + "B": the middle two chars form one unit whose code point 9728 is in range, so
        /// the result is "AB" and sEmojis holds both chars.
        /// </summary>
        public static string RemoveEmojis(this string sValue, out string sEmojis)
        {
            if (sValue == null)
            {
                sEmojis = null;
                return null;
            }

            string sRetValue = "";
            string sAllEmojis = "";
            string sChar = null;
            int iEnd = sValue.Length;
            int iIndex = 0;
            for (iIndex = 0; iIndex < iEnd; iIndex++)
            {
                // A lone high or low surrogate is taken as its own char value. A valid pair
                // gives the combined code point.
                int iUTF32 = (char.IsSurrogate(sValue, iIndex) == true && char.IsSurrogatePair(sValue, iIndex) == false) ? sValue[iIndex] : char.ConvertToUtf32(sValue, iIndex);

                //The code below provides help determining if we are a character with surrogate pair support and only adds it if so. 
                //This is because we know its a pair. 
                sChar = "";
                sChar += sValue[iIndex];
                // The unit takes the next char too when it completes a surrogate pair or is
                // U+FE0F, so the selector stays with its base char. A pair followed by U+FE0F
                // leaves the selector for the next step, where the range for 65039 marks it an
                // emoji.
                if (char.IsSurrogatePair(sValue, iIndex) == true || IsFollowedByEmojiPresentationSelector(sValue, iIndex) == true)
                {
                    sChar += sValue[iIndex + 1];
                }

                if (IsEmoji(iUTF32) == true)
                {
                    sAllEmojis += sChar;
                }
                else
                {
                    sRetValue += sChar;
                }

                //Increment iIndex if need to 
                if (char.IsSurrogatePair(sValue, iIndex) == true || IsFollowedByEmojiPresentationSelector(sValue, iIndex) == true)
                {
                    // Skips the second char already taken into the unit. The test repeats the one
                    // above so the two stay in step.
                    iIndex++;
                }
            }

            sEmojis = sAllEmojis.Length > 0 ? sAllEmojis : null;
            return sRetValue;
        }

        /// <summary>
        /// True when a next char exists and is 65039 (U+FE0F); the bounds check makes the last
        /// index return false.
        /// </summary>
        public static bool IsFollowedByEmojiPresentationSelector(string sValue, int index)
        {
            bool bRetValue = false;
            if (index + 1 < sValue.Length)
            {
                if (sValue[index + 1] == 65039)
                {
                    bRetValue = true;
                }
            }

            return bRetValue;
        }

        /// <summary>
        /// Classifies the code point at iIndex. ConvertToUtf32 throws when that index holds a lone
        /// surrogate or lies outside the string.
        /// </summary>
        public static bool IsEmoji(this string sValue, int iIndex)
        {
            int iUTF32 = char.ConvertToUtf32(sValue, iIndex);
            return IsEmoji(iUTF32);
        }

        /// <summary>
        /// Returns each emoji unit as its own string, in order and with duplicates kept. The string
        /// must not be null.
        /// </summary>
        public static List<string> AllEmojis(this string sValue)
        {
            List<string> aEmojis = new List<string>();
            string sChar = null;
            int iEnd = sValue.Length;
            int iIndex = 0;

            for (iIndex = 0; iIndex < iEnd; iIndex++)
            {
                //The code below provides help determining if we are a character with surrogate pair support and only adds it if so. 
                //This is because we know its a pair. 
                sChar = "";
                sChar += sValue[iIndex];
                if (char.IsSurrogatePair(sValue, iIndex) == true || IsFollowedByEmojiPresentationSelector(sValue, iIndex) == true)
                {
                    sChar += sValue[iIndex + 1];
                }

                // The unit's first code point decides, just as in RemoveEmojis.
                if (IsEmoji(sChar, 0) == true)
                {
                    aEmojis.Add(sChar);
                }

                //Increment iIndex if need to 
                if (char.IsSurrogatePair(sValue, iIndex) == true || IsFollowedByEmojiPresentationSelector(sValue, iIndex) == true)
                {
                    iIndex++;
                }
            }

            return aEmojis;
        }

        /// <summary>
        /// Discards the removed emoji and returns the rest.
        /// </summary>
        public static string RemoveEmojiFromFront(this string sValue)
        {
            string sEmoji = null;//don't need this, but am using this to comply with existing code
            return RemoveEmojiFromFront(sValue, out sEmoji);
        }

        /// <summary>
        /// Looks only at index 0 and removes at most one unit: two chars for a pair or a char with
        /// U+FE0F, one otherwise. sEmoji is an empty string, not null, when no emoji leads, and the
        /// input must have at least one char.
        /// </summary>
        public static string RemoveEmojiFromFront(this string sValue, out string sEmoji)
        {
            string sEmojis = "";
            if (IsEmoji(sValue, 0) == true)
            {
                //Has at least one emoji
                if (char.IsSurrogatePair(sValue, 0) == true || IsFollowedByEmojiPresentationSelector(sValue, 0) == true)
                {
                    //2 character surrogate pair
                    sEmojis += sValue[0];
                    sEmojis += sValue[1];
                    sValue = sValue.Substring(2);
                }
                else
                {
                    sEmojis += sValue[0];
                    sValue = sValue.Substring(1);
                }
            }

            sEmoji = sEmojis;
            return sValue;
        }

        /// <summary>
        /// Each range is inclusive and tested on its own, so overlap and order have no effect and a
        /// value in any range gives true. For example, 9999 falls in 9984 to 10175 and 65039 in
        /// 65024 to 65039, while 65 matches none.
        /// </summary>
        public static bool IsEmoji(int iValue)
        {
            bool bRetValue = false;

            if (iValue >= 128512 && iValue <= 128591)
            {
                bRetValue = true;
            }
            if (iValue >= 127744 && iValue <= 128511)
            {
                bRetValue = true;
            }
            if (iValue >= 128640 && iValue <= 128767)
            {
                bRetValue = true;
            }
            if (iValue >= 127462 && iValue <= 127487)
            {
                bRetValue = true;
            }
            if (iValue >= 9728 && iValue <= 9983)
            {
                bRetValue = true;
            }
            if (iValue >= 9984 && iValue <= 10175)
            {
                bRetValue = true;
            }
            if (iValue >= 65024 && iValue <= 65039)
            {
                bRetValue = true;
            }

            if (iValue >= 129280 && iValue <= 129535)
            {
                bRetValue = true;
            }
            if (iValue >= 127000 && iValue <= 127600)
            {
                bRetValue = true;
            }

            if (iValue >= 9100 && iValue <= 9300)
            {
                bRetValue = true;
            }

            if (iValue >= 8400 && iValue <= 8447)
            {
                bRetValue = true;
            }

            return bRetValue;
        }

        /// <summary>
        /// Uppercases the first unit and the unit right after each space. Only " " sets the flag,
        /// not tabs or newlines, and the very next unit clears it even when that unit is another
        /// space, so "ab  cd" becomes "Ab  cd". The string must not be null.
        /// </summary>
        public static string CapitalizeEachWord(this string sValue)
        {
            string sRetValue = "";
            string sChar = null;
            int iEnd = sValue.Length;
            int iIndex = 0;
            bool bDoCapital = true;

            for (iIndex = 0; iIndex < iEnd; iIndex++)
            {
                int iUTF32 = char.ConvertToUtf32(sValue, iIndex);

                //The code below provides help determining if we are a character with surrogate pair support and only adds it if so. 
                //This is because we know its a pair. 
                sChar = "";
                sChar += sValue[iIndex];
                if (char.IsSurrogatePair(sValue, iIndex) == true || IsFollowedByEmojiPresentationSelector(sValue, iIndex) == true)
                {
                    sChar += sValue[iIndex + 1];
                }

                if (bDoCapital == true)
                {
                    sRetValue += sChar.ToUpper();
                    bDoCapital = false;
                }
                else
                {
                    sRetValue += sChar;
                    if (sChar.Equals(" ") == true)
                    {
                        bDoCapital = true;
                    }
                }

                //Increment iIndex if need to 
                if (char.IsSurrogatePair(sValue, iIndex) == true || IsFollowedByEmojiPresentationSelector(sValue, iIndex) == true)
                {
                    iIndex++;
                }
            }

            return sRetValue;
        }

        public static bool IsHTTP(this string sValue)
        {
            if (string.IsNullOrWhiteSpace(sValue))
            {
                return false;
            }

            bool bRetValue = false;
            Uri u = null;

            if (Uri.TryCreate(sValue, UriKind.Absolute, out u) == true)
            {
                bRetValue = ((u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps));
            }

            if (bRetValue == false && sValue.Contains(" ") == false && sValue.Contains("\r") == false && sValue.Contains("\n") == false && sValue.Contains("\t") == false && sValue.Contains(".") == true)
            {
                if(sValue.IndexOf("www.", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                   sValue.IndexOf(".com", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                   sValue.IndexOf(".gov", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                   sValue.IndexOf(".org", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                   sValue.IndexOf(".edu", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    bRetValue = true;
                }
            }

            return bRetValue;
        }

        /// <summary>
        /// When bTrimDelimiter is set, at most one leading and one trailing delimiter are removed
        /// before splitting. So "|a|b|" with "|" gives ["a","b"], "a||b" keeps an empty middle
        /// entry, and text equal to the delimiter yields one empty string.
        /// </summary>
        public static string[] ToArray(this string sData, string sDelimiter, bool bTrimDelimiter)
        {
            if (sData == null || sData.Length == 0)
            {
                return null;
            }

            if (bTrimDelimiter == true)
            {
                if (sData.StartsWith(sDelimiter) == true)
                {
                    sData = sData.Substring(sDelimiter.Length);
                }
                if (sData.EndsWith(sDelimiter) == true)
                {
                    sData = sData.Substring(0, sData.Length - sDelimiter.Length);
                }
            }

            // The delimiter is taken literally, so "." or "|" split like any other text. Empty
            // input gives null, not an empty array.
            return Regex.Split(sData, Regex.Escape(sDelimiter));
        }

        /// <summary>
        /// Splits with the outer delimiters trimmed.
        /// </summary>
        public static string[] ToArray(this string sData, string sDelimiter)
        {
            return ToArray(sData, sDelimiter, true);
        }

        /// <summary>
        /// Null or empty input gives null, not an empty list.
        /// </summary>
        public static List<string> ToList(this string sData, string sDelimiter)
        {
            string[] arrData = ToArray(sData, sDelimiter);
            if (arrData == null)
            {
                return null;
            }

            return arrData.ToList();
        }

        /// <summary>
        /// Counts exact, case-sensitive char matches; a null string throws.
        /// </summary>
        public static int CountCharacter(this string sValue, char cChar)
        {
            int iRetValue = 0;

            foreach (char c in sValue)
            {
                if (c == cChar)
                {
                    iRetValue++;
                }
            }

            return iRetValue;
        }

        /// <summary>
        /// Counts non-overlapping occurrences of any substring, ignoring case: "aaaa" with "aa"
        /// gives 2, and "&lt;b&gt;x&lt;B&gt;" with "&lt;b&gt;" gives 2. Null, empty or
        /// whitespace-only text or tag gives 0.
        /// </summary>
        public static int CountTags(this String sHTML, String sTag)
        {
            int iCount = 0;
            int iIndex = 0;

            if (string.IsNullOrWhiteSpace(sHTML) == true || string.IsNullOrWhiteSpace(sTag) == true)
            {
                return iCount;
            }

            do
            {
                int iResult = sHTML.IndexOf(sTag, iIndex, StringComparison.InvariantCultureIgnoreCase);
                if (iResult < 0)
                {
                    break;
                }
                iCount++;
                // Resuming past the whole match keeps matches from overlapping.
                iIndex = iResult + sTag.Length;
            } while (iIndex < sHTML.Length);

            return iCount;
        }
    }
}
