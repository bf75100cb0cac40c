/*
 * Works out which product edition this machine runs and whether it is licensed, keeping all
 * registration state in per-user registry values. A computer ID is derived from the Windows owner
 * name and installation data; from it plus the product code, user count and build number,
 * GetRegisteredKeyCode computes a six-digit keycode, and IsRegistered compares that against the
 * stored Keycode. Unregistered paid editions run an evaluation period timed from an encoded date
 * stamp kept in a separate registry location. The server methods post form data to the licensing
 * service and apply its answer through RegisterWithKeycode, UserCount and Unregister. Because
 * ProductCode and UserCount are read back from the registry on every access, the order in which
 * they are written matters.
 */
using QuaviRex.Database;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Text;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using static QuaviRex.Utility;
using System.Windows.Documents;
using QuaviRex;
using System.Diagnostics.Eventing.Reader;
using System.Diagnostics.Eventing;

namespace QuaviRex.Helpers
{
    public class Registration
    {
        /// <summary>
        /// Log tag passed to Log.d and Log.e.
        /// </summary>
        private const string TAG = "Registration";

        /// <summary>
        /// Edition identifiers, numbered from Unknown = 0 upward; Product maps each
        /// PRODUCTCODE_DEJAOFFICE_* string to one of these, and every other code maps to Unknown.
        /// </summary>
        public enum ProductId
        {
            Unknown = 0,
            Standalone,
            Outlook,
            Express,
            Pro,
            Google,
            StandaloneFree,
            GoogleFree,
            WindowsStore
        }

        public enum LiveDeskCalType
        {
            Free = 0,
            Lite = 1,
            Pro = 2
        }

        static public LiveDeskCalType LiveDeskCalMode = LiveDeskCalType.Lite;

        // NOTE if these PRODUCTCODE_* values are changed, the fallback code in ServerVerify() 
        // should also be changed to new or removed PRODUCTCODE_* values

        public const string PRODUCTCODE_DEJAOFFICE_STANDALONE = "DPCS";
        public const string PRODUCTCODE_DEJAOFFICE_OUTLOOK = "DPCO";
        public const string PRODUCTCODE_DEJAOFFICE_EXPRESS = "DPCX";
        public const string PRODUCTCODE_DEJAOFFICE_PRO = "DPCP";
        public const string PRODUCTCODE_DEJAOFFICE_GOOGLE = "DPCG";

        /// <summary>
        /// Free editions share the "FREE-" prefix, which is what IsFreeProductCode tests for.
        /// </summary>
        public const string PRODUCTCODE_DEJAOFFICE_STANDALONE_FREE = "FREE-DPCS";
        public const string PRODUCTCODE_DEJAOFFICE_GOOGLE_FREE = "FREE-DPCG";

        public const string PRODUCTCODE_DEJAOFFICE_WINDOWS_STORE = "DPCWS";

        /// <summary>
        /// Codes used when Product.IsLiveDeskCal is set; they are checked for validity, key
        /// generation and free status separately from the other family.
        /// </summary>
        public const string PRODUCTCODE_LIVEDESKCAL_FREE = "LDCF";
        public const string PRODUCTCODE_LIVEDESKCAL_LITE = "LDCL";
        public const string PRODUCTCODE_LIVEDESKCAL_PRO = "LDCP";


        public static bool IsBeta { get; } = true;

        /// <summary>
        /// Length of the evaluation period in days; EvalDaysRemaining counts down from it and
        /// clamps its result to the range 0..14.
        /// </summary>
        const int EVAL_DAYS = 14;
        const string SERVER_URL = "https://secure.licensing-vendor.example/license/";

        /// <summary>
        /// Recomputed on every read from ProductID, so if the registered owner name or the
        /// installation data changes, the ID changes and every keycode computed from it stops
        /// matching.
        /// </summary>
        public static string ComputerID
        {
            get { return GenerateCompID(ProductID); }
        }

        /// <summary>
        /// Name, email and purchase ID are plain per-user registry strings; ServerCheck sends them
        /// to the server, and a missing email and purchase ID stops it from contacting the server
        /// at all.
        /// </summary>
        public static string RegistrationName
        {
            get { return RegistryHelper.GetString(Registry.CurrentUser, App.RegistryAppPath, "Name", null); }
            set { RegistryHelper.SetString(Registry.CurrentUser, App.RegistryAppPath, "Name", value); }
        }

        public static string RegistrationEmail
        {
            get { return RegistryHelper.GetString(Registry.CurrentUser, App.RegistryAppPath, "Email", null); }
            set { RegistryHelper.SetString(Registry.CurrentUser, App.RegistryAppPath, "Email", value); }
        }

        public static string RegistrationPurchaseID
        {
            get { return RegistryHelper.GetString(Registry.CurrentUser, App.RegistryAppPath, "PurchaseID", null); }
            set { RegistryHelper.SetString(Registry.CurrentUser, App.RegistryAppPath, "PurchaseID", value); }
        }

        /// <summary>
        /// Builds a machine-specific string made of four letters derived from the Windows
        /// DigitalProductId, followed by the registered owner name, which GenerateCompID then
        /// reduces to a short ID.
        /// </summary>
        private static string ProductID
        {
            get
            {
                string sProduct = null;

                string sName = null;
                // Tries the owner name in four places, current user before local machine and
                // "Windows" before "Windows NT", and keeps the first non-empty one.
                sName = RegistryHelper.GetString(Registry.CurrentUser, "Software\\Microsoft\\Windows\\CurrentVersion", "RegisteredOwner", null);
                if (string.IsNullOrEmpty(sName))
                    sName = RegistryHelper.GetString(Registry.LocalMachine, "Software\\Microsoft\\Windows\\CurrentVersion", "RegisteredOwner", null);
                if (string.IsNullOrEmpty(sName))
                    sName = RegistryHelper.GetString(Registry.CurrentUser, "Software\\Microsoft\\Windows NT\\CurrentVersion", "RegisteredOwner", null);
                if (string.IsNullOrEmpty(sName))
                    sName = RegistryHelper.GetString(Registry.LocalMachine, "Software\\Microsoft\\Windows NT\\CurrentVersion", "RegisteredOwner", null);

                byte[] data = null;
                // The DigitalProductId is looked up in the same four places, stopping at the first
                // that returns data.
                data = RegistryHelper.GetBinary(Registry.CurrentUser, "Software\\Microsoft\\Windows\\CurrentVersion", "DigitalProductId", null);
                if (data == null)
                    data = RegistryHelper.GetBinary(Registry.LocalMachine, "Software\\Microsoft\\Windows\\CurrentVersion", "DigitalProductId", null);
                if (data == null)
                    data = RegistryHelper.GetBinary(Registry.CurrentUser, "Software\\Microsoft\\Windows NT\\CurrentVersion", "DigitalProductId", null);
                if (data == null)
                    data = RegistryHelper.GetBinary(Registry.LocalMachine, "Software\\Microsoft\\Windows NT\\CurrentVersion", "DigitalProductId", null);

                sProduct = "";
                // Data shorter than 164 bytes contributes no letters, so the result is then just
                // the owner name, or empty when that is missing too.
                if (data != null && data.Length >= (164))
                {
                    for (int i = 0; i < 4; i++)
                    {
                        // Each of bytes 160..163 becomes a letter A..Z through modulo 26; for
                        // example a byte of 200 gives 200 % 26 = 18, which is 'S'.
                        sProduct += (char)((byte)(65) + (data[160 + i] % 26));
                    }
                }
                sProduct += sName;

                return sProduct;
            }
        }

        /// <summary>
        /// Returns 1 for every edition that does not support user counts; for one that does, the
        /// stored "UserCount" value is returned, falling back to the edition default (5 for
        /// PRODUCTCODE_DEJAOFFICE_PRO).
        /// </summary>
        public static int UserCount
        {
            get {
                // The raw registry product is read here instead of ProductCode, because the
                // ProductCode getter itself reads UserCount; falling back to ProductCode happens
                // only when the registry value is blank, and in that case ProductCode does not
                // call back into UserCount.
                string sProductCode = ProductCodeInRegistry;
                if (string.IsNullOrWhiteSpace(sProductCode))
                    sProductCode = ProductCode;

                if (!IsUserCountSupportedForProductCode(sProductCode))
                    return 1;

                int iProductDefault = GetDefaultUserCountForProduct(sProductCode);

                return RegistryHelper.GetInt(Registry.CurrentUser, App.RegistryAppPath, "UserCount", iProductDefault);
            }

            // The setter checks the product already stored in the registry, so callers must write
            // ProductCode before UserCount, as RegisterWithKeycode does, or the value is silently
            // ignored.
            internal set
            {
                if (!IsUserCountSupportedForProductCode(ProductCodeInRegistry))
                    return;

                // A zero or negative count deletes the stored value, so the getter then falls back
                // to the edition default again.
                if (value <= 0)
                {
                    RegistryHelper.DeleteKeyValue(Registry.CurrentUser, App.RegistryAppPath, "UserCount");
                }
                else
                {
                    RegistryHelper.SetInt(Registry.CurrentUser, App.RegistryAppPath, "UserCount", value);
                }
            }
        }

        /// <summary>
        /// Only PRODUCTCODE_DEJAOFFICE_PRO has a nonzero default, and it is matched
        /// case-insensitively here, unlike IsUserCountSupportedForProductCode.
        /// </summary>
        public static int GetDefaultUserCountForProduct(string sProduct)
        {
            if (string.IsNullOrWhiteSpace(sProduct))
                return 0;

            if (sProduct.Equals(PRODUCTCODE_DEJAOFFICE_PRO, StringComparison.InvariantCultureIgnoreCase))
                return 05;

            return 0;
        }

        /// <summary>
        /// Reduces a key string to a three-character ID: its first character, uppercased, followed
        /// by the Crc of the whole string modulo 100 as two digits.
        /// </summary>
        private static string GenerateCompID(string sKeyName)
        {
            string sCompID = null;

            // ProductID can return an empty string when no owner name or installation data is
            // found, so a fixed literal stands in to keep sKeyName[0] from throwing.
            if (string.IsNullOrEmpty(sKeyName))
                sKeyName = "Wayland";

            // A key starting with 'O' or 'o' gets "R" prepended, so the ID then starts with 'R'
            // and the checksum also covers the extra character.
            if (sKeyName[0] == 'O' || sKeyName[0] == 'o')
                sKeyName = "R" + sKeyName;

            // Example: for "Ab", Crc is 65+0 + 98+1 = 164, 164 % 100 = 64, giving "A64". The
            // {1:D2} format keeps single-digit remainders two wide, so 7 becomes "07".
            sCompID = string.Format("{0}{1:D2}", sKeyName[0], Crc(sKeyName) % 100);

            sCompID = sCompID.ToUpper();
            while (sCompID.Length < 3)
                sCompID = "X" + sCompID;

            return sCompID;
        }

        /// <summary>
        /// Despite its name this is a simple additive checksum: each character's code plus its
        /// index, summed as uint. For example "AB" gives 65 + (66+1) = 132. Null, empty or "-" all
        /// return 0.
        /// </summary>
        public static uint Crc(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
                return 0;
            if (sValue.Equals("-"))
                return 0;

            uint uiCRC = 0;
            // TrimEnd with an empty array trims trailing whitespace, so "AB " and "AB" give the
            // same sum.
            sValue = sValue.TrimEnd(Array.Empty<char>());
            for (int i = 0; i < sValue.Length; i++)
            {
                uiCRC += (uint)(sValue[i] + i);
            }
            return uiCRC;
        }

        /// <summary>
        /// Stored keycode as entered or computed; IsRegistered compares it against a freshly
        /// computed value. Setting null deletes the registry value, while IsRegistered = false
        /// writes an empty string instead.
        /// </summary>
        public static string Keycode
        {
            get { return RegistryHelper.GetString(Registry.CurrentUser, App.RegistryAppPath, "Keycode", null); ; }
            internal set
            {
                if (value == null)
                    RegistryHelper.DeleteKeyValue(Registry.CurrentUser, App.RegistryAppPath, "Keycode");
                else
                    RegistryHelper.SetString(Registry.CurrentUser, App.RegistryAppPath, "Keycode", value);
            }
        }

        /// <summary>
        /// Raw "Product" value with no fallback; unlike ProductCode, it returns null when nothing
        /// has been stored.
        /// </summary>
        static private string ProductCodeInRegistry
        {
            get
            {
                return RegistryHelper.GetString(Registry.CurrentUser, App.RegistryAppPath, "Product", null);
            }
        }


        static private string VerFile
        {
            get { return QuaviRex.Product.VerFile; }
        }



        /// <summary>
        /// Resolves the current edition in priority order: the product stored in the registry, then
        /// the contents of the .ver file, then a default for this build family. This getter never
        /// returns null or empty, because the last step always assigns a code.
        /// </summary>
        public static string ProductCode
        {
            get
            {
                String sProduct = null;

                string sProdKey = ProductCodeInRegistry;

                // FIRST CHECK FOR CLEANLY REGISTERED ONES
                if (!string.IsNullOrEmpty(sProdKey))
                {
                    string sKeyCode = null;
                    // The stored keycode is checked against the stored product here, but a
                    // non-empty registry product is also taken by the next step, so it is returned
                    // whether or not the keycode matches; IsRegistered is what tells the two cases
                    // apart.
                    sKeyCode = GetRegisteredKeyCode(ComputerID, sProdKey, UserCount);
                    if (string.Equals(Keycode, sKeyCode, StringComparison.InvariantCultureIgnoreCase))
                    {
                        sProduct = sProdKey;
                    }
                }

                // SECONDLY CHECK FOR ANY "REGISTERED" PRODUCT
                if (string.IsNullOrEmpty(sProduct) && !string.IsNullOrEmpty(sProdKey))
                {
                    sProduct = sProdKey;
                }

                // NEXT CHECK FOR ".ver" FILE
                string sFile = VerFile;
                // The .ver file is read only when no product is stored, and its whole contents
                // become the product code, so any trailing whitespace or newline in the file
                // becomes part of the code.
                if (string.IsNullOrEmpty(sProduct) && !string.IsNullOrEmpty(sFile) && File.Exists(sFile))
                {
                    sProduct = Utility.FileToString(sFile);
                }

                // FIRST CHECK FOR TYPE OF PRODUCT WE ARE RUNNING
                if (string.IsNullOrEmpty(sProduct))
                {
                    if(QuaviRex.Product.IsLiveDeskCal)
                       sProduct = PRODUCTCODE_LIVEDESKCAL_FREE;
                    else
                        sProduct = PRODUCTCODE_DEJAOFFICE_STANDALONE;
                }

                return sProduct;
            }

            // Writes only the registry value; the keycode is left alone, so after changing the
            // product IsRegistered is normally false until a matching keycode is stored (see
            // ProductSwitch).
            internal set
            {
                RegistryHelper.SetString(Registry.CurrentUser, App.RegistryAppPath, "Product", value);
            }
        }


        /// <summary>
        /// ProductCode with a version suffix, which is the form sent to the server in the "product"
        /// field.
        /// </summary>
        public static string ProductCodeWithVersion
        {
            get { return GetProductCodeWithVersion(ProductCode); }
        }

        /// <summary>
        /// Appends the build's thousands digit times ten, so with BuildNumber 5123 "DPCP" becomes
        /// "DPCP50". A code already ending in a digit is returned as is, so the suffix is never
        /// added twice.
        /// </summary>
        private static string GetProductCodeWithVersion(string sProductCode)
        {
            if (string.IsNullOrWhiteSpace(sProductCode))
                return sProductCode;

            if (Char.IsNumber(sProductCode[sProductCode.Length - 1]))
                return sProductCode;

            // Builds below 2000 get no suffix, and the code is sent unchanged.
            if (App.BuildNumber >= 2000)
            {
                sProductCode += ((App.BuildNumber / 1000) * 10).ToString();
            }

            return sProductCode;
        }


        /// <summary>
        /// True only when the stored keycode equals the one computed from the current ComputerID,
        /// ProductCode and UserCount, so a change to any of these, or to BuildNumber / 1000 through
        /// KeycodePrefix, unregisters the machine without any registry write.
        /// </summary>
        static public bool IsRegistered
        {
            get
            {
                // ComputerID and ProductCode are never empty in practice (see GenerateCompID and
                // ProductCode), so in effect only a missing or empty Keycode ends the check here.
                if (string.IsNullOrEmpty(ComputerID)) return false;
                if (string.IsNullOrEmpty(ProductCode)) return false;
                if (string.IsNullOrEmpty(Keycode)) return false;


                string sKeyCodeWithUserCount = GetRegisteredKeyCode(ComputerID, ProductCode, UserCount);
                // string.Equals here is ordinal and case-sensitive, while RegisterWithKeycode and
                // ProductCode compare case-insensitively; generated keycodes are all digits, so
                // the difference only matters for hand-entered values.
                bool bIsRegistered = Keycode.Equals(sKeyCodeWithUserCount);

                if (!bIsRegistered)
                {
                    // Example: a Pro install with no stored UserCount reads the default 5, so the
                    // key is first computed over "5" + ID; if that fails, a key computed with user
                    // count 0 (no prefix) is also accepted.
                    if (IsUserCountSupportedForProductCode(ProductCode) && UserCount == GetDefaultUserCountForProduct(ProductCode))
                    {
                        // SEE IF THE KEYCODE IS RIGHT EXCEPT THE USERCOUNT IS 0
                        // THIS ALLOWS SUPPORT FOR 5 USERS (WHICH IS THE DEFAULT ALLOWED AMOUNT FO BACKWARD COMPAT)
                        string sKeyCodeWithoutUserCount = GetRegisteredKeyCode(ComputerID, ProductCode, 0);
                        bIsRegistered = Keycode.Equals(sKeyCodeWithoutUserCount);
                    }
                }

                return bIsRegistered;
            }

            // Setting true writes the keycode for the current ComputerID, ProductCode and
            // UserCount, so those must already hold their final values. Setting false writes an
            // empty string, which the IsNullOrEmpty check above rejects.
            internal set
            {
                if (value)
                {
                    Keycode = GetRegisteredKeyCode(ComputerID, ProductCode, UserCount);
                }
                else
                {
                    Keycode = "";
                }
            }
        }

        /// <summary>
        /// Any unregistered state, including a free edition with no keycode, counts as evaluation.
        /// </summary>
        static public bool IsEval
        {
            get { return !IsRegistered; }
        }


        /// <summary>
        /// Registered and free editions never expire; otherwise reading EvalDaysRemaining also
        /// writes the evaluation start stamp if it is missing or unreadable.
        /// </summary>
        static public bool IsExpired
        {
            get
            {
                // NO HAVER REGISTERED
                if (IsRegistered == true)
                    return false;

                if (IsFree)
                    return false;

                // Expiry begins when one day remains, not zero: with 14 evaluation days, 13 full
                // days after the stamp leave 1 and already count as expired.
                if (EvalDaysRemaining > 1)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Computes the six-digit keycode expected for a computer ID, product and user count. The
        /// input string is the family prefix "DP" or "LD", then KeycodePrefix, then at most ten
        /// characters of the ID (with the user count prepended for Pro), hashed with a per-product
        /// version code. Returns null for an empty ID or product.
        /// </summary>
        internal static string GetRegisteredKeyCode(string sComputerID, string sProductCode, int iUserCount = 0)
        {
            if (string.IsNullOrEmpty(sComputerID)) return null;
            if (string.IsNullOrEmpty(sProductCode)) return null;

            string sOurPre = null;

            // sOurPre is always null at this point, so the prefix always comes from KeycodePrefix.
            if (sOurPre == null)
                sOurPre = KeycodePrefix;
            if (sOurPre == null)
                sOurPre = "";

            string sProdKeyFirst = "DP";
            if (QuaviRex.Product.IsLiveDeskCal)
                sProdKeyFirst = "LD";

            // The user count only takes part for editions that support it. For example, 10 users
            // and ID "A64" give "10A64", so each count needs its own keycode.
            if (iUserCount > 0 && IsUserCountSupportedForProductCode(sProductCode))
            {
                sComputerID = iUserCount.ToString() + sComputerID;
            }

            // Only the first ten characters are used, so for long prepended counts the end of the
            // ID is cut off; IDs from GenerateCompID are three characters long.
            string sOneCode = sProdKeyFirst + sOurPre + (sComputerID.Length > 10 ? sComputerID.Substring(0, 10) : sComputerID);

            // The version code both enters every step of the hash and scales the final value, so
            // the same ID gives different keys for different editions.
            int iVersion = GetVersionCodeForProductCode(sProductCode);

            UInt32 uList = 0;
            int i = 0;
            for (i = 0; i < sOneCode.Length; i++)
            {
                // Each step multiplies the running value by 2.5, using integer division on the
                // half, then adds 13 times the character code and the version. For example with
                // version 4, 'D' (68) gives 0 + 0 + 884 + 4 = 888, then 'P' (80) gives 888 + 1332
                // + 1040 + 4 = 3264.
                uList = (UInt32)(uList + ((uList * 3) / 2) + (sOneCode[i] * 13) + (iVersion));
                // Reducing modulo 100000000 keeps the value at or below 10^8, so the next step
                // stays near 2.5 * 10^8 and well inside UInt32.
                if (uList > 100000000)
                    uList %= 100000000;
            }
            // The largest version code is 7, so the product is at most 8 * 10^8, which still fits
            // in UInt32.
            uList = (UInt32)(uList * (iVersion + 1));
            string sData = String.Format("{0:D10}", uList);
            // The value is zero-padded to ten digits and only the last six are kept, so 1234567
            // becomes "0001234567" and then "234567". Keycodes are therefore always six digits,
            // leading zeros included.
            string sKeyCode = sData.Substring(sData.Length - 6);
            return sKeyCode;
        }


        /// <summary>
        /// Maps each product code to the version number used in key generation. The match is exact
        /// and case-sensitive, and any unlisted code, PRODUCTCODE_DEJAOFFICE_WINDOWS_STORE
        /// included, gives 0 just like PRODUCTCODE_LIVEDESKCAL_FREE.
        /// </summary>
        private static int GetVersionCodeForProductCode(string sProductCode)
        {
            if (string.IsNullOrEmpty(sProductCode)) return 0;

            int iVer = 0;
            switch (sProductCode)
            {
                case PRODUCTCODE_DEJAOFFICE_STANDALONE:
                    iVer = 1;
                    break;
                case PRODUCTCODE_DEJAOFFICE_OUTLOOK:
                    iVer = 2;
                    break;
                case PRODUCTCODE_DEJAOFFICE_EXPRESS:
                    iVer = 3;
                    break;
                case PRODUCTCODE_DEJAOFFICE_PRO:
                    iVer = 4;
                    break;
                case PRODUCTCODE_DEJAOFFICE_GOOGLE:
                    iVer = 5;
                    break;
                case PRODUCTCODE_DEJAOFFICE_STANDALONE_FREE:
                    iVer = 6;
                    break;
                case PRODUCTCODE_DEJAOFFICE_GOOGLE_FREE:
                    iVer = 7;
                    break;
                case PRODUCTCODE_LIVEDESKCAL_FREE:
                    iVer = 0;
                    break;
                case PRODUCTCODE_LIVEDESKCAL_LITE:
                    iVer = 1;
                    break;
                case PRODUCTCODE_LIVEDESKCAL_PRO:
                    iVer = 2;
                    break;
            }

            return iVer;
        }

        /// <summary>
        /// The build number's thousands part, such as "5" for build 5123, so keycodes generated
        /// under one thousands range do not match under another.
        /// </summary>
        private static string KeycodePrefix
        {
            get
            {
                return (App.BuildNumber / 1000).ToString();
            }
        }

        /// <summary>
        /// Stores a keycode if it matches this machine. With no product code, each edition of the
        /// current family is tried in a fixed order and the first match becomes the stored product.
        /// With a product code, only that product and user count are tried. Returns false, without
        /// changing any stored value, when nothing matches.
        /// </summary>
        internal static bool RegisterWithKeycode(string sKeycode, string sProductCode = null, int iUserCount = 0)
        {
            if (string.IsNullOrEmpty(sKeycode))
                return false;

            // An explicit product code outside the current family is rejected up front; the
            // automatic search below only ever tries codes it lists itself.
            if (!string.IsNullOrWhiteSpace(sProductCode) && !IsProductCodeValid(sProductCode))
                return false;

            bool bRegistered = true;

            // Only the Pro attempt uses iUserCount; every other edition is matched with user count
            // 0, so a keycode that includes a user count is recognised only for Pro.
            if (string.IsNullOrEmpty(sProductCode))
            {
                if (QuaviRex.Product.IsLiveDeskCal)
                {
                    if (sKeycode.Equals(GetRegisteredKeyCode(ComputerID, PRODUCTCODE_LIVEDESKCAL_FREE, 0), StringComparison.InvariantCultureIgnoreCase))
                    {
                        ProductCode = PRODUCTCODE_LIVEDESKCAL_FREE;
                    }
                    else if (sKeycode.Equals(GetRegisteredKeyCode(ComputerID, PRODUCTCODE_LIVEDESKCAL_LITE, 0), StringComparison.InvariantCultureIgnoreCase))
                    {
                        ProductCode = PRODUCTCODE_LIVEDESKCAL_LITE;
                    }
                    else if (sKeycode.Equals(GetRegisteredKeyCode(ComputerID, PRODUCTCODE_LIVEDESKCAL_PRO, 0), StringComparison.InvariantCultureIgnoreCase))
                    {
                        ProductCode = PRODUCTCODE_LIVEDESKCAL_PRO;
                    }
                    else
                    {
                        bRegistered = false;
                    }
                }
                else if (sKeycode.Equals(GetRegisteredKeyCode(ComputerID, PRODUCTCODE_DEJAOFFICE_STANDALONE, 0), StringComparison.InvariantCultureIgnoreCase))
                {
                    ProductCode = PRODUCTCODE_DEJAOFFICE_STANDALONE;
                }
                else if (sKeycode.Equals(GetRegisteredKeyCode(ComputerID, PRODUCTCODE_DEJAOFFICE_OUTLOOK, 0), StringComparison.InvariantCultureIgnoreCase))
                {
                    ProductCode = PRODUCTCODE_DEJAOFFICE_OUTLOOK;
                }
                else if (sKeycode.Equals(GetRegisteredKeyCode(ComputerID, PRODUCTCODE_DEJAOFFICE_EXPRESS, 0), StringComparison.InvariantCultureIgnoreCase))
                {
                    ProductCode = PRODUCTCODE_DEJAOFFICE_EXPRESS;
                }
                else if (sKeycode.Equals(GetRegisteredKeyCode(ComputerID, PRODUCTCODE_DEJAOFFICE_PRO, iUserCount), StringComparison.InvariantCultureIgnoreCase))
                {
                    // ProductCode is stored before UserCount on purpose: the UserCount setter only
                    // writes when the registry product already supports user counts.
                    ProductCode = PRODUCTCODE_DEJAOFFICE_PRO;
                    UserCount = iUserCount;
                }
                else if (sKeycode.Equals(GetRegisteredKeyCode(ComputerID, PRODUCTCODE_DEJAOFFICE_GOOGLE, 0), StringComparison.InvariantCultureIgnoreCase))
                {
                    ProductCode = PRODUCTCODE_DEJAOFFICE_GOOGLE;
                }
                else if (sKeycode.Equals(GetRegisteredKeyCode(ComputerID, PRODUCTCODE_DEJAOFFICE_STANDALONE_FREE, 0), StringComparison.InvariantCultureIgnoreCase))
                {
                    ProductCode = PRODUCTCODE_DEJAOFFICE_STANDALONE_FREE;
                }
                else if (sKeycode.Equals(GetRegisteredKeyCode(ComputerID, PRODUCTCODE_DEJAOFFICE_GOOGLE_FREE, 0), StringComparison.InvariantCultureIgnoreCase))
                {
                    ProductCode = PRODUCTCODE_DEJAOFFICE_GOOGLE_FREE;
                }
                else
                {
                    bRegistered = false;
                }

                if (bRegistered)
                {
                    Keycode = sKeycode;
                }
            }
            else
            {
                // UserCount is not written on this path, so IsRegistered matches later only if the
                // stored count already agrees with iUserCount; ServerVerify sets the count right
                // after calling this.
                if (sKeycode.Equals(GetRegisteredKeyCode(ComputerID, sProductCode, iUserCount), StringComparison.InvariantCultureIgnoreCase))
                {
                    ProductCode = sProductCode;
                    Keycode = sKeycode;
                }
                else
                {
                    bRegistered = false;
                }
            }


            if (bRegistered)
            {
                // A successful registration deletes the evaluation stamp, so a later
                // unregistration starts a new evaluation period from the next read of
                // EvalDaysRemaining.
                RemoveHiddenKey();

                Log.d(TAG, "RegisterWithKeycode(" + sKeycode + ") succeeded (ComputerID=" + ComputerID +
                    ") (ProductCode=" + ProductCode +
                    ") (UserCount=" + iUserCount.ToString() + ")");
            }
            else
            {
                Log.d(TAG, "RegiserWithKeycode(" + sKeycode + ") failed (ComputerID=" + ComputerID + ")");
            }

            return bRegistered;
        }

        /// <summary>
        /// Per-user registry key holding the encoded evaluation start date, with a different key
        /// for each product family.
        /// </summary>
        private static string HiddenRegistryLocation
        {
            get
            {
                if (QuaviRex.Product.IsLiveDeskCal)
                {
                    return @"Software\Microsoft\Windows\CurrentVersion\Explorer\UserAssist\{1BF78AF1-6DF8-4982-BD74-3B2E3C4B6FFB}\Count";
                }
                else
                    return @"Software\Microsoft\Windows\CurrentVersion\Explorer\UserAssist\{FE81C75E-7712-4822-B01D-56FA963B32BC}\Count";
            }
        }
        private static string HiddenRegistryValue
        {
            get { return "TZBPC"; }
        }

        /// <summary>
        /// Shifts each character up by its index, so "ab" becomes "ac"; DecodeHiddenValue reverses
        /// this exactly, and null or empty input is returned unchanged.
        /// </summary>
        private static string EncodeHiddenValue(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
                return sValue;

            string sEnc = null;

            sEnc = "";
            for (int i = 0; i < sValue.Length; i++)
            {
                sEnc += (char)(sValue[i] + i);
            }

            return sEnc;
        }
        /// <summary>
        /// Inverse of EncodeHiddenValue: subtracts each character's index, turning "ac" back into
        /// "ab".
        /// </summary>
        private static string DecodeHiddenValue(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
                return sValue;

            string sDec = null;

            sDec = "";
            for (int i = 0; i < sValue.Length; i++)
            {
                sDec += (char)(sValue[i] - i);
            }

            return sDec;
        }

        /// <summary>
        /// Days of evaluation left, from 0 to 14. The first read, or a read after the stamp was
        /// removed or found unreadable, stores today's date and so returns the full 14. Reading
        /// this property can therefore write to the registry.
        /// </summary>
        static public int EvalDaysRemaining
        {
            get
            {
                string sHiddenVal = DecodeHiddenValue(RegistryHelper.GetString(Registry.CurrentUser, HiddenRegistryLocation, HiddenRegistryValue, null));

                DateTime dtEvalDate = DateTime.MinValue;
                DateTime dtNow = DateTime.Now;
                // Today at local midnight, so the day count moves forward once per calendar day no
                // matter what time of day it is read.
                dtNow = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, DateTimeKind.Local);

                if (!string.IsNullOrEmpty(sHiddenVal))
                {
                    try
                    {
                        // A stamp that fails to parse is replaced with today, which resets the
                        // evaluation to the full period rather than ending it.
                        dtEvalDate = DateTimeFormatter.ParseDateCL(sHiddenVal);
                    }
                    catch
                    {
                        dtEvalDate = dtNow;
                        RegistryHelper.SetString(Registry.CurrentUser, HiddenRegistryLocation, HiddenRegistryValue, EncodeHiddenValue(DateTimeFormatter.DateCL(dtEvalDate)));
                    }
                }
                else
                {
                    dtEvalDate = dtNow;
                    RegistryHelper.SetString(Registry.CurrentUser, HiddenRegistryLocation, HiddenRegistryValue, EncodeHiddenValue(DateTimeFormatter.DateCL(dtEvalDate)));
                }

                int iTotalEvalDays = EVAL_DAYS;
                TimeSpan tmSpan = dtNow - dtEvalDate;
                // Truncating toward zero counts whole days: a stamp five days old gives 14 - 5 =
                // 9.
                int iDaysTried = (int)(tmSpan.TotalDays);
                int iDaysRemaining = iTotalEvalDays - iDaysTried;
                // A stamp from the future gives a negative day count and so more than 14 days
                // left, which the second clamp limits to 14.
                if (iDaysRemaining < 0)
                    iDaysRemaining = 0;
                if (iDaysRemaining > iTotalEvalDays)
                    iDaysRemaining = iTotalEvalDays;

                return iDaysRemaining;
            }
        }

        /// <summary>
        /// Deletes the evaluation stamp; it is called after successful registration and after an
        /// evaluation extension.
        /// </summary>
        internal static void RemoveHiddenKey()
        {
            RegistryHelper.DeleteKeyValue(Registry.CurrentUser, HiddenRegistryLocation, HiddenRegistryValue);
        }


        /// <summary>
        /// Localized display name for a product code. Null, empty or unknown codes fall back to the
        /// standalone name, and the free, express and pro names are reused by the other product
        /// family.
        /// </summary>
        public static string ProductNameForCode(string sProductCode)
        {
            if (string.IsNullOrEmpty(sProductCode))
                return App.GetString("AppNameStandalone");

            string sName = null;

            switch (sProductCode)
            {
                case PRODUCTCODE_DEJAOFFICE_STANDALONE:
                    sName = App.GetString("AppNameStandalone");
                    break;
                case PRODUCTCODE_DEJAOFFICE_OUTLOOK:
                    sName = App.GetString("AppNameOutlook");
                    break;
                case PRODUCTCODE_DEJAOFFICE_EXPRESS:
                    sName = App.GetString("AppNameExpress");
                    break;
                case PRODUCTCODE_DEJAOFFICE_PRO:
                    sName = App.GetString("AppNamePro");
                    break;
                case PRODUCTCODE_DEJAOFFICE_GOOGLE:
                    sName = App.GetString("AppNameGoogle");
                    break;
                case PRODUCTCODE_DEJAOFFICE_STANDALONE_FREE:
                    sName = App.GetString("AppNameFree");
                    break;
                case PRODUCTCODE_DEJAOFFICE_GOOGLE_FREE:
                    sName = App.GetString("AppNameGoogleFree");
                    break;
                case PRODUCTCODE_DEJAOFFICE_WINDOWS_STORE:
                    sName = App.GetString("AppNameFull");
                    break;
                case PRODUCTCODE_LIVEDESKCAL_FREE:
                    sName = App.GetString("AppNameFree"); ;
                    break;
                case PRODUCTCODE_LIVEDESKCAL_LITE:
                    sName = App.GetString("AppNameExpress");
                    break;
                case PRODUCTCODE_LIVEDESKCAL_PRO:
                    sName = App.GetString("AppNamePro");
                    break;
                default:
                    sName = App.GetString("AppNameStandalone");
                    break;
            }

            return sName;
        }


        public static string ProductName
        {
            get { return ProductNameForCode(ProductCode); }
        }

        /// <summary>
        /// Stored as a long of 1 or 0; only exactly 1 counts as extended.
        /// </summary>
        public static bool HasExtendedEval
        {
            get { return RegistryHelper.GetLong(Registry.CurrentUser, App.RegistryAppPath, "ExtendedEval", 0) == 1L; }
            internal set { RegistryHelper.SetLong(Registry.CurrentUser, App.RegistryAppPath, "ExtendedEval", value ? 1L : 0L); }
        }

        /*
         * START SERVER METHODS
         */

        public enum ServerCommand
        {
            /// <summary>
            /// Each command selects one script under SERVER_URL in ServerCheck.
            /// </summary>
            Verify,
            Transfer,
            Refund,
            AutoVerify,
            Extend,
            CreateFree
        }

        /// <summary>
        /// Parsed reply from the licensing server. The body is read as "TOKEN: value" lines, and
        /// the RESULT line carries either a bare status or an
        /// "OK,product[:users],purchaseId,purchaseDate,expiration" list.
        /// </summary>
        public class ServerResponse
        {
            public string ServerResult;
            public string ServerMessage;
            public string ServerDebug;
            /// <summary>
            /// Starts as OK even for an empty reply; ServerCheck overwrites it with the real HTTP
            /// status once a response object exists.
            /// </summary>
            public HttpStatusCode HttpStatusCode { get; set; } = HttpStatusCode.OK;

            /// <summary>
            /// A null or blank reply leaves every field unset, so Status is null and IsSuccess is
            /// false; ServerCheck relies on this for failed requests.
            /// </summary>
            public ServerResponse(string sInetResponse)
            {
                if (!string.IsNullOrWhiteSpace(sInetResponse))
                {
                    // Line endings are normalised to "\n" first so that CRLF, CR and LF replies
                    // all split into the same lines.
                    sInetResponse = sInetResponse.Replace("\r\n", "\n");
                    sInetResponse = sInetResponse.Replace("\r", "\n");
                    List<string> listInfo = StringToList(sInetResponse, "\n");
                    string sToken = null;
                    string sValue = null;
                    foreach (string str in listInfo)
                    {
                        sValue = str;
                        // The text before the first ':' is the token and the rest is the value, so
                        // colons inside a message survive. Tokens other than RESULT, MESSAGE and
                        // DEBUG are ignored, and a repeated token keeps its last value.
                        sToken = TokenWord(ref sValue, ":");

                        if (sToken.Equals("RESULT", StringComparison.InvariantCultureIgnoreCase))
                        {
                            ServerResult = sValue.Trim();
                        }
                        else if (sToken.Equals("MESSAGE", StringComparison.InvariantCultureIgnoreCase))
                        {
                            ServerMessage = sValue.Trim();
                        }
                        else if (sToken.Equals("DEBUG", StringComparison.InvariantCultureIgnoreCase))
                        {
                            ServerDebug = sValue.Trim();
                        }
                    }

                    // Message is set before ParseResult so that ParseResult can replace it when it
                    // rejects the product code.
                    Message = ServerMessage;
                    ParseResult();
                }
            }

            /// <summary>
            /// Success means Status begins with "OK" in any case, so a status that ParseResult
            /// changed to "FAIL" counts as failure.
            /// </summary>
            public bool IsSuccess
            {
                get { return Status != null && Status.StartsWith("OK", StringComparison.InvariantCultureIgnoreCase); ; }
            }
            public string Status { get; set; }
            public string ProductCode { get; set; }
            public string ProductCodeWithVersion { get; set; }
            public string ProductID { get; set; }
            public string PurchaseDate { get; set; }
            public string Expiration { get; set; }
            public string Result { get; set; }
            public string Message { get; set; }
            public int UserCount { get; set; }
            public bool NotFound { get; set; }
            public bool Used { get; set; }


            /// <summary>
            /// Splits ServerResult into Status and, for an "OK" list, the product, user count,
            /// purchase ID and dates. It also flags "Not Found" and "Used" statuses, which
            /// ServerAutoVerify uses to unregister.
            /// </summary>
            private void ParseResult()
            {
                if (string.IsNullOrEmpty(ServerResult)) return;

                string sLData = ServerResult;
                if (sLData.Contains(","))
                {
                    // The first comma-separated field is the status; only an exact "OK", in any
                    // case, goes on to read the remaining fields.
                    Status = Utility.TokenWord(ref sLData, ",");
                    if (Status.Equals("OK", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // PARSE CSV RESULT
                        ProductCodeWithVersion = Utility.TokenWord(ref sLData, ",");
                        ProductID = Utility.TokenWord(ref sLData, ",");
                        PurchaseDate = Utility.TokenWord(ref sLData, ",");
                        Expiration = Utility.TokenWord(ref sLData, ",");

                        // Example: "DPCP50:10" splits into "DPCP50" and user count 10. A count
                        // that fails to parse gives 0, and no colon also means 0.
                        if (ProductCodeWithVersion.Contains(":"))
                        {
                            string sVerCode = ProductCodeWithVersion;
                            int iCodeVersion = 0;
                            ProductCodeWithVersion = Utility.TokenWord(ref sVerCode, ":");
                            int.TryParse(sVerCode, out iCodeVersion);
                            UserCount = iCodeVersion;
                        }
                        else
                        {
                            UserCount = 0;
                        }

                        if (ProductCodeWithVersion != null && ProductCodeWithVersion.Length > 0)
                        {
                            // Scans back over trailing digits to remove the version suffix, so
                            // "DPCP50" stops at index 3 and ProductCode becomes "DPCP"; the family
                            // suffix "FREE-" is not touched.
                            int i = ProductCodeWithVersion.Length - 1;
                            for (; i >= 0 && Char.IsNumber(ProductCodeWithVersion[i]); i--) ;
                            if (i > 0)
                            {
                                ProductCode = ProductCodeWithVersion.Substring(0, i + 1);
                            }
                            else
                            {
                                ProductCode = ProductCodeWithVersion;
                            }
                        }
                    }

                }
                else
                {
                    Status = sLData;
                }

                // Only a result without commas can equal these statuses, because a comma-separated
                // result keeps just its first field in Status.
                if (!string.IsNullOrEmpty(Status))
                {
                    if (string.Equals(Status, "Not Found", StringComparison.InvariantCultureIgnoreCase))
                    {
                        NotFound = true;
                    }
                    else if (string.Equals(Status, "Used", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Used = true;
                    }
                }

                // A successful reply naming a product that this build does not accept is turned
                // into a failure, so callers never register an unknown code.
                if (IsSuccess && !string.IsNullOrEmpty(ProductCode))
                {
                    if (!IsProductCodeValid(ProductCode))
                    {
                        Status = "FAIL";
                        Message = "Invalid Product Code: " + ProductCode;
                    }
                }
            }

        }

        /// <summary>
        /// Posts a form request for one command and parses the reply. It returns null when there is
        /// no email or purchase ID to identify the licence, when the command has no URL, or when an
        /// exception is thrown before a response is built; failed HTTP requests give a non-success
        /// ServerResponse instead.
        /// </summary>
        private static ServerResponse ServerCheck(ServerCommand command, string sProductCode = null, bool bSendPurchaseID = true)
        {
            if (string.IsNullOrEmpty(RegistrationEmail) && string.IsNullOrEmpty(RegistrationPurchaseID) && string.IsNullOrEmpty(RegistrationPurchaseID))
                return null;

            string sResp = null;
            string sUrl = null;
            ServerResponse serverResp = null;

            try
            {
                switch (command)
                {
                    case ServerCommand.Transfer:
                        sUrl = SERVER_URL + "transfer.php";
                        break;
                    case ServerCommand.Refund:
                        sUrl = SERVER_URL + "refund.php";
                        break;
                    case ServerCommand.AutoVerify:
                        sUrl = SERVER_URL + "autoverify.php";
                        break;
                    case ServerCommand.Extend:
                        sUrl = SERVER_URL + "extendeval.php";
                        break;
                    case ServerCommand.Verify:
                        sUrl = SERVER_URL + "license.php";
                        break;
                    case ServerCommand.CreateFree:
                        sUrl = SERVER_URL + "createfree.php";
                        break;
                }
                // Every ServerCommand value has a URL, so this return only protects against values
                // outside the enum.
                if (string.IsNullOrEmpty(sUrl)) return null;

                string sDataString = null;
                // Null means the current ProductCode; callers such as ServerCreateFree pass a
                // specific code to ask about a product other than the current one.
                if (sProductCode == null)
                    sProductCode = ProductCode;

                // NO XMLRPC, INSTEAD POST 
                //  sid 	a globally unique id (generated by the plugin)
                //  firstname 	optional	
                //  lastname 	optional	
                //  email 	required if no purchase_id 	the email address that was used to purchase the license
                //  purchase_id 	required if no email 	the purchase id provided when the license was purchased
                //  build 	optional	Specific build indicated by the year and week of release. Ex: a build created on January 2015 1st week would be indicated by the value 1501
                //  version 	optional	Product version. Ex: 9 (for v9.5) or 8 (for v8.6)
                //  hid 	optional	Hardware ID generated by the product
                //  product 	required	Single literal indicating the product. Ex: BUX
                //  reason 	required if transfer or refund	The reason the license is being transferred or refunded, such as "transfer-lost_hid"

                sDataString = "sid=" + Guid.NewGuid().ToString().Replace("-", "+");

                // Fields are joined as raw text without URL encoding, so the values go onto the
                // wire exactly as stored.
                sDataString += "&build=" + App.BuildNumber.ToString();
                sDataString += "&email=" + RegistrationEmail;
                // bSendPurchaseID is false only on the retry below, which is what keeps the retry
                // to a single extra request.
                if (bSendPurchaseID)
                {
                    if (!string.IsNullOrWhiteSpace(RegistrationPurchaseID))
                        sDataString += "&purchase_id=" + RegistrationPurchaseID;
                }
                // The hardware ID sent is the short ComputerID, the same value keycodes are
                // derived from.
                sDataString += "&hid=" + ComputerID;
                sDataString += "&version=1_1";
                // The product is sent with its version suffix, for example "DPCP50" for build
                // 5123.
                sDataString += "&product=" + GetProductCodeWithVersion(sProductCode);
                if (command == ServerCommand.Refund)
                {
                    sDataString += "&reason=";
                }


                if (command == ServerCommand.Extend || command == ServerCommand.CreateFree)
                {
                    // Only Extend and CreateFree send a name; elements 1 and 3 of the split name
                    // are used, and both fields are sent empty when fewer than five elements come
                    // back.
                    string[] sNames = Contacts.SplitFullName(RegistrationName);
                    if (sNames != null && sNames.Length >= 5)
                    {
                        sDataString += "&firstname=" + sNames[1];
                        sDataString += "&lastname=" + sNames[3];
                    }
                    else
                    {
                        sDataString += "&firstname=";
                        sDataString += "&lastname=";
                    }
                }

                HttpResponseMessage resMessage = null;
                // Ten-second timeout; Inet.GetString posts sDataString with the given content type
                // and returns the response body.
                sResp = Inet.GetString(sUrl, sDataString, "application/x-www-form-urlencoded; charset=utf-8", out resMessage, new TimeSpan(0, 0, 10));
                // An empty body or a non-success HTTP status both give an empty ServerResponse, so
                // IsSuccess is false while the HTTP status is still recorded below.
                if (string.IsNullOrEmpty(sResp) || !resMessage.IsSuccessStatusCode)
                {
                    serverResp = new ServerResponse(null);
                }
                else if (!string.IsNullOrEmpty(sResp))
                {
                    serverResp = new ServerResponse(sResp);
                }

                if (serverResp != null)
                    serverResp.HttpStatusCode = resMessage.StatusCode;

                // On any failure, such as a bad purchase ID, the request is repeated once without
                // purchase_id, and that answer is used only if it succeeds; otherwise the first
                // response is returned.
                if (!serverResp.IsSuccess)
                {
                    if (bSendPurchaseID && !string.IsNullOrWhiteSpace(RegistrationPurchaseID))
                    {
                        // TRY AGAIN WITHOUT PurchaseID, IN CASE ITS AN INVALID PurchaseID
                        ServerResponse serverNoPurchaseID = ServerCheck(command, sProductCode, false);
                        if(serverNoPurchaseID != null && serverNoPurchaseID.IsSuccess)
                        {
                            serverResp = serverNoPurchaseID;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the caller sees either null or whatever
                // response had been built before the failure.
                Log.e(TAG, "ServerCheck()", ex);
            }


            return serverResp;
        }


        /// <summary>
        /// On success, sets the extended flag and deletes the evaluation stamp, so the next
        /// EvalDaysRemaining read restarts a full period from today.
        /// </summary>
        public static bool ServerExtendEval()
        {
            bool bRet = false;
            ServerResponse serverResp = ServerCheck(ServerCommand.Extend);
            if (serverResp != null && serverResp.IsSuccess)
            {
                HasExtendedEval = true;
                RemoveHiddenKey();
                bRet = true;
            }
            return bRet;
        }


        /// <summary>
        /// Verifies the current ProductCode; because the argument is null, the free-product
        /// fallback in the overload below never applies to this call.
        /// </summary>
        public static ServerResponse ServerVerify()
        {
            return ServerVerify(null);
        }

        /// <summary>
        /// Asks the server about a product and, on success, brings local registration into line
        /// with its answer: keycode, product, purchase ID and user count. The response is returned
        /// so callers can show Status and Message.
        /// </summary>
        public static ServerResponse ServerVerify(string sProductCode)
        {
            ServerResponse serverResp = ServerCheck(ServerCommand.Verify, sProductCode, true);
            if (serverResp != null && serverResp.IsSuccess)
            {
                bool bRegUserCountDiff = false;
                // A user-count difference only forces re-registration for editions that support
                // counts; for the others UserCount always reads 1 and would otherwise always
                // differ.
                if (serverResp.UserCount != UserCount)
                {
                    if (IsUserCountSupportedForProductCode(serverResp.ProductCode))
                        bRegUserCountDiff = true;
                }
                // Re-registering computes the keycode locally from the server's product and count
                // and stores it through RegisterWithKeycode, which accepts it as long as the
                // product belongs to this build's family.
                if (!string.Equals(serverResp.ProductCode, ProductCode) || bRegUserCountDiff || IsRegistered == false)
                {
                    RegisterWithKeycode(GetRegisteredKeyCode(ComputerID, serverResp.ProductCode, serverResp.UserCount), serverResp.ProductCode, serverResp.UserCount);
                }

                // The server's ProductID field becomes the stored purchase ID and is sent as
                // purchase_id in later requests.
                RegistrationPurchaseID = serverResp.ProductID;

                // A count of 0 deletes the stored value, which makes Pro fall back to its default
                // of 5. Either write is ignored unless the stored product supports user counts.
                if (serverResp.UserCount > 0)
                {
                    UserCount = serverResp.UserCount;
                }
                else
                {
                    UserCount = 0;
                }
            }

            // Tests the argument, not the current ProductCode, so this branch runs only when a
            // free code was passed in explicitly.
            if (IsFreeProductCode(sProductCode))
            {
                // SERVER DOESN'T HAVE THE FREE PRODUCT CODES SO ASSUME OK
                // OTHERWISE THEY COULD DISABLE ACCESS TO FREE PRODUCTS

                if (serverResp == null || (serverResp.HttpStatusCode == System.Net.HttpStatusCode.NotFound && serverResp.IsSuccess == false))
                {
                    if (serverResp == null)
                    {
                        serverResp = new ServerResponse(null);
                    }

                    // Only a missing reply or a failed HTTP 404 is overridden; an explicit refusal
                    // with a 200 status stays a failure. The forced response carries no product
                    // code, so nothing is registered by it.
                    serverResp.Status = "OK";

                    Log.d(TAG, "ServerVerify() failed, but free version, assuming valid");
                }
            }

            return serverResp;
        }


        /// <summary>
        /// On success the local keycode and purchase ID are cleared, freeing the licence to move to
        /// another machine; a failed request leaves registration unchanged.
        /// </summary>
        internal static bool ServerTransfer()
        {
            bool bRet = false;
            ServerResponse serverResp = ServerCheck(ServerCommand.Transfer, null, true);
            if (serverResp != null && serverResp.IsSuccess)
            {
                Unregister();
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Same flow as ServerTransfer, using the refund script with an empty reason field.
        /// </summary>
        internal static bool ServerRefund()
        {
            bool bRet = false;
            ServerResponse serverResp = ServerCheck(ServerCommand.Refund, null, true);
            if (serverResp != null && serverResp.IsSuccess)
            {
                Unregister();
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Periodic licence re-check. It returns true when no check is due or the server confirms,
        /// and false when a due check fails; only an explicit "Not Found" or "Used" reply
        /// unregisters, so network failures keep the registration.
        /// </summary>
        public static bool ServerAutoVerify()
        {
            if (IsRegistered == false)
                return true;

            // App.IsLibrary builds skip the check and always report success.
            if (App.IsLibrary)
                return true;

            bool bCheckRegistration = false;
            // If the executable file cannot be found, no check is made and the result is true.
            if (File.Exists(App.AppExeFile))
            {
                DateTime dtInstalled = File.GetCreationTime(App.AppExeFile);
                int iDays = (int)((DateTime.Now - dtInstalled).TotalDays);
                // The check is due only on days 29, 59, 89 and so on after the executable was
                // created, so a program that is not started on those days skips that cycle.
                if ((iDays % 30) == 29)
                    bCheckRegistration = true;
            }

            bool bRet = false;

            if (bCheckRegistration)
            {
                ServerResponse serverResp = ServerCheck(ServerCommand.AutoVerify, null, true);
                if (serverResp != null)
                {
                    if (serverResp.IsSuccess)
                    {
                        bRet = true;
                    }
                    else
                    {
                        if (serverResp.NotFound || serverResp.Used)
                        {
                            Unregister();
                        }
                    }
                }
            }
            else
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Asks the server to create a licence for a free product code; non-free codes return false
        /// without any request.
        /// </summary>
        internal static bool ServerCreateFree(string sProductCode)
        {
            if (!IsFreeProductCode(sProductCode))
                return false;

            bool bRet = false;
            ServerResponse serverResp = ServerCheck(ServerCommand.CreateFree, sProductCode, true);
            if (serverResp != null && serverResp.IsSuccess)
            {
                bRet = true;
            }
            return bRet;
        }

        /*
         * END SERVER METHODS
         */

        public static void Unregister()
        {
            // Clears the keycode and purchase ID but keeps the stored product and user count, so
            // ProductCode keeps reporting the same edition, now unregistered.
            Keycode = null;
            RegistrationPurchaseID = null;
        }


        /// <summary>
        /// Accepts only codes of the family this build runs: three codes when
        /// Product.IsLiveDeskCal, otherwise six codes, which leave out
        /// PRODUCTCODE_DEJAOFFICE_GOOGLE_FREE and PRODUCTCODE_DEJAOFFICE_WINDOWS_STORE. The
        /// comparison is case-sensitive, so "dpcp" is rejected.
        /// </summary>
        public static bool IsProductCodeValid(string sProductCode)
        {
            if (string.IsNullOrEmpty(sProductCode))
                return false;

            if (QuaviRex.Product.IsLiveDeskCal)
            {
                if (string.Equals(PRODUCTCODE_LIVEDESKCAL_LITE, sProductCode) ||
                    string.Equals(PRODUCTCODE_LIVEDESKCAL_PRO, sProductCode) ||
                    string.Equals(PRODUCTCODE_LIVEDESKCAL_FREE, sProductCode))
                    return true;
            }
            else
            {
                if (string.Equals(PRODUCTCODE_DEJAOFFICE_STANDALONE, sProductCode) ||
                    string.Equals(PRODUCTCODE_DEJAOFFICE_OUTLOOK, sProductCode) ||
                    string.Equals(PRODUCTCODE_DEJAOFFICE_EXPRESS, sProductCode) ||
                    string.Equals(PRODUCTCODE_DEJAOFFICE_PRO, sProductCode) ||
                    string.Equals(PRODUCTCODE_DEJAOFFICE_GOOGLE, sProductCode) ||
                    string.Equals(PRODUCTCODE_DEJAOFFICE_STANDALONE_FREE, sProductCode))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Changes the stored product to another valid code. Returns false for an invalid code, for
        /// the current code, or for a registered machine unless bOnlyIfUnregistered is false.
        /// </summary>
        public static bool ProductSwitch(string sNewProductCode, bool bOnlyIfUnregistered = true)
        {
            if (!IsProductCodeValid(sNewProductCode))
                return false;

            if (IsRegistered && bOnlyIfUnregistered)
                return false;

            if (string.Equals(sNewProductCode, ProductCode))
                return false;

            // Registration is read before the product changes, because afterwards the old keycode
            // no longer matches and IsRegistered would read false.
            bool bWasReg = IsRegistered;
            ProductCode = sNewProductCode;

            // For a machine that was registered, a keycode is generated for the new product with
            // the current ComputerID and UserCount, so the switch keeps it registered.
            if(bWasReg)
                IsRegistered = true;

            return true;
        }


        /// <summary>
        /// These flags compare ProductCode exactly and case-sensitively against a single constant,
        /// so at most one of them is true at a time.
        /// </summary>
        public static bool IsDPCStandalone
        {
            get { return string.Equals(ProductCode, PRODUCTCODE_DEJAOFFICE_STANDALONE); }
        }

        public static bool IsDPCOutlook
        {
            get { return string.Equals(ProductCode, PRODUCTCODE_DEJAOFFICE_OUTLOOK); }
        }

        public static bool IsDPCExpress
        {
            get { return string.Equals(ProductCode, PRODUCTCODE_DEJAOFFICE_EXPRESS); }
        }

        public static bool IsDPCPro
        {
            get { return string.Equals(ProductCode, PRODUCTCODE_DEJAOFFICE_PRO); }
        }

        public static bool IsDPCGoogle
        {
            get { return string.Equals(ProductCode, PRODUCTCODE_DEJAOFFICE_GOOGLE); }
        }

        public static bool IsDPCFree
        {
            get { return string.Equals(ProductCode, PRODUCTCODE_DEJAOFFICE_STANDALONE_FREE); }
        }

        /// <summary>
        /// Maps the current ProductCode to the ProductId enum; the PRODUCTCODE_LIVEDESKCAL_* codes
        /// and any unknown code give Unknown.
        /// </summary>
        public static ProductId Product
        {
            get
            {
                ProductId eProduct = ProductId.Unknown;
                switch (ProductCode)
                {
                    case PRODUCTCODE_DEJAOFFICE_STANDALONE:
                        eProduct = ProductId.Standalone;
                        break;
                    case PRODUCTCODE_DEJAOFFICE_OUTLOOK:
                        eProduct = ProductId.Outlook;
                        break;
                    case PRODUCTCODE_DEJAOFFICE_EXPRESS:
                        eProduct = ProductId.Express;
                        break;
                    case PRODUCTCODE_DEJAOFFICE_PRO:
                        eProduct = ProductId.Pro;
                        break;
                    case PRODUCTCODE_DEJAOFFICE_GOOGLE:
                        eProduct = ProductId.Google;
                        break;
                    case PRODUCTCODE_DEJAOFFICE_STANDALONE_FREE:
                        eProduct = ProductId.StandaloneFree;
                        break;
                    case PRODUCTCODE_DEJAOFFICE_GOOGLE_FREE:
                        eProduct = ProductId.GoogleFree;
                        break;
                    case PRODUCTCODE_DEJAOFFICE_WINDOWS_STORE:
                        eProduct = ProductId.WindowsStore;
                        break;
                }

                return eProduct;
            }
        }

        /// <summary>
        /// Free status of the resolved ProductCode; IsExpired returns false for free editions
        /// without looking at the evaluation stamp.
        /// </summary>
        public static bool IsFree
        {
            get { return IsFreeProductCode(ProductCode); }
        }


        /// <summary>
        /// Free means PRODUCTCODE_LIVEDESKCAL_FREE in a build where Product.IsLiveDeskCal is set,
        /// or any code beginning with "FREE-", checked case-sensitively, in any build.
        /// </summary>
        public static bool IsFreeProductCode(string sProductCode)
        {
            if (string.IsNullOrEmpty(sProductCode))
                return false;

            if(QuaviRex.Product.IsLiveDeskCal && sProductCode.Equals(PRODUCTCODE_LIVEDESKCAL_FREE))
            {
                return true;
            }

            if (sProductCode.StartsWith("FREE-"))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// True for free codes and for the standalone and Google codes, which have free
        /// counterparts in GetFreeProductCode. The comparisons here ignore case, while
        /// GetFreeProductCode matches exactly.
        /// </summary>
        public static bool DoesProductCodeHaveFreeAlternative(string sProductCode)
        {
            if (string.IsNullOrEmpty(sProductCode))
                return false;

            if (IsFreeProductCode(sProductCode))
                return true;

            if (sProductCode.Equals(PRODUCTCODE_DEJAOFFICE_STANDALONE, StringComparison.InvariantCultureIgnoreCase))
                return true;

            if (sProductCode.Equals(PRODUCTCODE_DEJAOFFICE_GOOGLE, StringComparison.InvariantCultureIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Maps a product to its free counterpart; free codes map to themselves and blank input is
        /// returned unchanged. Any other code, for example "DPCO", falls back to
        /// PRODUCTCODE_DEJAOFFICE_STANDALONE_FREE.
        /// </summary>
        public static string GetFreeProductCode(string sProductCode)
        {
            if (string.IsNullOrWhiteSpace(sProductCode))
                return sProductCode;

            if (IsFreeProductCode(sProductCode))
                return sProductCode;

            if (sProductCode.Equals(PRODUCTCODE_DEJAOFFICE_STANDALONE))
            {
                return PRODUCTCODE_DEJAOFFICE_STANDALONE_FREE;
            }

            if (sProductCode.Equals(PRODUCTCODE_DEJAOFFICE_GOOGLE))
            {
                return PRODUCTCODE_DEJAOFFICE_GOOGLE_FREE;
            }

            if (sProductCode.Equals(PRODUCTCODE_LIVEDESKCAL_LITE))
            {
                return PRODUCTCODE_LIVEDESKCAL_FREE;
            }
            if (sProductCode.Equals(PRODUCTCODE_LIVEDESKCAL_PRO))
            {
                return PRODUCTCODE_LIVEDESKCAL_FREE;
            }

            return PRODUCTCODE_DEJAOFFICE_STANDALONE_FREE;
        }

        /// <summary>
        /// Only PRODUCTCODE_DEJAOFFICE_PRO, matched exactly, carries a user count; this gates the
        /// UserCount getter and setter, keycode generation and IsRegistered's fallback.
        /// </summary>
        public static bool IsUserCountSupportedForProductCode(string sProductCode)
        {
            if (string.IsNullOrWhiteSpace(sProductCode))
                return false;
            
            if(string.Equals(sProductCode, PRODUCTCODE_DEJAOFFICE_PRO))
                return true;

            return false;
        }



        /// <summary>
        /// Exact, case-sensitive checks of ProductCode against each PRODUCTCODE_LIVEDESKCAL_*
        /// value; they can be true in either build family, since ProductCode may come from the
        /// registry or the .ver file.
        /// </summary>
        public static bool IsLiveDeskCalFree
        {
            get { return string.Equals(ProductCode, PRODUCTCODE_LIVEDESKCAL_FREE); }
        }

        public static bool IsLiveDeskCalLite
        {
            get { return string.Equals(ProductCode, PRODUCTCODE_LIVEDESKCAL_LITE); }
        }

        public static bool IsLiveDeskCalPro
        {
            get { return string.Equals(ProductCode, PRODUCTCODE_LIVEDESKCAL_PRO); }
        }
    }
}
