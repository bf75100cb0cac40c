/*
 * Finds the Thunderbird executable and starts it with a "mid:" argument naming one message. The
 * lookup walks the version subkeys under the Thunderbird registry key in LocalMachine and takes
 * the first whose Main\PathToExe names an existing file. If none qualifies, it falls back to the
 * default folder under 32-bit Program Files. OpenEmail resolves the path on every call, strips the
 * message ID down to a bare value, and starts the process, reporting any failure by logging and
 * returning false rather than throwing.
 */
using System.Diagnostics;
using System.IO;
using System;
using System.Windows;
using System.Collections.Generic;

namespace QuaviRex.Helpers
{
    internal static class ThunderbirdHelper
    {
        private const string TAG = "ThunderbirdHelper";

        /// <summary>
        /// Yields either a path to an existing file or null, recomputed on each read; when several
        /// versions are installed, subkey order decides which one wins.
        /// </summary>
        internal static string ThunderbirdExecutable
        {
            get
            {
                string sPath = null;
                const string sPathToMain = @"SOFTWARE\Mozilla\Mozilla Thunderbird";
                List<string> versions = RegistryHelper.GetSubKeys(RegistryHelper.LocalMachine, sPathToMain);
                if (versions != null)
                {
                    foreach (string version in versions)
                    {
                        sPath = RegistryHelper.GetString(RegistryHelper.LocalMachine, $@"{sPathToMain}\{version}\Main", @"PathToExe", null);
                        if (string.IsNullOrWhiteSpace(sPath))
                        {
                            sPath = null;
                        }
                        // File.Exists returns false for null, so a path cleared above stays null
                        // here.
                        if (!File.Exists(sPath))
                        {
                            sPath = null;
                        }
                        if (!string.IsNullOrWhiteSpace(sPath))
                        {
                            break;
                        }
                    }
                }
                if (string.IsNullOrWhiteSpace(sPath))
                {
                    // Reached only when no registry entry gave an existing file.
                    sPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Mozilla Thunderbird"), @"Thunderbird.exe");
                    if (!File.Exists(sPath))
                    {
                        sPath = null;
                    }
                }

                return sPath;
            }
        }

        /// <summary>
        /// Launches Thunderbird to open a specific email.
        /// </summary>
        /// <param name="sID">The message ID of the email to open.</param>
        /// <returns>Returns <code>true</code> if Thunderbird was successfully launched, <code>false</code> otherwise.</returns>
        internal static bool OpenEmail(string sID)
        {
            string sPath = ThunderbirdExecutable;
            if (string.IsNullOrWhiteSpace(sPath))
            {
                Log.e(TAG, $"OpenEmail({sID}) failed, unable to locate Thunderbird");
                return false;
            }

            // A null sID throws at StartsWith inside this try, so it is logged and reported as
            // false.
            try
            {
                // Message IDs in header form such as "<abc@host>" become "abc@host".
                if (sID.StartsWith("<") && sID.EndsWith(">"))
                {
                    sID = sID.Substring(1, sID.Length - 2);
                }
                Log.d(TAG, $"OpenEmail() {sPath} mid:{sID}");
                // Quotes are removed so the ID cannot close the surrounding quotes, and trailing
                // backslashes are trimmed because one before the closing quote would escape it;
                // for example abc\ is passed as "mid:abc".
                string sArg = sID.Replace("\"", string.Empty).TrimEnd('\\');
                // ReSharper disable once ObjectCreationAsStatement
                // ReSharper disable once UnusedVariable
                using (Process _ = Process.Start(sPath, $"\"mid:{sArg}\"")) { }
            }
            catch (Exception err)
            {
                Log.e(TAG, $"OpenEmail({sID}) failed", err);
                return false;
            }

            // True means the executable was found and the launch did not throw; a failed launch is
            // logged and returns false.
            return true;
        }
    }
}
