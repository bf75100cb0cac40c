using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Database backups: zip files in the backup folder holding the database file (plain or
    /// encrypted) at the root, optionally the attachment and picture folders under their paths
    /// relative to the data folder, and a BACKUP_INFO_FILE entry with the creation time. Names:
    /// "Backup &lt;time&gt;.zip" (by hand), "AutoBackup &lt;time&gt;.zip" (automatic, pruned to
    /// the configured count) and "HtmlBackup &lt;time&gt;.zip" (made once before notes became rich
    /// text).
    /// </summary>
    public static class BackupHelper
    {
        private const string TAG = "BackupHelper";

        private const string BACKUP_INFO_FILE = "backup.txt";
        private const string BACKUP_INFO_CREATED = "created=";
        private const string PREFIX_BACKUP = "Backup ";
        private const string PREFIX_AUTOBACKUP = "AutoBackup";
        private const string PREFIX_HTMLBACKUP = "HtmlBackup";

        public class BackupProgressArgs : EventArgs
        {
            /// <summary>1-based number of the file being added.</summary>
            public int OnFile;
            public int FileCount;
            public string DisplayName;
        }
        public delegate void BackupProgressHandler(object sender, BackupProgressArgs progress);

        /// <summary>
        /// One backup file and the time it was made (from its info entry, else the file time).
        /// </summary>
        public class BackupFileInfo
        {
            public string File { get; }
            public DateTime CreateDate { get; } = DateTime.MinValue;

            public BackupFileInfo(string sFile)
            {
                File = sFile;
                try
                {
                    using (FileStream stream = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read))
                    {
                        ZipArchiveEntry entry = zip.GetEntry(BACKUP_INFO_FILE);
                        if (entry != null)
                        {
                            using (StreamReader reader = new StreamReader(entry.Open()))
                            {
                                string sLine;
                                while ((sLine = reader.ReadLine()) != null)
                                {
                                    DateTime dt;
                                    if (sLine.StartsWith(BACKUP_INFO_CREATED) &&
                                        DateTime.TryParseExact(sLine.Substring(BACKUP_INFO_CREATED.Length), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture,
                                            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dt))
                                    {
                                        CreateDate = dt.ToLocalTime();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.d(TAG, "BackupFileInfo(" + sFile + ")", e);
                }
                if (CreateDate == DateTime.MinValue && System.IO.File.Exists(sFile))
                    CreateDate = System.IO.File.GetLastWriteTime(sFile);
            }
        }

        private static bool IsBackupFileName(string sFileName)
        {
            return sFileName.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase) &&
                (sFileName.StartsWith(PREFIX_BACKUP, StringComparison.InvariantCultureIgnoreCase) ||
                 sFileName.StartsWith(PREFIX_AUTOBACKUP, StringComparison.InvariantCultureIgnoreCase) ||
                 sFileName.StartsWith(PREFIX_HTMLBACKUP, StringComparison.InvariantCultureIgnoreCase));
        }

        private static List<BackupFileInfo> GetBackupFiles(Func<string, bool> match)
        {
            List<BackupFileInfo> list = new List<BackupFileInfo>();
            try
            {
                if (Directory.Exists(App.BackupPath))
                {
                    foreach (string sFile in Directory.GetFiles(App.BackupPath))
                    {
                        if (match(Path.GetFileName(sFile)))
                            list.Add(new BackupFileInfo(sFile));
                    }
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "GetBackupFiles()", e);
            }
            return list.OrderByDescending(info => info.CreateDate).ToList();
        }

        /// <summary>
        /// Every backup in the backup folder, newest first.
        /// </summary>
        public static List<BackupFileInfo> AllBackupFiles
        {
            get { return GetBackupFiles(IsBackupFileName); }
        }

        private static List<BackupFileInfo> AutoBackupFiles
        {
            get
            {
                return GetBackupFiles(sName => IsBackupFileName(sName) && sName.StartsWith(PREFIX_AUTOBACKUP, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Whether the backup made before notes became rich text exists.
        /// </summary>
        public static bool HasHtmlBackup
        {
            get
            {
                return GetBackupFiles(sName => IsBackupFileName(sName) && sName.StartsWith(PREFIX_HTMLBACKUP, StringComparison.InvariantCultureIgnoreCase)).Count > 0;
            }
        }

        /// <summary>
        /// Whether the newest automatic backup is younger than the interval.
        /// </summary>
        public static bool IsAutoBackupWithinInterval(long lIntervalDays)
        {
            List<BackupFileInfo> files = AutoBackupFiles;
            if (files.Count == 0)
                return false;
            return (DateTime.Now - files[0].CreateDate).TotalDays < lIntervalDays;
        }

        private static string TimeStamp
        {
            get { return DateTimeFormatter.DateTimeCL(DateTime.UtcNow).Replace(":", "_").Replace("/", "-"); }
        }

        public static bool BackupDatabase(string sBackupFile, bool bIncludePicturesAndAttachments)
        {
            string sNewBackup;
            bool bCancel = false;
            return BackupDatabase(sBackupFile, bIncludePicturesAndAttachments, out sNewBackup, ref bCancel, null);
        }

        /// <summary>
        /// Writes a backup to sBackupFile (null: a new "Backup &lt;time&gt;.zip" in the backup
        /// folder). bCancel is read between files; a cancelled or failed backup leaves no file.
        /// </summary>
        public static bool BackupDatabase(string sBackupFile, bool bIncludePicturesAndAttachments, out string sNewBackup, ref bool bCancel, BackupProgressHandler progress)
        {
            sNewBackup = null;
            if (string.IsNullOrEmpty(sBackupFile))
                sBackupFile = Path.Combine(App.BackupPath, PREFIX_BACKUP + TimeStamp + ".zip");
            Log.d(TAG, "BackupDatabase(" + sBackupFile + ")");

            string sDataPath = App.AppDataPath;
            List<string> files = new List<string>();
            foreach (string sDBFile in new string[] { App.DatabaseFile, App.DatabaseEncryptedFile })
            {
                string sPath = Path.Combine(sDataPath, sDBFile);
                if (File.Exists(sPath))
                    files.Add(sPath);
            }
            if (files.Count == 0)
            {
                Log.e(TAG, "BackupDatabase() no database in " + sDataPath);
                return false;
            }
            if (bIncludePicturesAndAttachments)
            {
                foreach (string sFolder in new string[] { App.AttachmentPath, App.ContactPicturePath, App.LocationPicturePath })
                {
                    if (!string.IsNullOrEmpty(sFolder) && Directory.Exists(sFolder))
                        files.AddRange(Directory.GetFiles(sFolder, "*", SearchOption.AllDirectories));
                }
            }

            // Commits still in the -wal file are written into the database file before it is zipped.
            App.DB?.WALCheckpoint(true);
            bool bSuccess = false;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(sBackupFile));
                using (FileStream stream = new FileStream(sBackupFile, FileMode.Create, FileAccess.Write))
                using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    ZipArchiveEntry info = zip.CreateEntry(BACKUP_INFO_FILE);
                    using (StreamWriter writer = new StreamWriter(info.Open()))
                    {
                        writer.WriteLine(BACKUP_INFO_CREATED + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                    }

                    for (int i = 0; i < files.Count; i++)
                    {
                        if (bCancel)
                            break;
                        string sFile = files[i];
                        progress?.Invoke(null, new BackupProgressArgs() { OnFile = i + 1, FileCount = files.Count, DisplayName = Path.GetFileName(sFile) });

                        ZipArchiveEntry entry = zip.CreateEntry(ToEntryName(sDataPath, sFile), CompressionLevel.Optimal);
                        entry.LastWriteTime = File.GetLastWriteTime(sFile);
                        // The open database is read shared, as the program keeps it open.
                        using (FileStream source = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        using (Stream target = entry.Open())
                        {
                            source.CopyTo(target);
                        }
                    }
                }
                bSuccess = !bCancel;
            }
            catch (Exception e)
            {
                Log.e(TAG, "BackupDatabase()", e);
            }

            if (!bSuccess)
            {
                try { File.Delete(sBackupFile); } catch (Exception) { }
                Log.d(TAG, "BackupDatabase() " + (bCancel ? "cancelled" : "failed"));
                return false;
            }
            sNewBackup = sBackupFile;
            return true;
        }

        /// <summary>
        /// Path of the file inside the zip: relative to the data folder, or the folder's own name
        /// and below for folders kept elsewhere.
        /// </summary>
        private static string ToEntryName(string sDataPath, string sFile)
        {
            string sRoot = Path.GetFullPath(sDataPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string sFull = Path.GetFullPath(sFile);
            string sRelative;
            if (sFull.StartsWith(sRoot, StringComparison.InvariantCultureIgnoreCase))
                sRelative = sFull.Substring(sRoot.Length);
            else
                sRelative = Path.Combine(new DirectoryInfo(Path.GetDirectoryName(sFull)).Name, Path.GetFileName(sFull));
            return sRelative.Replace(Path.DirectorySeparatorChar, '/');
        }

        /// <summary>
        /// Makes an automatic backup when none is younger than the interval (0 or less: off), then
        /// deletes the oldest automatic backups beyond iMax (0 or less: keep all).
        /// </summary>
        public static bool AutoBackupCheck(long lIntervalDays, long lMax, bool bIncludePicturesAndAttachments, DateTime dtLastAttempt, BackupProgressHandler progress, ref bool bCancel)
        {
            Log.d(TAG, "AutoBackupCheck(" + lIntervalDays + ", " + lMax + ") last attempt " + dtLastAttempt.ToString("yyyy-MM-dd HH:mm:ss"));
            if (lIntervalDays <= 0 || IsAutoBackupWithinInterval(lIntervalDays))
                return false;

            string sNewBackup;
            bool bResult = BackupDatabase(Path.Combine(App.BackupPath, PREFIX_AUTOBACKUP + " " + TimeStamp + ".zip"), bIncludePicturesAndAttachments, out sNewBackup, ref bCancel, progress);

            if (bResult && lMax > 0)
            {
                List<BackupFileInfo> files = AutoBackupFiles;
                for (int i = (int)Math.Min(lMax, int.MaxValue); i < files.Count; i++)
                {
                    try
                    {
                        Log.d(TAG, "AutoBackupCheck() deleting " + files[i].File);
                        File.Delete(files[i].File);
                    }
                    catch (Exception e)
                    {
                        Log.e(TAG, "AutoBackupCheck() delete", e);
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Replaces the database (and the folders the backup holds) with a backup (.zip) or a
        /// database file (.db), after backing up the current one, and opens it again. Returns true
        /// when the restored database is open; restoreFailed is true when it is encrypted and
        /// could not be opened without asking for its password.
        /// </summary>
        public static bool RestoreBackup(string sFile, out bool restoreFailed)
        {
            restoreFailed = false;
            Log.d(TAG, "RestoreBackup(" + sFile + ")");
            if (string.IsNullOrEmpty(sFile) || !File.Exists(sFile))
                return false;

            string sDataPath = App.AppDataPath;
            string sRoot = Path.GetFullPath(sDataPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            // The current state is kept as a backup of its own first.
            BackupDatabase(null, true);

            if (App.DB != null)
            {
                App.DB.CloseDatabase();
                App.DB = null;
            }

            bool bExtracted = false;
            try
            {
                if (sFile.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
                {
                    using (FileStream stream = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read))
                    {
                        List<ZipArchiveEntry> dbEntries = zip.Entries.Where(entry => IsDatabaseFileName(entry.FullName)).ToList();
                        if (dbEntries.Count > 0)
                        {
                            RemoveDatabaseFiles(sDataPath);
                            foreach (ZipArchiveEntry entry in zip.Entries)
                            {
                                if (entry.FullName == BACKUP_INFO_FILE || string.IsNullOrEmpty(entry.Name))
                                    continue;
                                string sTarget = Path.GetFullPath(Path.Combine(sDataPath, entry.FullName.Replace('/', Path.DirectorySeparatorChar)));
                                // Entries may not reach outside the data folder.
                                if (!sTarget.StartsWith(sRoot, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Log.e(TAG, "RestoreBackup() skipping " + entry.FullName);
                                    continue;
                                }
                                Directory.CreateDirectory(Path.GetDirectoryName(sTarget));
                                using (Stream source = entry.Open())
                                using (FileStream target = new FileStream(sTarget, FileMode.Create, FileAccess.Write))
                                {
                                    source.CopyTo(target);
                                }
                            }
                            bExtracted = true;
                        }
                    }
                }
                else
                {
                    string sName = string.Equals(Path.GetFileName(sFile), App.DatabaseEncryptedFile, StringComparison.InvariantCultureIgnoreCase) ? App.DatabaseEncryptedFile : App.DatabaseFile;
                    RemoveDatabaseFiles(sDataPath);
                    File.Copy(sFile, Path.Combine(sDataPath, sName), true);
                    bExtracted = true;
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "RestoreBackup()", e);
            }

            bool bOpen = App.CurrentApp.InitializeDB(null);
            if (!bOpen && File.Exists(Path.Combine(sDataPath, App.DatabaseEncryptedFile)))
                restoreFailed = true;
            Log.d(TAG, "RestoreBackup() extracted " + bExtracted + ", open " + bOpen);
            return bExtracted && bOpen;
        }

        private static bool IsDatabaseFileName(string sEntry)
        {
            return string.Equals(sEntry, App.DatabaseFile, StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(sEntry, App.DatabaseEncryptedFile, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Both the plain and the encrypted database go, so that only the restored one is found.
        /// </summary>
        private static void RemoveDatabaseFiles(string sDataPath)
        {
            foreach (string sName in new string[] { App.DatabaseFile, App.DatabaseEncryptedFile })
            {
                string sPath = Path.Combine(sDataPath, sName);
                if (File.Exists(sPath))
                    File.Delete(sPath);
            }
        }
    }
}
