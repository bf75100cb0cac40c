/*
 * Provides app-wide static services: the data folder path, localized and rebranded resource
 * strings, display scaling values, and a check that the open database matches the configured data
 * folder. Initialize must run first, because it builds the resource manager that GetString,
 * AddResourceStringsToAppResources and Rebrand read. GetString looks a name up in three places in
 * turn: the QuaviRex app (only when a WPF Application exists), the branded map filled by Rebrand,
 * and the embedded resources. AppDataPath is cached in a static field, and VerifyDatabaseIsCorrect
 * clears that field when the data folder changes.
 */
using DraneBex.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Microsoft.Office;
using UWPHelper = QuaviRex.Helpers.UWPHelper;

namespace DraneBex
{
    public class App
    {
        private const string TAG = "App";

        private static ResourceManager ResourceStrings = null;
        private static CultureInfo CultureStrings = null;
        private static Dictionary<string, string> ResourceStringsBranded = null;

        public const string DATETIME_FORMAT_CL = "yyyy-MM-dd HH:mm:ss";
        public const string DATETIME_FORMAT_CL_MILLISECONDS = "yyyy-MM-dd HH:mm:ss.fff";
        public const string DATE_FORMAT_CL = "yyyy-MM-dd";

        /// <summary>
        /// Computed on first read and then cached. The QuaviRex value wins, and a fixed subfolder
        /// under the local application data folder is used only when that value is null.
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                if (_AppDataPath == null)
                {
                    _AppDataPath = QuaviRex.App.AppDataPath;

                    if (_AppDataPath == null)
                    {
                        _AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"BradaVex\DejaOffice PC CRM");
                    }

                    // The path is remapped only when it contains the local application data
                    // folder, matched as a case-insensitive substring, and the process runs under
                    // UWP; any other path is kept unchanged.
                    if (_AppDataPath.IndexOf(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        if (UWPHelper.IsUWP)
                        {
                            // Under UWP the folder keeps its last segment but moves under
                            // Documents\BradaVex, e.g. ...\Local\BradaVex\DejaOffice PC CRM
                            // becomes Documents\BradaVex\DejaOffice PC CRM.
                            _AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BradaVex", new DirectoryInfo(_AppDataPath).Name);
                        }
                    }
                }

                return _AppDataPath;
            }
        }
        /// <summary>
        /// Null means the path is not computed yet, so setting this back to null forces a fresh
        /// lookup on the next read.
        /// </summary>
        private static string _AppDataPath = null;

        public static string LogFile
        {
            get
            {
                return "outlookaddinlog.txt";
            }
        }

        public static string DPCAppPath
        {
            get
            {
                if (_DPCAppPath == null)
                {
                    _DPCAppPath = QuaviRex.Product.AppPath;
                }

                return _DPCAppPath;
            }
        }
        private static string _DPCAppPath = null;

        public static string DPCExeFileAndPath
        {
            get
            {
                return QuaviRex.Product.AppExeFile;
            }
        }

        /// <summary>
        /// Unspecified is returned only for OS versions 6.2 and 6.3; other versions, such as 6.1 or
        /// 10.0, fall through to HighQuality.
        /// </summary>
        public static BitmapScalingMode BitmapScalingMode
        {
            get
            {
                Version version = Environment.OSVersion.Version;

                if (version.Major == 6) // windows 7 or windows 8
                {
                    if (version.Minor == 3 || version.Minor == 2) // windows 8.1 or windows 8.0
                    {
                        return BitmapScalingMode.Unspecified;
                    }
                }

                return BitmapScalingMode.HighQuality;
            }
        }
       
        public static void Initialize()
        {
            // Resources are loaded from the assembly that holds Globals.ThisAddIn. Before this
            // runs, GetString can only return QuaviRex or branded values, and the two-argument
            // Rebrand returns at once.
            ResourceStrings = new System.Resources.ResourceManager("DraneBex.Properties.Resources", Globals.ThisAddIn.GetType().Assembly);

            if (!Directory.Exists(App.AppDataPath))
            {
                Directory.CreateDirectory(App.AppDataPath);
            }

            Log.Clear();
            Log.Enabled = true;
            Log.d(TAG, "Initialize()");

            // Initialize DateTimeFormatter
            DateTimeFormatter.Initialize();  // Important - don't put this in the App constructor. Otherwise, it will override the language settings.
        }

        // Returns string read from resource
        public static string GetString(string sName)
        {
            // Returns null when the name is found nowhere. A QuaviRex value, when present, hides
            // both the branded map and the embedded resources for that name.
            string sValue = null;

            // This is needed because more than one application can use the same dll.
            if (System.Windows.Application.Current != null)
            {
                sValue = QuaviRex.App.GetString(sName);

            }

            if (sValue == null)
            {
                // Is there a branded string available?
                if (ResourceStringsBranded != null && ResourceStringsBranded.ContainsKey(sName))
                {
                    sValue = ResourceStringsBranded[sName];
                }

                // If not, just grab the string from the resource.
                else if (CultureStrings != null && ResourceStrings != null)
                {
                    sValue = ResourceStrings.GetString(sName, CultureStrings);
                }
                else if (ResourceStrings != null)
                {
                    sValue = ResourceStrings.GetString(sName);
                }
            }

            return sValue;
        }
        /// <summary>
        /// Formats with as many arguments as are non-null counting from the left, so a gap stops
        /// the count: ("A", null, "C") formats with "A" only, and a null value1 skips formatting.
        /// If the name is not found, the null format string makes string.Format throw
        /// ArgumentNullException.
        /// </summary>
        public static string GetString(string sResourceID, string value1, string value2 = null, string value3 = null)
        {
            string sFormat = GetString(sResourceID);

            if (value1 != null && value2 != null && value3 != null)
            {
                sFormat = string.Format(sFormat, value1, value2, value3);
            }
            else if (value1 != null && value2 != null)
            {
                sFormat = string.Format(sFormat, value1, value2);
            }
            else if (value1 != null)
            {
                sFormat = string.Format(sFormat, value1);
            }

            return sFormat;
        }

        public static double GetDisplayScale(System.Windows.Media.Visual visual)
        {
            // M11 is the horizontal scale from device-independent units to pixels, for example 1.5
            // on a 144 DPI display. The visual must be attached to a presentation source, such as
            // a shown window, since FromVisual returns null otherwise.
            double displayScale = PresentationSource.FromVisual(visual).CompositionTarget.TransformToDevice.M11;

            // It is possible that display scale is used when Windows scaling is turned off. In this
            // case, we don't want to use it.
            if (displayScale < 1)
            {
                displayScale = 1;
            }

            return displayScale;
        }

        public static void AddResourceStringsToAppResources()
        {
            // Copies each resource for the current UI culture, falling back to parent cultures,
            // into the WPF application resources. Keys already present keep their values, so
            // existing app resources are never overwritten. This needs Initialize to have run and
            // a running WPF Application.
            foreach (System.Collections.DictionaryEntry entry in App.ResourceStrings.GetResourceSet(CultureInfo.CurrentUICulture, true, true))
            {
                if (!System.Windows.Application.Current.Resources.Contains(entry.Key))
                {
                    System.Windows.Application.Current.Resources[entry.Key] = entry.Value;
                }
            }
        }

        /// <summary>
        /// After the two-argument overload rebuilds the branded map, the three name keys are set
        /// directly. GetString then returns the QuaviRex names themselves instead of a text
        /// replacement of the base names.
        /// </summary>
        public static void Rebrand()
        {
            string sAppNameBranded = QuaviRex.App.GetString("AppName");
            string sAppNameFullBranded = QuaviRex.App.GetString("AppNameFull");
            Rebrand(sAppNameBranded, sAppNameFullBranded);

            ResourceStringsBranded["AppName"] = QuaviRex.App.GetString("AppName");
            ResourceStringsBranded["AppNameFull"] = QuaviRex.App.GetString("AppNameFull");
            ResourceStringsBranded["AppNameShort"] = QuaviRex.App.GetString("AppNameShort");
        }

        /// <summary>
        /// Rebuilds the branded map from scratch from the current UI culture resources. A string is
        /// stored only when replacing the base names changes it; unchanged strings are left to the
        /// resource lookup in GetString.
        /// </summary>
        public static void Rebrand(string sAppNameBranded, string sAppNameFullBranded)
        {
            if (ResourceStrings == null)
            {
                return;
            }

            string sAppNameBase = "DejaOffice";
            string sAppNameFullBase = "DejaOffice PC CRM";
            
            // Create a new Resource Strings table from resource string entries
            ResourceStringsBranded = new Dictionary<string, string>();

            ResourceSet resources = ResourceStrings.GetResourceSet(CultureInfo.CurrentUICulture, true, true);

            if (resources != null)
            {
                string sDictionaryKey = null;
                string sOriginalResourceString = null;
                string sModifiedResourceString = null;

                foreach (System.Collections.DictionaryEntry entry in resources)
                {
                    sDictionaryKey = entry.Key?.ToString();
                    sOriginalResourceString = entry.Value.ToString();
                    sModifiedResourceString = sOriginalResourceString;

                    if (!string.IsNullOrWhiteSpace(sOriginalResourceString))
                    {
                        // The full base name begins with the short one, so it is replaced first.
                        // Replacing the short name first would leave the trailing words of the
                        // full name behind.
                        if (sOriginalResourceString.IndexOf(sAppNameFullBase, StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            sModifiedResourceString = sModifiedResourceString.Replace(sAppNameFullBase, sAppNameFullBranded);
                        }

                        // The check ignores case, but string.Replace matches case exactly. A value
                        // that differs only in case passes the check, stays unchanged, and is then
                        // dropped by the comparison below.
                        if (sOriginalResourceString.IndexOf(sAppNameBase, StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            sModifiedResourceString = sModifiedResourceString.Replace(sAppNameBase, sAppNameBranded);
                        }

                        // For best performance, only add items to the sorted list which have been modified.
                        if (sModifiedResourceString != null && !sModifiedResourceString.Equals(sOriginalResourceString))
                        {
                            ResourceStringsBranded[sDictionaryKey] = sModifiedResourceString;
                        }
                    }
                }
            }
        }

        public static bool IsNordeRix
        {
            get
            {
                return QuaviRex.Product.IsNordeRix;
            }
        }

        /// <summary>
        /// Returns true when the database was reopened. The cached path is compared, ignoring case,
        /// with the registry path; under UWP, a successful settings query replaces that result with
        /// its own comparison. On a change, the database is opened (open only, no create) at the
        /// queried path, or else at the freshly recomputed AppDataPath.
        /// </summary>
        public static bool VerifyDatabaseIsCorrect()
        {
            string sAppDataPathFromRegistry = QuaviRex.App.GetAppDataPathFromRegistry();
            bool bIsCurrent = false;

            if (!string.Equals(App.AppDataPath, sAppDataPathFromRegistry, StringComparison.InvariantCultureIgnoreCase))
            {
                bIsCurrent = true;
            }

            string sAppDataPathFromQuery = null;

            if (UWPHelper.IsUWP)
            {
                Log.d(TAG, "VerifyDatabaseIsCorrect() Using UWP query");

                SettingsInfo info = DPCHelper.QuerySettingsInfo();

                if (info != null)
                {
                    bIsCurrent = !string.Equals(App.AppDataPath, info.AppDataPath, StringComparison.InvariantCultureIgnoreCase);
                    sAppDataPathFromQuery = info.AppDataPath;
                }
            }

            if (bIsCurrent)
            {
                Log.d(TAG, "VerifyDatabaseIsCorrect() reopening db");

                // Clearing the cache makes the AppDataPath read below recompute the path instead
                // of returning the old one.
                _AppDataPath = null;

                if (sAppDataPathFromQuery == null)
                {
                    sAppDataPathFromQuery = App.AppDataPath;
                }

                QuaviRex.App.OpenOrCreateDatabase(sAppDataPathFromQuery, QuaviRex.App.DatabaseOperation.OpenOnly, true);
            }

            Log.d(TAG, "VerifyDatabaseIsCorrect() returning " + bIsCurrent);

            return bIsCurrent;
        }

    }
}
