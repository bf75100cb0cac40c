/*
 * Groups application-level helpers for private-record visibility, the stored encryption password,
 * folder copies and moves, attachment and contact-picture placement, startup folder creation,
 * scheduled automatic backups and hosting inside another program. Attachments are resolved into
 * AttachmentPath and pictures into ContactPicturePath. An attachment reuses a stored one found by
 * CRC, size and suffix-stripped name; otherwise it gets an unused _n name before copying.
 * CreateDBDirectories builds the data folders and seeds the report folders from ReportAppPath
 * through GetReportPath and CopyFiles. AutoBackupCheck runs on the UI thread, does the backup on a
 * task behind a modal progress box, and re-arms a one-shot timer that calls it again through the
 * dispatcher. InitializeLibrary sets up an Application object, the host window handle and the
 * merged resources, and library mode turns automatic backups off.
 */
using QuaviRex.Database;
using QuaviRex.Helpers;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Interop;

namespace QuaviRex
{
    public partial class App : System.Windows.Application, INotifyPropertyChanged
    {
        #region "Private"
        /// <summary>
        /// Switches the private-record view on or off. Turning it on needs no prompt when no
        /// privacy password is set or when an earlier unlock has not yet expired; otherwise the
        /// password prompt decides. Turning it off puts the mask and hide flags back to the user's
        /// preferences, clears the expiry so the next show must ask again, and releases the privacy
        /// timer. Listeners get ShowPrivateChanged after a successful unlock and on every hide.
        /// </summary>
        public void ShowPrivate(bool bShow, System.Windows.Window owner)
        {
            TouchPrivacyTimeout();

            if (bShow)
            {
                bool bShowPrivate = false;
                string sBadPassword = null;

                //No password, no need to prompt
                bShowPrivate = string.IsNullOrWhiteSpace(Prefs.Privacy.PrivatePassword);

                //Not time yet to reset
                if (!bShowPrivate)
                {
                    // An unexpired unlock skips the prompt; DateTime.MinValue is the marker for no
                    // unlock pending and always counts as expired.
                    bShowPrivate = PrivacyExpiration != DateTime.MinValue && PrivacyExpiration > DateTime.Now;
                }

                //No time and a password, so prompt for password
                if (!bShowPrivate && !string.IsNullOrWhiteSpace(Prefs.Privacy.PrivatePassword))
                {
                    // A true result means the password matched. On failure the out value decides
                    // what follows: only a non-blank rejected password brings up the error
                    // message, and a false result with a blank one stays silent.
                    if (ShowPrivatePasswordPrompt(owner, out sBadPassword))
                    {
                        bShowPrivate = true;
                    }
                    else if (!string.IsNullOrWhiteSpace(sBadPassword))
                    {
                        Dialogs.DialogPrompt.Show(GetString("PasswordIncorrect"), Dialogs.DialogPrompt.PromptType.OK);
                    }
                }

                if (bShowPrivate)
                {
                    // Unlocking clears both flags whatever MaskPrivate and HidePrivate are set to
                    // in the preferences.
                    MaskPrivateActive = false;
                    HidePrivateActive = false;

                    if (ShowPrivateChanged != null)
                    {
                        ShowPrivateChanged(this, new RoutedEventArgs());
                    }

                    // The expiry is armed only when a password exists; without one every show
                    // succeeds anyway. With PrivateTimeoutMS at 300000, a show within five minutes
                    // of this one goes straight through.
                    if (!string.IsNullOrWhiteSpace(Prefs.Privacy.PrivatePassword))
                    {
                        PrivacyExpiration = DateTime.Now.AddMilliseconds(Prefs.Privacy.PrivateTimeoutMS);
                    }
                }
            }
            else
            {
                // Hiding restores the flags from Prefs.Privacy, so when both preferences are off
                // the private records stay visible even after hiding.
                MaskPrivateActive = Prefs.Privacy.MaskPrivate;
                HidePrivateActive = Prefs.Privacy.HidePrivate;

                if (ShowPrivateChanged != null)
                {
                    ShowPrivateChanged(this, new RoutedEventArgs());
                }

                // Resetting to MinValue makes the next ShowPrivate(true) prompt again, whatever
                // time was left on the previous unlock.
                PrivacyExpiration = DateTime.MinValue;

                // The timer is disposed and the field nulled so no stale instance is left behind
                // once the view is hidden.
                if (PrivacyTimeoutTimer != null)
                {
                    PrivacyTimeoutTimer.Dispose();
                    PrivacyTimeoutTimer = null;
                }
            }

            TouchPrivacyTimeout();
        }

        /// <summary>
        /// Set by ShowPrivate: false while private records are unlocked, otherwise copied from the
        /// MaskPrivate preference; HidePrivateActive below follows the same rule with HidePrivate.
        /// </summary>
        public bool MaskPrivateActive { get; set; }

        public bool HidePrivateActive { get; set; }
        #endregion

        #region "Encryption"
        /// <summary>
        /// Goes through SettingEncryptionPassword, so a blank or whitespace value removes the saved
        /// password rather than storing it.
        /// </summary>
        public void SaveEncryptionPassword(string sPassword)
        {
            this.SettingEncryptionPassword = sPassword;
        }

        /// <summary>
        /// Keeps a password in the current user's registry under RegistryAppPath, value DBData, as
        /// a hex string of bytes produced by AesEncryptionHelper.EncryptString. The getter returns
        /// null when the value is missing or empty; otherwise it decodes the hex, decrypts and
        /// trims the result.
        /// </summary>
        string SettingEncryptionPassword
        {
            get
            {
                string sPassword = null;

                byte[] key = new byte[32];
                byte[] iv = new byte[16];
                byte[] add = new byte[32];

                for (int i = 0; i < key.Length; i++) { key[i] ^= add[i]; }

                // The null default makes a missing value skip decryption and return null.
                string sRaw = RegistryHelper.GetString(Registry.CurrentUser, RegistryAppPath, "DBData", null);

                if (sRaw != null && sRaw.Length > 0)
                {
                    sPassword = Helpers.AesEncryptionHelper.DecryptString(Helpers.AesEncryptionHelper.FromHexString(sRaw), key, iv);
                }

                if (sPassword != null)
                {
                    sPassword = sPassword.Trim();
                }

                return sPassword;
            }
            set
            {
                // Whitespace-only input counts as no password: the registry value is deleted
                // instead of an encrypted blank being stored.
                if (string.IsNullOrWhiteSpace(value))
                {
                    RegistryHelper.DeleteKeyValue(Registry.CurrentUser, RegistryAppPath, "DBData");
                }
                else
                {
                    byte[] key = new byte[32];
                    byte[] iv = new byte[16];
                    byte[] add = new byte[32];

                    for (int i = 0; i < key.Length; i++) { key[i] ^= add[i]; }

                    string sHex = Helpers.AesEncryptionHelper.ToHexString(Helpers.AesEncryptionHelper.EncryptString(value, key, iv));

                    RegistryHelper.SetString(Registry.CurrentUser, RegistryAppPath, "DBData", sHex);
                }
            }
        }
        #endregion

        #region EncryptionPassword
        /// <summary>
        /// Handles a request for the encryption password. It asks the user in the form set by
        /// EncryptionPasswordType, either a typed password or an unlock-code pattern. It checks the
        /// answer by opening the encrypted database with it and forwards it through SyncHelper only
        /// if that open succeeds. Any other mode, a cancelled dialog or a blank entry sends
        /// nothing.
        /// </summary>
        private void OnDJOWMessageQueryEncryptionPassword()
        {
            Log.d(TAG, "OnDJOWMessageQueryEncryptionPassword()");

            string sPassword = null;

            var type = CurrentApp.EncryptionPasswordType;
            if (type == QuaviRex.Prefs.PrivacyPrefs.PasswordMode.Password)
            {
                var result = Dialogs.DialogPasswordGet.ShowPrompt(MainWindow);

                if (result != null && result.Result)
                {
                    sPassword = result.Password.Trim();
                }
            }
            else if (type == QuaviRex.Prefs.PrivacyPrefs.PasswordMode.UnlockCode)
            {
                var result = Dialogs.DialogUnlockCode.ShowPrompt(MainWindow, false);
                // An unlock code counts only when at least one point was entered; its PointsString
                // form is what serves as the password.
                if (result != null && result.Points != null && result.Points.Count > 0)
                {
                    sPassword = result.PointsString;
                }
            }

            if (!string.IsNullOrWhiteSpace(sPassword))
            {
                // A separate Database built from AppDataPath, DatabaseEncryptedFile and the
                // entered password acts as the check, and it is closed on both outcomes.
                var DB = new QuaviRex.Database.Database(App.AppDataPath, App.DatabaseEncryptedFile, sPassword);

                if (DB.OpenDatabase())
                {
                    Log.d(TAG, "Password valid, sending password to sync program");
                    SyncHelper.SendEncryptedPassword(sPassword);
                }
                else
                {
                    Log.d(TAG, "Password invalid, not sending password to sync program");
                }

                DB.CloseDatabase();
            }
            else
            {
                Log.d(TAG, "Password blank, not sending password to sync program");
            }
        }
        #endregion

        #region OpenSyncSettings
        /// <summary>
        /// Responds to this message by showing the main window on AppWindow.Settings, passing 12 as
        /// the second argument as given.
        /// </summary>
        private void OnDJOWMessageOpenSyncSettings()
        {
            Log.d(TAG, "OnDJOWMessageOpenSyncSettings()");

            ShowMainWindow(AppWindow.Settings, 12);
        }
        #endregion

        #region ReportPath
        /// <summary>
        /// Maps a record type to its report subfolder under one of two bases: ReportPath when
        /// bAppDataFolder is true, ReportAppPath otherwise. For example, Contact with true gives
        /// Path.Combine(ReportPath, "Contacts") and Event gives the Calendar folder.
        /// </summary>
        public static string GetReportPath(BaseTable.RecordType recordType, bool bAppDataFolder = true)
        {
            string sPath = null;

            string sBasePath = bAppDataFolder ? App.ReportPath : App.ReportAppPath;

            switch (recordType)
            {
                case BaseTable.RecordType.Contact:
                    sPath = System.IO.Path.Combine(sBasePath, "Contacts");
                    break;

                case BaseTable.RecordType.Event:
                    sPath = System.IO.Path.Combine(sBasePath, "Calendar");
                    break;

                case BaseTable.RecordType.Task:
                    sPath = System.IO.Path.Combine(sBasePath, "Tasks");
                    break;

                case BaseTable.RecordType.Memo:
                    sPath = System.IO.Path.Combine(sBasePath, "Memos");
                    break;

                case BaseTable.RecordType.History:
                    sPath = System.IO.Path.Combine(sBasePath, "Histories");
                    break;

                case BaseTable.RecordType.Expense:
                    sPath = System.IO.Path.Combine(sBasePath, "Expenses");
                    break;

                case BaseTable.RecordType.Deal:
                    sPath = System.IO.Path.Combine(sBasePath, "Deals");
                    break;

                case BaseTable.RecordType.Today:
                    sPath = System.IO.Path.Combine(sBasePath, "Today");
                    break;

                case BaseTable.RecordType.User:
                    sPath = System.IO.Path.Combine(sBasePath, "Users");
                    break;

                case BaseTable.RecordType.Category:
                    sPath = System.IO.Path.Combine(sBasePath, "Categories");
                    break;

                // RecordType values without a case of their own land in the base folder itself, so
                // they all share it.
                default:
                    sPath = sBasePath;
                    break;
            }

            return sPath;
        }
        #endregion

        #region OnDebugTest
        private void OnDebugTest()
        {
        }
        #endregion

        #region FileCopyMethods
        /// <summary>
        /// Copies the files of one folder into another, creating the destination if needed, and
        /// returns silently when the source folder is missing. A file is copied when the
        /// destination lacks it and overwritten only when the source LastWriteTime is newer. A
        /// source written at 10:00 replaces a 09:00 copy, but an 11:00 or equal-time copy is left
        /// alone. With bIncludeSubFolders each subfolder is handled the same way recursively.
        /// </summary>
        public static void CopyFiles(string sPathSource, string sPathDestination, bool bIncludeSubFolders = false)
        {
            if (!Directory.Exists(sPathSource)) return;
            if (!Directory.Exists(sPathDestination))
            {
                Directory.CreateDirectory(sPathDestination);
            }

            string[] vsFiles = Directory.GetFiles(sPathSource);
            foreach (string sFileSource in vsFiles)
            {
                FileInfo srcInfo = new FileInfo(sFileSource);

                string sFileDest = Path.Combine(sPathDestination, srcInfo.Name);
                FileInfo destInfo = File.Exists(sFileDest) ? new FileInfo(sFileDest) : null;

                bool bOverWrite = false;

                if (destInfo != null)
                {
                    if (srcInfo.LastWriteTime > destInfo.LastWriteTime)
                    {
                        bOverWrite = true;
                    }
                    else
                    {
                        continue;
                    }
                }

                File.Copy(sFileSource, sFileDest, bOverWrite);
            }

            if (!bIncludeSubFolders) return;

            string[] vsSubFolders = Directory.GetDirectories(sPathSource);
            foreach (string sFolderSource in vsSubFolders)
            {
                if (String.Equals(sFolderSource, ".") ||
                    String.Equals(sFolderSource, "..")) continue;

                // Only the folder's name is taken and recombined with both roots, so the
                // destination tree mirrors the source layout.
                string sFolderName = new DirectoryInfo(sFolderSource).Name;

                CopyFiles(Path.Combine(sPathSource, sFolderName), Path.Combine(sPathDestination, sFolderName), bIncludeSubFolders);
            }
        }

        /// <summary>
        /// Moves a folder's contents into another folder. Without bIncludeSubFolders only top-level
        /// files move and the source folder stays. With it, subfolders are moved recursively and
        /// each source folder is deleted once it is empty.
        /// </summary>
        public static void MoveFiles(string sPathSource, string sPathDestination, bool bIncludeSubFolders = false)
        {
            // Directory.Move cannot cross volumes and needs a destination that does not exist yet.
            // The one-step rename is therefore taken only when both paths share a root, such as
            // both under C:\, and the destination is absent.
            if (bIncludeSubFolders &&
                !Directory.Exists(sPathDestination) &&
                Directory.GetDirectoryRoot(sPathSource).Equals(Directory.GetDirectoryRoot(sPathDestination)))
            {
                Directory.Move(sPathSource, sPathDestination);
                return;
            }

            if (!Directory.Exists(sPathSource)) return;

            Log.d(TAG, "MoveFiles(" + sPathSource + ", " + sPathDestination + ", " + bIncludeSubFolders.ToString() + ")");

            if (!Directory.Exists(sPathDestination))
            {
                Directory.CreateDirectory(sPathDestination);
            }

            string[] vsFiles = Directory.GetFiles(sPathSource);
            foreach (string sFileSource in vsFiles)
            {
                FileInfo srcInfo = new FileInfo(sFileSource);

                string sFileDest = Path.Combine(sPathDestination, srcInfo.Name);

                // File.Move without an overwrite flag throws when the destination already holds a
                // file of that name, which ends the whole move with that exception.
                File.Move(sFileSource, sFileDest);
            }

            if (!bIncludeSubFolders) return;

            string[] vsSubFolders = Directory.GetDirectories(sPathSource);
            foreach (string sFolderSource in vsSubFolders)
            {
                if (String.Equals(sFolderSource, ".") ||
                    String.Equals(sFolderSource, "..")) continue;

                string sFolderName = new DirectoryInfo(sFolderSource).Name;

                MoveFiles(Path.Combine(sPathSource, sFolderName), Path.Combine(sPathDestination, sFolderName), bIncludeSubFolders);
            }

            // The source is removed only once emptied; a non-recursive Directory.Delete would
            // throw on a folder that still has entries.
            if (Utility.IsFolderEmpty(sPathSource))
            {
                Directory.Delete(sPathSource);
            }
        }

        /// <summary>
        /// Moves each listed file that still exists into sPathDestination under its own file name,
        /// creating the folder first. Missing entries are skipped. Two entries with the same file
        /// name from different folders collide at the destination.
        /// </summary>
        public static void MoveFiles(List<string> listFiles, string sPathDestination)
        {
            Log.d(TAG, "MoveFiles(" + listFiles.Count.ToString() + " files, " + sPathDestination + ")");

            if (!Directory.Exists(sPathDestination))
            {
                Directory.CreateDirectory(sPathDestination);
            }

            foreach (var sFile in listFiles)
            {
                if (!File.Exists(sFile)) continue;

                FileInfo srcInfo = new FileInfo(sFile);
                string sFileDest = Path.Combine(sPathDestination, srcInfo.Name);
                File.Move(sFile, sFileDest);
            }
        }

        #endregion

        #region EncryptionTempSettings
        /// <summary>
        /// Keeps named settings dictionaries in EncyptionTempSettings. A null dictionary removes
        /// the entry, any other replaces it, and blank names are ignored. The dictionary reference
        /// itself is stored, so later changes by the caller show through GetEncryptionTempSettings.
        /// </summary>
        public void SetEncryptionTempSettings(string sSettingsName, Dictionary<string, object> dictionarySettings)
        {
            if (string.IsNullOrWhiteSpace(sSettingsName)) return;

            if (dictionarySettings == null)
            {
                if (EncyptionTempSettings.ContainsKey(sSettingsName))
                {
                    EncyptionTempSettings.Remove(sSettingsName);
                }
            }
            else
            {
                EncyptionTempSettings[sSettingsName] = dictionarySettings;
            }
        }

        /// <summary>
        /// Returns the stored dictionary for the name, or null for a blank or unknown name.
        /// </summary>
        public Dictionary<string, object> GetEncryptionTempSettings(string sSettingsName)
        {
            if (string.IsNullOrWhiteSpace(sSettingsName)) return null;

            if (EncyptionTempSettings.ContainsKey(sSettingsName))
            {
                return EncyptionTempSettings[sSettingsName];
            }

            return null;
        }
        #endregion

        #region GetAttachmentPath
        /// <summary>
        /// Tells whether a file sits directly in AttachmentPath by comparing full directory paths
        /// case-insensitively. With AttachmentPath C:\Data\Attachments\, the file
        /// C:\Data\Attachments\a.pdf gives true, but C:\Data\Attachments\Sub\a.pdf gives false.
        /// </summary>
        public static bool IsInAttachmentPath(string sFile)
        {
            if (string.IsNullOrWhiteSpace(sFile)) return false;

            string sFileDir = Path.GetDirectoryName(sFile);
            // An empty directory part means a bare file name, which is taken as relative to
            // AttachmentPath and so counts as inside it.
            sFileDir = Path.GetFullPath(sFileDir == string.Empty ? AttachmentPath : sFileDir);
            string sAttachmentDir = Path.GetFullPath(AttachmentPath);

            // Trimming makes C:\Data\Attachments\ and C:\Data\Attachments compare equal.
            sFileDir = sFileDir.TrimEnd('\\');
            sAttachmentDir = sAttachmentDir.TrimEnd('\\');

            return sFileDir.Equals(sAttachmentDir, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Resolves a path without copying and with a zero CRC, so the duplicate search is skipped
        /// and the master ID is discarded. The result is the existing file or an unused name in
        /// AttachmentPath.
        /// </summary>
        public static string GetAttachmentPath(string sFile)
        {
            long lMasterID = 0;
            return GetAttachmentPath(sFile, false, 0, 0, out lMasterID);
        }

        public static string GetAttachmentPath(string sFile, bool bCopyFile, uint crc, long size, out long lMasterID)
        {
            lMasterID = 0;

            if (string.IsNullOrWhiteSpace(sFile)) return null;

            if (sFile.StartsWith("file:///", StringComparison.InvariantCultureIgnoreCase))
            {
                sFile = sFile.Substring(8); //Remove the leading url
            }

            // A plain case-insensitive prefix match, so files in subfolders of AttachmentPath are
            // returned unchanged too.
            if (sFile.StartsWith(AttachmentPath, StringComparison.InvariantCultureIgnoreCase))
            {
                return sFile;
            }

            //See if this version of the file is already in the attachment path
            if (string.IsNullOrEmpty(Path.GetDirectoryName(sFile)))
            {
                if (File.Exists(Path.Combine(AttachmentPath, sFile)))
                {
                    return Path.Combine(AttachmentPath, sFile);
                }

                return null;
            }

            //If the caller requested the original file or doesn't need a copy
            //then if the attachment's current location is good
            //don't bother copying
            if (Prefs.General.UseOriginalAttachmentLocation || !bCopyFile)
            {
                // Only an existing original is returned here; a missing one continues to the
                // folder and copy steps.
                if (File.Exists(sFile))
                {
                    return sFile;
                }
            }

            //If the attachment path doesn't exist, create it
            if (!Directory.Exists(AttachmentPath))
            {
                Directory.CreateDirectory(AttachmentPath);
            }

            // A zero CRC disables the lookup in FindAttachmentDuplicate, so a copy made without
            // one always lands as a new file.
            if (bCopyFile && crc == 0)
            {
                Log.e(TAG, "GetAttachmentPath() No CRC for attachment specified when making a copy, may cause duplicates");
            }

            // A found duplicate keeps its stored name and fills lMasterID. The name-conflict loop
            // and the copy are then skipped, so the caller is pointed at the existing copy.
            string sFileDuplicated = FindAttachmentDuplicate(Path.GetFileName(sFile), crc, size, out lMasterID);

            //If we found a duplicate, then no need to copy this file over, since there's already the same copy
            //but we will return that copy's path so the caller hooks onto that one
            string sDestination = string.IsNullOrWhiteSpace(sFileDuplicated) ? Path.Combine(AttachmentPath, Path.GetFileName(sFile)) : Path.Combine(AttachmentPath, sFileDuplicated);

            //Avoid name conflicts
            string sFileNameNoExtension = Path.GetFileNameWithoutExtension(sFile);
            string sExtension = Path.GetExtension(sFile);

            int i = 1;
            if (string.IsNullOrWhiteSpace(sFileDuplicated))
            {
                // If report.pdf is taken, report_1.pdf is tried, then report_2.pdf and so on until
                // a free name turns up; a name with no extension just gets the _n suffix.
                while (File.Exists(sDestination))
                {
                    sDestination = Path.Combine(AttachmentPath, sFileNameNoExtension + "_" + i++);

                    if (!string.IsNullOrWhiteSpace(sExtension))
                    {
                        sDestination += sExtension;
                    }
                }
            }

            //Copy the file
            if (bCopyFile && string.IsNullOrWhiteSpace(sFileDuplicated))
            {
                // The two-argument File.Copy does not overwrite; the loop above chose a name that
                // was free when checked.
                File.Copy(sFile, sDestination);
            }

            // Without bCopyFile the returned path is where the file would go, not a file that
            // exists.
            return sDestination;
        }

        /// <summary>
        /// Returns a full path in sFolder for sFile's name that no existing file uses, adding _1,
        /// _2 and so on before the extension; nothing is created. Blank arguments return sFile
        /// unchanged. For example, photo.jpg in a folder holding photo.jpg and photo_1.jpg yields
        /// the folder path plus photo_2.jpg.
        /// </summary>
        public static string GetUniqueFileNameForFolder(string sFile, string sFolder)
        {
            if (string.IsNullOrWhiteSpace(sFile)) return sFile;
            if (string.IsNullOrWhiteSpace(sFolder)) return sFile;

            // Any directory part of sFile is dropped; only its name is placed in sFolder.
            sFile = Path.GetFileName(sFile);

            string sDestination = null;

            //Avoid name conflicts
            string sFileNameNoExtension = Path.GetFileNameWithoutExtension(sFile);
            string sExtension = Path.GetExtension(sFile);

            int i = 1;
            sDestination = Path.Combine(sFolder, sFile);
            while (File.Exists(sDestination))
            {
                sDestination = Path.Combine(sFolder, sFileNameNoExtension + "_" + i++);
                if (!string.IsNullOrWhiteSpace(sExtension))
                {
                    sDestination += sExtension;
                }
            }

            return sDestination;
        }

        /// <summary>
        /// Looks for a stored attachment with the same CRC and size whose file name matches once
        /// trailing _n suffixes are stripped from both sides. It returns the stored name and sets
        /// lMasterID from that row's masterID. Blank names and a zero CRC return null with
        /// lMasterID left at 0, and the first matching row wins.
        /// </summary>
        public static string FindAttachmentDuplicate(string sFileName, uint crc, long lSize, out long lMasterID)
        {
            lMasterID = 0;

            if (string.IsNullOrWhiteSpace(sFileName)) return null;
            if (crc == 0) return null;

            string sFile = null;

            string sFileNameOnly = StripAttachmentFileOfDuplicateNumber(Path.GetFileName(sFileName)); //remove _1 in "file_1.txt"

            // The CRC is matched both as unsigned and as a signed 32-bit value, so rows stored
            // either way are found: crc 4294967295 is queried as "4294967295" and as "-1".
            using (var dtAttachments = App.DB.Attachments.GetRecords("(crc=? OR crc=?) AND size=?", new string[] { crc.ToString(), ((int)crc).ToString(), lSize.ToString() }))
            {
                if (dtAttachments != null && dtAttachments.Rows.Count > 0)
                {
                    //Check if each attachment is the same file
                    foreach (DataRow row in dtAttachments.Rows)
                    {
                        string sExistingAttachment = row["file"] as string;
                        // The comparison is exact and case-sensitive; contract_2.pdf and a stored
                        // contract.pdf both reduce to contract.pdf and match.
                        if (StripAttachmentFileOfDuplicateNumber(sExistingAttachment).Equals(sFileNameOnly))
                        {
                            Log.d(TAG, "FindAttachmentDuplicate(" + sFileName + ", " + crc.ToString() + ") found " + sExistingAttachment);
                            sFile = sExistingAttachment;
                            lMasterID = (long)row["masterID"];
                            break;
                        }
                    }
                }
            }

            return sFile;
        }

        /// <summary>
        /// Removes a trailing _digits suffix before the extension. For file_12.txt the extension is
        /// .txt and the body is file_12; the digits 2 and 1 are peeled off, leaving file_. That
        /// ends in '_', so the result is file.txt. file12.txt has no underscore before its digits
        /// and comes back unchanged, while notes_3 with no extension becomes notes.
        /// </summary>
        public static string StripAttachmentFileOfDuplicateNumber(string sFileName)
        {
            if (string.IsNullOrWhiteSpace(sFileName)) return sFileName;

            string sFileNameOnly = null;

            string sExtension = Path.GetExtension(sFileName);
            string sNumber = "";
            bool bNumberFound = false;

            sFileNameOnly = sFileName.Substring(0, sFileName.Length - sExtension.Length); //remove extension
            while (sFileNameOnly.Length > 0 && Char.IsNumber(sFileNameOnly[sFileNameOnly.Length - 1]))
            {
                // sNumber collects the digits in reverse order; only whether it ends up empty
                // matters.
                sNumber = sNumber + sFileNameOnly[sFileNameOnly.Length - 1];
                sFileNameOnly = sFileNameOnly.Substring(0, sFileNameOnly.Length - 1);
            }

            // The length check keeps an all-digit name such as 123.txt unchanged, since nothing
            // would remain before the digits.
            if (!string.IsNullOrWhiteSpace(sNumber) && sFileNameOnly.Length > 0)
            {
                if (sFileNameOnly[sFileNameOnly.Length - 1].Equals('_'))
                {
                    bNumberFound = true;
                    sFileNameOnly = sFileNameOnly.Substring(0, sFileNameOnly.Length - 1) + sExtension;
                }
            }

            if (!bNumberFound)
            {
                sFileNameOnly = sFileName;
            }

            return sFileNameOnly;
        }
        #endregion

        #region GetPicturePath
        /// <summary>
        /// Resolves a contact picture into ContactPicturePath and by default copies it in under an
        /// unused name. Paths already under that folder come back unchanged. A bare name, or one
        /// whose directory part is just ContactPictureFolderName, is looked up in
        /// ContactPicturePath and yields null when missing. With bCopyFile false, the returned name
        /// was only checked as free, not created.
        /// </summary>
        public static string GetPicturePath(string sFile, bool bCopyFile = true)
        {
            if (string.IsNullOrWhiteSpace(sFile)) return null;

            //See if the file exists already in the Contact Picture folder
            if (sFile.StartsWith(ContactPicturePath, StringComparison.InvariantCultureIgnoreCase))
            {
                return sFile;
            }

            //We treat the "Contact Pictures" as root path if it's just the folder name
            if (Path.GetDirectoryName(sFile).Equals(ContactPictureFolderName, StringComparison.InvariantCultureIgnoreCase))
            {
                sFile = Path.GetFileName(sFile);
            }

            //See if this version of the file is already in the Contact Picture path
            if (string.IsNullOrEmpty(Path.GetDirectoryName(sFile)))
            {
                if (File.Exists(Path.Combine(ContactPicturePath, sFile)))
                {
                    return Path.Combine(ContactPicturePath, sFile);
                }

                return null;
            }

            string sDestination = Path.Combine(ContactPicturePath, Path.GetFileName(sFile));

            //Avoid name conflicts
            string sFileNameNoExtension = Path.GetFileNameWithoutExtension(sFile);
            string sExtension = Path.GetExtension(sFile);

            int i = 1;
            // Same _n renaming as for attachments, but with no duplicate lookup, so the same
            // picture added twice is stored twice.
            while (File.Exists(sDestination))
            {
                sDestination = Path.Combine(ContactPicturePath, sFileNameNoExtension + "_" + i++);

                if (!string.IsNullOrWhiteSpace(sExtension))
                {
                    sDestination += sExtension;
                }
            }

            //Copy the file
            if (bCopyFile)
            {
                File.Copy(sFile, sDestination);
            }

            return sDestination;
        }
        #endregion

        #region CreateDBDirectories, ValidateDirectory
        /// <summary>
        /// Makes sure a folder exists, creating it and any missing parents. Returns true when that
        /// worked, and false when the check or the creation threw; the exception is logged, not
        /// rethrown.
        /// </summary>
        public static bool ValidateDirectory(string sDirectory)
        {
            bool bOK = false;

            try
            {
                if (!Directory.Exists(sDirectory))
                {
                    Directory.CreateDirectory(sDirectory);
                }

                bOK = true;
            }
            catch (System.Exception e)
            {
                Log.d(TAG, "ValidateDirectory()", e);
            }

            return bOK;
        }

        /// <summary>
        /// Creates the data folders at startup. For every RecordType it creates the ReportPath
        /// report folder and copies files in from the matching ReportAppPath folder. Only missing
        /// or older files are replaced, so newer edits in the ReportPath copy survive.
        /// </summary>
        public static void CreateDBDirectories()
        {
            Log.d(TAG, "Creating directories");
            ValidateDirectory(LocationPicturePath);
            ValidateDirectory(ContactPicturePath);
            ValidateDirectory(AttachmentPath);

            // Only the backup folder has a fallback: when it cannot be created, the BackupFolder
            // preference is reset to DefaultBackupPath. Failures for the other folders are only
            // logged.
            if (!ValidateDirectory(App.BackupPath))
            {
                Prefs.App.BackupFolder = DefaultBackupPath;
            }

            ValidateDirectory(BackgroundPicturePath);
            ValidateDirectory(DownloadedUpdatesPath);
            ValidateDirectory(TemplatesPath);

            foreach (var type in (BaseTable.RecordType[])System.Enum.GetValues(typeof(BaseTable.RecordType)))
            {
                var appDataReportPath = App.GetReportPath(type, true);
                ValidateDirectory(appDataReportPath);

                var appReportPath = App.GetReportPath(type, false);
                // CopyFiles returns at once when the ReportAppPath folder is missing and is not
                // asked to recurse here, so only top-level report files are brought over.
                App.CopyFiles(appReportPath, appDataReportPath, false);
            }
        }
        #endregion

        #region AutoBackupCheck
        /// <summary>
        /// Decides whether to run an automatic backup now and, if so, runs it behind a modal
        /// progress box. It returns without rescheduling in safe mode or as a library; every other
        /// path ends by arming the next check, usually a day away. An HTML backup is needed when
        /// DPCVersion is at least CE and none exists yet. That need overrides both the interval
        /// test and the one-hour retry limit.
        /// </summary>
        public void AutoBackupCheck()
        {
            bool bNeedsHtmlBackup = (Product.DPCVersion >= ProductVersion.CE) && !QuaviRex.Helpers.BackupHelper.HasHtmlBackup;

            if (SafeMode)
            {
                Log.d(TAG, "AutoBackupCheck() Skipping due to being in safe mode");
                return;
            }

            if (IsLibrary)
                return;

            //If this is not enabled, don't bother checking
            if (Prefs == null || Prefs.App.AutoBackupIntervalDays <= 0)
            {
                ScheduleNextAutoBackupCheck();
                return;
            }

            //There is a most recent backup, so no need to make another one
            if (QuaviRex.Helpers.BackupHelper.IsAutoBackupWithinInterval(Prefs.App.AutoBackupIntervalDays) && !bNeedsHtmlBackup)
            {
                ScheduleNextAutoBackupCheck();
                return;
            }

            if (Current == null)
            {
                ScheduleNextAutoBackupCheck();
                return;
            }

            ulong ulIdleTimeMS = IdleTimeHelper.IdleTimeMS;
            // When idle time falls short, only the remainder is waited: with AutoBackupIdleMS at
            // 300000 and 120000 ms idle so far, the next check is scheduled 180000 ms out.
            if (ulIdleTimeMS < AutoBackupIdleMS)
            {
                Log.d(TAG, "AutoBackupCheck() Waiting on idle (" + ulIdleTimeMS.ToString() + "ms < " + AutoBackupIdleMS.ToString() + "ms)");

                ScheduleNextAutoBackupCheck(((long)AutoBackupIdleMS) - (long)ulIdleTimeMS);
                return;
            }

            //Skip if the last attempt was less than an hour ago
            DateTime dtLastAttempt = Prefs.App.AutoBackupLastAttempt;
            if (dtLastAttempt != DateTime.MinValue)
            {
                // The stored attempt is converted with ToLocalTime before comparing with
                // DateTime.Now; an attempt 45 minutes ago skips this run unless an HTML backup is
                // needed.
                TimeSpan span = DateTime.Now - dtLastAttempt.ToLocalTime();
                if (span.TotalMinutes < 60 && !bNeedsHtmlBackup)
                {
                    Log.d(TAG, "AutoBackupCheck() Skipping since last attempt was recent");

                    ScheduleNextAutoBackupCheck();
                    return;
                }
            }

            //Skip if the database was created today
            FileInfo fileInfo = new FileInfo(App.DatabaseFileAndPath);
            // A database file created today counts as too new to back up, and the next check is
            // scheduled a day out.
            if (fileInfo.Exists && Extensions.DateTimeExtensions.IsToday(fileInfo.CreationTime))
            {
                Log.d(TAG, "AutoBackupCheck() Skipping since db was created today");

                ScheduleNextAutoBackupCheck();
                return;
            }

            Log.d(TAG, "AutoBackupCheck()");

            Dialogs.DialogDelayBox delayBox = null;
            try
            {
                delayBox = new Dialogs.DialogDelayBox(GetString("CreatingBackup"), App.Current.MainWindow);
                // bCancel is captured by the cancel handler and passed by ref into the backup
                // calls, which is how the Cancel button reaches the background work.
                bool bCancel = false;
                delayBox.ShowCancelButton = true;
                delayBox.CancelClick += (senderCancel, eCancel) =>
                {
                    bCancel = true;
                };

                // Progress reports arrive on the backup task, and BeginInvoke posts the message
                // update to the UI dispatcher without blocking the backup. Errors while updating
                // are logged so a failing update does not disturb the backup.
                BackupHelper.BackupProgressHandler progressCallback = (object o, BackupHelper.BackupProgressArgs progress) =>
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            if (delayBox != null)
                            {
                                delayBox.Message = GetString("BackupProgress", progress.OnFile.ToString(), progress.FileCount.ToString(), progress.DisplayName);
                            }
                        }
                        catch (System.Exception e)
                        {
                            Log.e(TAG, "AutoBackupCheck() ProgressCallback", e);
                        }
                    }));
                };

                // The backup runs on a thread-pool task. The continuation is bound to the UI
                // synchronization context captured here, before ShowDialog, so Close runs on the
                // dialog's thread and ends the modal loop.
                Task.Run(() =>
                {
                    try
                    {
                        if (bNeedsHtmlBackup)
                        {
                            string sNewBackup = null;
                            // Colons are replaced with underscores because the formatted timestamp
                            // becomes part of a Windows file name, where ':' is not allowed.
                            var backupFullPath = Path.Combine(App.BackupPath, "HtmlBackup " + DateTimeFormatter.DateTimeCL(DateTime.UtcNow).Replace(":", "_")) + ".zip";
                            QuaviRex.Helpers.BackupHelper.BackupDatabase(backupFullPath, false, out sNewBackup, ref bCancel, progressCallback);
                        }
                        QuaviRex.Helpers.BackupHelper.AutoBackupCheck(
                            Prefs.App.AutoBackupIntervalDays,
                            Prefs.App.AutoBackupMax,
                            Prefs.App.AutoBackupIncludePicturesAndAttachments, Prefs.App.AutoBackupLastAttempt,
                            progressCallback, ref bCancel
                            );

                        // The attempt time is recorded only when both backup calls finish without
                        // throwing, so a failed run is not held back by the one-hour limit.
                        Prefs.App.AutoBackupLastAttempt = DateTime.Now;
                    }
                    catch (System.Exception e)
                    {
                        Log.e(TAG, "AutoBackupCheck() Task.Run()", e);
                    }
                }).ContinueWith((T) =>
                {
                    try
                    {
                        Log.d(TAG, "AutoBackupCheck() completed");
                        delayBox.Close();
                    }
                    catch (System.Exception e)
                    {
                        Log.e(TAG, "AutoBackupCheck() Task.ContinueWith()", e);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());

                // ShowDialog blocks here until the continuation closes the box; only then does the
                // method go on to schedule the next check.
                delayBox.ShowDialog();
            }
            catch (System.Exception e)
            {
                Log.e(TAG, "AutoBackupCheck()", e);

                // If setup threw before ShowDialog, the box is closed here so it is not left open.
                if (delayBox != null)
                {
                    delayBox.Close();
                }
            }

            ScheduleNextAutoBackupCheck();
        }

        /// <summary>
        /// One day is 1000 * 60 * 60 * 24 = 86,400,000 ms.
        /// </summary>
        private void ScheduleNextAutoBackupCheck()
        {
            long lWaitOneDayMS = 1000 * 60 * 60 * 24;
            ScheduleNextAutoBackupCheck(lWaitOneDayMS);
        }

        /// <summary>
        /// Replaces any pending timer with a one-shot System.Threading.Timer whose period is
        /// Timeout.Infinite, so at most one check is queued. The callback runs on a thread-pool
        /// thread and uses Dispatcher.Invoke to run AutoBackupCheck on the UI thread, which its
        /// progress dialog needs.
        /// </summary>
        private void ScheduleNextAutoBackupCheck(long lWaitMS)
        {
            Log.d(TAG, "ScheduleNextAutoBackupCheck() Next check at: " + DateTime.Now.AddMilliseconds(lWaitMS).ToString());

            if (AutoBackupCheckTimer != null)
            {
                AutoBackupCheckTimer.Dispose();
                AutoBackupCheckTimer = null;
            }

            AutoBackupCheckTimer = new System.Threading.Timer((state) =>
            {
                Log.d(TAG, "ScheduleNextAutoBackupCheck() Timer triggered");
                Dispatcher.Invoke(new Action(() =>
                {
                    AutoBackupCheck();
                }));
            }, null, lWaitMS, Timeout.Infinite);
        }

        #endregion

        #region Library Setup

        /// <summary>
        /// The host window handle stored by InitializeLibrary; SetOwnerForLibrary uses it as the
        /// native owner.
        /// </summary>
        public static IntPtr WindowHandle { get => _WindowHandle; }

        /// <summary>
        /// Creates an App only when no WPF Application exists in the process, since constructing
        /// one sets Application.Current and a second one cannot be created. ResourceAssembly is
        /// then set from the calling assembly.
        /// </summary>
        public static void InitializeLibraryApplication()
        {
            if (Current == null)
            {
                //If there is no application present, such as when used
                //within another program/dll, we have to initialize our own
                new App();
                ResourceAssembly = System.Reflection.Assembly.GetCallingAssembly();
            }
        }

        /// <summary>
        /// Prepares this code for use inside a host program. It marks library mode, which makes
        /// AutoBackupCheck return at once, ensures an Application exists, stores the host window
        /// handle and merges the shared dictionaries. Application.Current must exist before
        /// AddLibraryResource touches its Resources. Dictionaries merged later win over earlier
        /// ones for the same key, so strings and base styles go first and the specific styles
        /// after.
        /// </summary>
        public static void InitializeLibrary(IntPtr windowHandle, string sName)
        {
            _IsLibrary = true;
            _LibraryName = sName;

            InitializeLibraryApplication();
            _WindowHandle = windowHandle;

            AddLibraryResource(new Uri("pack://application:,,,/FluentWPF;component/Styles/Controls.xaml"));

            AddLibraryResource(new Uri("pack://application:,,,/DejaOfficePC;component/Strings/Strings.en-US.xaml"));

            AddLibraryResource(new Uri("pack://application:,,,/DejaOfficePC;component/Styles/BaseStyles.xaml"));
            AddLibraryResource(new Uri("pack://application:,,,/DejaOfficePC;component/Themes/EmptyTheme.xaml"));

            AddLibraryResource(new Uri("pack://application:,,,/DejaOfficePC;component/Styles/Styles.xaml"));
            AddLibraryResource(new Uri("pack://application:,,,/DejaOfficePC;component/Styles/ScrollbarStyle.xaml"));
            AddLibraryResource(new Uri("pack://application:,,,/DejaOfficePC;component/Styles/ListStyles.xaml"));
            AddLibraryResource(new Uri("pack://application:,,,/DejaOfficePC;component/Styles/GridStyles.xaml"));
            AddLibraryResource(new Uri("pack://application:,,,/DejaOfficePC;component/Styles/ViewStyles.xaml"));
            AddLibraryResource(new Uri("pack://application:,,,/DejaOfficePC;component/Styles/EditStyles.xaml"));
            AddLibraryResource(new Uri("pack://application:,,,/DejaOfficePC;component/Styles/ExpanderListGroupStyle.xaml"));
            AddLibraryResource(new Uri("pack://application:,,,/DejaOfficePC;component/Styles/SettingsStyles.xaml"));
            AddLibraryResource(new Uri("pack://application:,,,/DejaOfficePC;component/Styles/MainResources.xaml"));
            AddLibraryResource(new Uri("pack://application:,,,/DejaOfficePC;component/Styles/EmptyImages.xaml"));
        }

        /// <summary>
        /// Setting Source loads the dictionary from the pack URI, so a bad URI throws here before
        /// anything is appended to the application's merged dictionaries.
        /// </summary>
        public static void AddLibraryResource(Uri uriSource)
        {
            ResourceDictionary strings = new ResourceDictionary();
            strings.Source = uriSource;
            App.Current.Resources.MergedDictionaries.Add(strings);
        }

        public static bool IsLibrary { get => _IsLibrary; set => _IsLibrary = value; }
        public static string LibraryName { get => _LibraryName; }

        /// <summary>
        /// Makes the host window the native owner of a WPF window, so it stays above the host and
        /// minimizes with it.
        /// </summary>
        public static void SetOwnerForLibrary(Window window)
        {
            var wih = new WindowInteropHelper(window);
            wih.Owner = WindowHandle;
        }

        #endregion

        #region Rebrand
        /// <summary>
        /// Reads the AppNameShort and AppNameFull resources and passes them to the two-argument
        /// Rebrand. FindResource throws when a key is missing, and a non-string value becomes null
        /// through the as cast.
        /// </summary>
        public void Rebrand()
        {
            string sNameShort = FindResource("AppNameShort") as string;
            string sNameFull = FindResource("AppNameFull") as string;

            Rebrand(sNameShort, sNameFull);
        }
        #endregion
    }
}
