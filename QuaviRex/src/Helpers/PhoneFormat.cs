/*
 * Reformats typed phone numbers into one of four layouts, with special handling for country code
 * 1. FormatPhone first lets RemoveLeadingZero drop a trunk zero after a leading country-code
 * candidate. It then rewrites extension markers in a lowercased copy and returns early for
 * anything that does not look like a plain number. Otherwise it splits the text into country code,
 * area code, prefix, postfix and extension and puts them back together. NumbersOnly serves
 * RemoveLeadingZero when comparing a leading code with the caller's. All methods are static and
 * share no state; exceptions are caught, passed to Log.e with TAG, and answered with the unchanged
 * input.
 */
using System.Runtime.CompilerServices;
namespace QuaviRex.Helpers
{
    public static class PhoneFormat
    {
        /// <summary>
        /// Tag passed to Log.e when FormatPhone catches an exception.
        /// </summary>
        private const string TAG = "PhoneFormat";

        /// <summary>
        /// Output layouts for FormatPhone; None returns the input untouched. For area 555, prefix
        /// 123, postfix 4567 and no country code, Parenthesis gives (555)123-4567, Standard (555)
        /// 123-4567, Dashes 555-123-4567 and Dots 555.123.4567.
        /// </summary>
        public enum PhoneFormatType
        {
            None = 0,
            Parenthesis = 1,
            Dots = 2,
            Dashes = 3,
            Standard = 4
        }

        /// <summary>
        /// Returns sPhone in the chosen layout, or the input more or less as given when it cannot
        /// be read as a simple number. That covers text starting with a letter or an extension
        /// marker, anything with '@', a non-numeric extension, and a number for another country.
        /// sCountryCode is the caller's home code: when it is "1", a leading 1 is hidden in the
        /// output, otherwise it is shown as +1. A non-blank sExtensionSymbol turns off the
        /// extension-word rewriting and replaces the default " x" before the extension.
        /// </summary>
        public static string FormatPhone(string sPhone, PhoneFormatType formatType, string sCountryCode = null, string sExtensionSymbol = null)
        {
            if (formatType == PhoneFormatType.None)
            {
                return sPhone;
            }

            // Null, empty and whitespace-only input comes back as is, before any indexing.
            if (string.IsNullOrWhiteSpace(sPhone))
            {
                return sPhone;
            }

            // Kept for the catch block and the non-numeric-extension exit, which return this exact
            // text.
            string sPhoneOriginal = sPhone;
            try
            {
                // Remove any leading zeroes, so numbers like 01-050-500-5050 get the "01" and the "0" removed from in front of 50
                sPhone = RemoveLeadingZero(sPhone, sCountryCode);

                sPhone = sPhone.Trim();

                // Extension markers and the shape checks below work on this lowercased copy; the
                // number part is later taken back out of it, so the result is lowercased too.
                string sPhoneLower = sPhone.ToLower();

                // Without a custom symbol, every way of writing an extension collapses to " x".
                // "extension", "ext" and "x." become "x", a double space also counts as a marker,
                // and any space before an x is removed before one is put back. E.g. "555-1234 ext.
                // 89" becomes "555-1234 x 89".
                if (string.IsNullOrWhiteSpace(sExtensionSymbol))
                {
                    sPhoneLower = sPhoneLower.Replace("extension", "x");
                    sPhoneLower = sPhoneLower.Replace("ext", "x");
                    sPhoneLower = sPhoneLower.Replace("x.", "x");
                    sPhoneLower = sPhoneLower.Replace("  ", "x");
                    sPhoneLower = sPhoneLower.Replace(" x", "x");
                    sPhoneLower = sPhoneLower.Replace("x", " x");
                }

                // Text that begins with an extension marker has no number in front of it, so the
                // trimmed input is returned.
                if (sPhoneLower.StartsWith(" x"))
                {
                    return sPhone;
                }

                sPhoneLower = sPhoneLower.Trim();

                if (sPhoneLower.Length == 0)
                {
                    return sPhone;
                }

                // A '@' means an email address rather than a number.
                if (sPhoneLower.IndexOf("@") >= 0)
                {
                    return sPhone;
                }

                // Null and empty are treated alike from here on.
                if (sCountryCode == null)
                {
                    sCountryCode = "";
                }

                // For a caller code other than 1, the code is stripped when it is written at the
                // front as "+CC", "(CC)", "CC " or "[CC]"; each check runs on the result of the
                // previous one.
                if (string.IsNullOrWhiteSpace(sCountryCode) == false && !string.Equals(sCountryCode, "1"))
                {
                    if (sPhone.StartsWith("+" + sCountryCode) == true)
                    {
                        sPhone = sPhone.Substring(1 + sCountryCode.Length).Trim();
                    }

                    if (sPhone.StartsWith("(" + sCountryCode + ")") == true)
                    {
                        sPhone = sPhone.Substring(2 + sCountryCode.Length).Trim();
                    }

                    if (sPhone.StartsWith(sCountryCode + " ") == true)
                    {
                        sPhone = sPhone.Substring(1 + sCountryCode.Length).Trim();
                    }

                    if (sPhone.StartsWith("[" + sCountryCode + "]") == true)
                    {
                        sPhone = sPhone.Substring(2 + sCountryCode.Length).Trim();
                    }
                }

                {
                    char oneChar;

                    // Find the first non-number character
                    string sPhoneFirstSignificantCharacters = sPhone;
                    int iCharacterPos = 1;
                    oneChar = sPhoneFirstSignificantCharacters[iCharacterPos];
                    while (char.IsDigit(oneChar) || (sPhone[0] == '(' && oneChar == ')'))
                    {
                        iCharacterPos++;
                        oneChar = sPhoneFirstSignificantCharacters[iCharacterPos];
                        if (iCharacterPos >= (sPhoneFirstSignificantCharacters.Length - 1))
                        {
                            break;
                        }
                    }
                }

                string sPhoneCountryCode = "", sPhoneAreaCode = "", sPhonePrefix = "", sPhonePostfix = "";

                // Numbers for other countries are not reformatted. With a caller code other than
                // 1, only text starting with "+1" goes on, and anything else is returned with the
                // code prefix already stripped above.
                if (!string.IsNullOrWhiteSpace(sCountryCode) && (!sCountryCode.Equals("1")) && (!sPhone.Substring(0, 2).Equals("+1")))
                {
                    return sPhone;
                }

                // Likewise, a '+' followed by anything but 1 marks a foreign number, which is
                // returned as it stands.
                if (sPhone.StartsWith("+") && !sPhone.Substring(1, 1).Equals("1"))
                {
                    return sPhone;
                }

                int iNumberDigits = 0;
                int iArea1NumberCount = 0;
                char c1;
                char c1FirstDigit = '\0';

                int iPhoneLength = sPhoneLower.Length;
                int iPos = 0;

                // A leading letter means a word or name, not a number.
                if (iPhoneLength > 0)
                {
                    c1 = sPhoneLower[iPos];
                    // If the first character is not a number, then it is not a simple phone number
                    if ((c1 >= 'a' && c1 <= 'z') || (c1 >= 'A' && c1 <= 'Z'))
                    {
                        return sPhone;
                    }
                }

                // Counts digits and letters up to the extension marker, with letters counted like
                // digits; the count matters only for the seven-digit case with caller code 1
                // below.
                for (iPos = 0; iPos < iPhoneLength; iPos++)
                {
                    c1 = sPhoneLower[iPos];
                    if (c1 == 'x')
                    {
                        break;
                    }

                    if ((c1 >= '0' && c1 <= '9') || (c1 >= 'a' && c1 <= 'z') || (c1 >= 'A' && c1 <= 'Z'))
                    {
                        iNumberDigits++;
                        if (c1FirstDigit == 0)
                        {
                            c1FirstDigit = c1;
                        }
                    }
                    else
                    {
                        if ((iNumberDigits != 0) && (iArea1NumberCount == 0))
                        {
                            iArea1NumberCount = iNumberDigits;
                        }
                    }
                }

                // TokenWord's result becomes the number to format, and whatever it leaves in
                // sPhoneLower is treated as the extension.
                sPhone = Utility.TokenWord(ref sPhoneLower, "x");

                // Starts from the caller's code; a leading 1 or text before '(' can override it
                // below.
                sPhoneCountryCode = sCountryCode;

                string sExtension = sPhoneLower;
                // int.TryParse accepts surrounding whitespace, so " 89" passes, while "12a" sends
                // the untouched original back.
                if (sPhoneLower != null && sPhoneLower.Length > 0)
                {
                    int iDummy = 0;
                    if (int.TryParse(sPhoneLower, out iDummy) == false) return sPhoneOriginal; // If the extension number is not number, then just leave it
                }

                // With caller code 1 and exactly seven digits, parentheses, '+' and spaces are
                // squeezed out. So "555 1234" reaches the no-separator branch as "5551234" and is
                // split into 555-1234.
                if (string.Equals(sPhoneCountryCode, "1") && (iNumberDigits == 7))
                {
                    sPhone = sPhone.Replace("(", "");
                    sPhone = sPhone.Replace(")", "");
                    sPhone = sPhone.Replace("+", "");
                    sPhone = sPhone.Replace(" ", "");
                }

                sPhone = sPhone.Trim();

                // The leading '+' has served as a marker; only what follows it is parsed from
                // here.
                if (sPhone.StartsWith("+"))
                {
                    sPhone = sPhone.Substring(1);
                }

                // If the phone starts with a 1, then see if they include the area code in the country code
                // but don't strip it out if the number is just ten 1s
                if (sPhone.StartsWith("1") && (sPhone.Equals("1111111111") == false))
                {
                    sPhoneCountryCode = "1";
                    sPhone = sPhone.Substring(1);

                    while (sPhone.Length > 0)
                    {
                        c1 = sPhone[0];
                        if ((c1 >= '0' && c1 <= '9') || (c1 >= 'a' && c1 <= 'z') || (c1 >= 'A' && c1 <= 'A') || (c1 == '(') || (c1 == '*'))
                        {
                            break;
                        }
                        sPhone = sPhone.Substring(1);
                    }
                }

                // A '(' at the start opens the area code, while text before a later '(' is taken
                // as the country code. Either way, TokenWord up to ')' yields the area code, e.g.
                // 555 from "(555) 123-4567".
                int iPos1 = sPhone.IndexOf("(");
                if (iPos1 >= 0)
                {
                    if (iPos1 == 0)
                    {
                        sPhone = sPhone.Substring(1);
                    }
                    else
                    {
                        sPhoneCountryCode = Utility.TokenWord(ref sPhone, "(");
                    }

                    sPhoneAreaCode = Utility.TokenWord(ref sPhone, ")");
                }
                else
                {
                    // Without parentheses, a '-', '.' or space at index 3 marks a three-character
                    // area code, but only in text longer than nine characters, so a bare
                    // "123-4567" keeps 123 as its prefix. The next separator type is tried only
                    // when the first occurrence of the previous one is not at index 3.
                    iPos1 = sPhone.IndexOf("-");
                    if (iPos1 == 3)
                    {
                        if (sPhone.Length > 9)
                        {
                            sPhoneAreaCode = Utility.TokenWord(ref sPhone, "-");
                        }
                    }
                    else
                    {
                        iPos1 = sPhone.IndexOf(".");
                        if (iPos1 == 3)
                        {
                            if (sPhone.Length > 9)
                            {
                                sPhoneAreaCode = Utility.TokenWord(ref sPhone, ".");
                            }
                        }
                        else
                        {
                            iPos1 = sPhone.IndexOf(" ");
                            if ((iPos1 == 3) && (sPhone.Length > 9))
                            {
                                sPhoneAreaCode = Utility.TokenWord(ref sPhone, " ");
                            }
                        }
                    }
                }
                // Any '+' is removed here and added back per layout below.
                sPhoneCountryCode = sPhoneCountryCode.Replace("+", "");
                sPhoneCountryCode = sPhoneCountryCode.Trim();

                sPhone = sPhone.Trim();

                // The first '-', else '.', else space splits the rest into prefix and postfix;
                // later separators stay inside the postfix.
                iPos1 = sPhone.IndexOf("-");
                if (iPos1 == -1) iPos1 = sPhone.IndexOf(".");
                if (iPos1 == -1) iPos1 = sPhone.IndexOf(" ");

                // With no separator, the split goes by length: three then four characters for
                // seven characters with code 1, and three-three-four for ten when the code is 1 or
                // none was given at all. Any other length ends up whole in the postfix.
                if (iPos1 == -1)
                {
                    if (string.Equals(sPhoneCountryCode, "1") && (sPhone.Length == 7))
                    {
                        sPhonePrefix = sPhone.Substring(0, 3);
                        sPhonePostfix = sPhone.Substring(3);
                    }
                    else
                    {
                        // E.g. "5551234567" with no codes gives area 555, prefix 123 and postfix
                        // 4567.
                        if ((string.Equals(sPhoneCountryCode, "1")) || ((string.IsNullOrWhiteSpace(sPhoneCountryCode)) && (string.IsNullOrWhiteSpace(sCountryCode))))
                        {
                            if ((string.IsNullOrWhiteSpace(sPhoneAreaCode)) && (sPhone.Length == 10))
                            {
                                sPhoneAreaCode = sPhone.Substring(0, 3);
                                sPhonePrefix = sPhone.Substring(3, 3);
                                sPhonePostfix = sPhone.Substring(6);
                            }
                            else
                            {
                                sPhonePrefix = "";
                                sPhonePostfix = sPhone;
                            }
                        }
                        else
                        {
                            sPhonePrefix = "";
                            sPhonePostfix = sPhone;
                        }
                    }
                }
                else
                {
                    sPhonePrefix = sPhone.Substring(0, iPos1);
                    sPhonePostfix = sPhone.Substring(iPos1 + 1);
                }

                // Country code 1 is hidden when it matches the caller's own code and shown as +1
                // otherwise, so "15551234567" with no caller code comes out as "+1 555-123-4567"
                // in Dashes.
                if (string.Equals(sCountryCode, "1") == true)
                {
                    if (string.Equals(sPhoneCountryCode, "1") == true)
                    {
                        sPhoneCountryCode = "";
                    }
                }
                else
                {
                    if (string.Equals(sPhoneCountryCode, "1") == true)
                    {
                        sPhoneCountryCode = "+1";
                    }
                }

                // For a foreign caller code with nothing parsed for country or area, the caller's
                // code fills the area slot behind a bare '+'.
                if (!string.IsNullOrWhiteSpace(sCountryCode) && !string.Equals(sCountryCode, "1") && string.IsNullOrWhiteSpace(sPhoneCountryCode) && string.IsNullOrWhiteSpace(sPhoneAreaCode))
                {
                    sPhoneCountryCode = "+";
                    sPhoneAreaCode = sCountryCode;
                }

                // Prefix and postfix are joined by '-'; if either is blank, the other is used
                // alone.
                sPhone = "";
                if (!string.IsNullOrWhiteSpace(sPhonePrefix))
                {
                    if (!string.IsNullOrWhiteSpace(sPhonePostfix))
                    {
                        sPhone = sPhonePrefix + "-" + sPhonePostfix;
                    }
                    else
                    {
                        sPhone = sPhonePrefix;
                    }
                }
                else
                {
                    sPhone = sPhonePostfix;
                }

                // Each layout adds the area code only when it has two to four characters; any
                // other area code is left out of the result. Dashes and Dots put the country code
                // in front with a '+' and a space. Parenthesis and Standard place it directly
                // before '(' and only together with an area code.
                switch (formatType)
                {
                    case PhoneFormatType.Dashes:
                        if ((sPhoneAreaCode?.Length >= 2) && (sPhoneAreaCode?.Length <= 4))
                        {
                            sPhone = sPhoneAreaCode + "-" + sPhone;
                        }

                        if (sPhoneCountryCode?.Length > 0)
                        {
                            if (!sPhoneCountryCode.StartsWith("+")) sPhoneCountryCode = "+" + sPhoneCountryCode;
                            sPhone = sPhoneCountryCode + " " + sPhone;
                        }
                        break;

                    case PhoneFormatType.Parenthesis:
                        if ((sPhoneAreaCode?.Length >= 2) && (sPhoneAreaCode?.Length <= 4))
                        {
                            sPhone = sPhoneCountryCode + "(" + sPhoneAreaCode + ")" + sPhone;
                        }

                        break;

                    case PhoneFormatType.Standard:
                        if ((sPhoneAreaCode?.Length >= 2) && (sPhoneAreaCode?.Length <= 4))
                        {
                            sPhone = sPhoneCountryCode + "(" + sPhoneAreaCode + ") " + sPhone;
                        }

                        break;

                    case PhoneFormatType.Dots:
                        // The prefix-postfix dash becomes a dot before the area code is added.
                        sPhone = sPhone.Replace("-", ".");

                        if ((sPhoneAreaCode?.Length >= 2) && (sPhoneAreaCode?.Length <= 4))
                        {
                            sPhone = sPhoneAreaCode + "." + sPhone;
                        }

                        if (sPhoneCountryCode?.Length > 0)
                        {
                            if (!sPhoneCountryCode.StartsWith("+")) sPhoneCountryCode = "+" + sPhoneCountryCode;
                            sPhone = sPhoneCountryCode + " " + sPhone;
                        }
                        break;
                }

                if (!string.IsNullOrWhiteSpace(sExtension))
                {
                    // The custom symbol, or " x" by default, goes between the number and the
                    // extension.
                    sPhone = sPhone + (string.IsNullOrWhiteSpace(sExtensionSymbol) ? " x" : sExtensionSymbol) + sExtension;
                }

                // An empty result falls back to the original text.
                if (string.IsNullOrWhiteSpace(sPhone))
                {
                    sPhone = sPhoneOriginal;
                }
            }
            catch (System.Exception e)
            {
                // Any exception while parsing goes to Log.e together with the input, and the
                // original text is returned unchanged.
                Log.e(TAG, "FormatPhone(" + sPhoneOriginal + ")", e);
                sPhone = sPhoneOriginal;
            }

            return sPhone;
        }

        /// <summary>
        /// The run of characters before the first non-digit is a country-code candidate, with a
        /// '(..)' pair counting as part of it. It is kept only if it starts with '+' or its digits
        /// equal the caller's code, and a '0' right after it is then dropped. E.g. "(1)
        /// 050-500-5050" with code 1 becomes "(1) 50-500-5050". With blank phone or code, or no
        /// usable candidate, the input is returned as is.
        /// </summary>
        public static string RemoveLeadingZero(string sPhone, string sCountryCode = null)
        {
            if (string.IsNullOrWhiteSpace(sPhone)) return sPhone;

            if (string.IsNullOrWhiteSpace(sCountryCode)) return sPhone;

            string sPhoneFirstSignificantCharacters = sPhone;
            // Find the first non-number character
            int iCharacterPos = 1;
            // Scanning starts at index 1 so a leading '(' or '+' belongs to the candidate;
            // iCharacterPos ends on the first character past it, or at the end.
            char oneChar = sPhone[iCharacterPos];
            while (char.IsDigit(oneChar) || (sPhone[0] == '(' && oneChar == ')'))
            {
                iCharacterPos++;
                if (iCharacterPos >= sPhone.Length)
                {
                    break;
                }
                oneChar = sPhoneFirstSignificantCharacters[iCharacterPos];
            }
            string sMaybeCountryCodeInFront = sPhone.Substring(0, iCharacterPos);
            // A run covering the whole text, or four or more leading digits, is part of the number
            // rather than a country code.
            if (sMaybeCountryCodeInFront.Equals(sPhone) || (char.IsDigit(sMaybeCountryCodeInFront[0]) && (sMaybeCountryCodeInFront.Length > 3)))
            {
                sMaybeCountryCodeInFront = "";
            }

            // A candidate starting with 0 is replaced by the text after that zero, which then has
            // to pass the code check below.
            if ((sMaybeCountryCodeInFront.Length > 0) && (sMaybeCountryCodeInFront.StartsWith("0")))
            {
                sMaybeCountryCodeInFront = "";

                // We have a leading zero increase the character position sto skip the 0
                if (sPhone.StartsWith("0"))
                {
                    sMaybeCountryCodeInFront = sPhone.Substring(1);
                }
            }

            // Make sure the country code matches, cuz if not, then the first one or two digits are not the country code
            if ((sMaybeCountryCodeInFront.Length > 0) && (!sMaybeCountryCodeInFront.StartsWith("+")))
            {
                // Codes are compared by their digits only, so "(1)" matches "1".
                if ((string.IsNullOrWhiteSpace(sCountryCode)) || (!string.Equals(NumbersOnly(sMaybeCountryCodeInFront), NumbersOnly(sCountryCode))))
                {
                    sMaybeCountryCodeInFront = "";
                }
            }

            // Make sure stop-loss in front of 050-500-5050 is stripped off anyway.
            if (sMaybeCountryCodeInFront.Length > 0)
            {
                // A trailing non-digit is cut from the candidate unless it closes a parenthesised
                // code.
                char lastChracter = sMaybeCountryCodeInFront[sMaybeCountryCodeInFront.Length - 1];
                if (!char.IsDigit(lastChracter))
                {
                    if (!((sMaybeCountryCodeInFront[0] == '(') && (lastChracter == ')')))
                    {
                        sMaybeCountryCodeInFront = sMaybeCountryCodeInFront.Substring(0, sMaybeCountryCodeInFront.Length - 1);
                    }
                }

                // The remainder after the candidate is trimmed and a leading '0' dropped; a
                // separator followed by '0' keeps the separator, so "-050-500" becomes "-50-500".
                if (iCharacterPos < sPhone.Length)
                {
                    sPhoneFirstSignificantCharacters = sPhone.Substring(iCharacterPos);
                }
                else
                {
                    sPhoneFirstSignificantCharacters = sPhone;
                }

                sPhoneFirstSignificantCharacters = sPhoneFirstSignificantCharacters.Trim();

                int iLength = sPhoneFirstSignificantCharacters.Length;
                char c1 = '\0';
                if (iLength >= 1)
                {
                    c1 = sPhoneFirstSignificantCharacters[0];
                }

                if (c1 == '0')
                {
                    sPhone = sPhoneFirstSignificantCharacters.Substring(1);
                }
                else if ((iLength >= 2) && (!char.IsDigit(c1)) && (sPhoneFirstSignificantCharacters[1] == '0'))
                {
                    sPhoneFirstSignificantCharacters = sPhoneFirstSignificantCharacters.Substring(0, 1) + c1.ToString() + sPhoneFirstSignificantCharacters.Substring(2);
                    sPhone = sPhoneFirstSignificantCharacters.Substring(1);
                }
                else
                {
                    sPhone = sPhoneFirstSignificantCharacters;
                }

                sPhone = sPhone.Trim();

                // The candidate is put back in front with a space, or without one when the
                // remainder starts with ')'.
                if (sPhone.IndexOf(sMaybeCountryCodeInFront) != 0)
                {
                    c1 = sPhone[0];
                }
                if (c1 == ')')
                {
                    sPhone = sMaybeCountryCodeInFront + sPhone;
                }
                else
                {
                    sPhone = sMaybeCountryCodeInFront + " " + sPhone;
                }
            }

            return sPhone;
        }

        /// <summary>
        /// Keeps only characters that char.IsNumber accepts, which covers ASCII digits and other
        /// Unicode numeric characters; null or blank input comes back unchanged.
        /// </summary>
        private static string NumbersOnly(string sValue)
        {
            if (string.IsNullOrWhiteSpace(sValue)) return sValue;

            string sTemporaryString = "";

            string sPhoneFirstSignificantCharacters = sValue;
            for (int iCharacterPos = 0; iCharacterPos < sPhoneFirstSignificantCharacters.Length; iCharacterPos++)
            {
                char oneChar = sPhoneFirstSignificantCharacters[iCharacterPos];
                if (char.IsNumber(oneChar))
                {
                    sTemporaryString += oneChar;
                }
            }

            return sTemporaryString;
        }
    }
}
