using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using static QuaviRex.Prefs.AppPrefs;

namespace QuaviRex.Helpers
{
    public class BackgroundPictureHelper
    {
        private const string TAG = "BackgroundPictureHelper";
        /// <summary>
        /// Base address of the listing page; picture names that do not start with "http" are
        /// appended to it in DownloadImage, so it must end with a slash.
        /// </summary>
        private const string DOWNLOAD_URL = "https://www.backgrounds-host.example/files/dpc/";

        /// <summary>
        /// Returns true once a non-empty listing has been parsed and the download and delete passes
        /// have run, even if some single downloads or deletions failed. It returns false when the
        /// listing is empty, parses to no entries, or any step outside the per-file delete handling
        /// throws.
        /// </summary>
        public static bool DownloadBackgrounds(BackgroundClearOldOption backgroundClearOld)
        {
            bool bDownloaded = false;
            string sDownloadPath = App.BackgroundPicturePath;
            List<DownloadInfo> listDownloadInfo = null;

            try
            {

                Log.d(TAG, "DownloadBackgrounds(" + backgroundClearOld.ToString() + ") START");

                // First download a list of all the background pictures available            
                // This returns a page with a table of all the pictures available on the server
                string sDownloadResult = Inet.GetString(BackgroundPictureHelper.DOWNLOAD_URL, "text/html; charset=iso-8859-1");
                if (string.IsNullOrEmpty(sDownloadResult) == false)
                {
                    // Parse the returned HTML and build a list of the available pictures
                    listDownloadInfo = BackgroundPictureHelper.ParseDownloadResult(sDownloadResult);
                    if (listDownloadInfo != null && listDownloadInfo.Count > 0)
                    {
                        List<DownloadInfo> listToDownload = null;
                        List<string> listToRemove = null;
                        // The local file paths are ranked by their own last write times, so the
                        // entries in this list must be full paths that File.Exists and
                        // File.GetLastWriteTimeUtc can resolve.
                        List<string> listExistingPictures = App.CurrentApp.BackgroundPictureFiles;

                        // Build lists of files to download and delete based on the list of desired background pictures the user has selected
                        GetDownloadAndRemoveLists(backgroundClearOld, listDownloadInfo, listExistingPictures, out listToDownload, out listToRemove);

                        Log.d(TAG, "List on server: " + listDownloadInfo.Count.ToString() + " items");
                        Log.d(TAG, "List in DPC folder: " + listExistingPictures.Count.ToString() + " items");
                        // Both lists are always created by GetDownloadAndRemoveLists, even when
                        // empty, so these counts cannot dereference null.
                        Log.d(TAG, "Download List: " + listToDownload.Count.ToString() + " items");
                        Log.d(TAG, "Remove List: " + listToRemove.Count.ToString() + " items");

                        // Download all the pictures in the Download list
                        if (listToDownload != null && listToDownload.Count > 0)
                        {
                            // DownloadImage reports failure through its return value and its own
                            // log line; a failed picture does not stop the remaining ones, and its
                            // result is not checked here.
                            foreach (DownloadInfo downloadInfo in listToDownload)
                            {
                                DownloadImage(downloadInfo);
                            }
                        }

                        // Delete all the pictures in the Delete list
                        if(listToRemove != null && listToRemove.Count > 0)
                        {
                            // The remove list holds only local files that were already on disk
                            // before this run, so none of the pictures just downloaded can be
                            // deleted here.
                            foreach(string sFile in listToRemove)
                            {
                                // Each deletion has its own try so that one locked or missing file
                                // does not skip the rest of the list or turn the whole result to
                                // false.
                                try
                                {
                                    Log.d(TAG, "DownloadBackgrounds() Deleting old background file: " + sFile);
                                    File.Delete(sFile);
                                }
                                catch(Exception exception)
                                {
                                    Log.e(TAG, "DownloadBackgrounds() failed to delete file: " + sFile, exception);
                                }
                            }
                        }

                        bDownloaded = true;
                    }
                    else
                    {
                        Log.d(TAG, "Failed to parse background list from server");
                    }
                }
                else
                {
                    Log.d(TAG, "Failed to download background list from server");
                }

                Log.d(TAG, "DownloadBackgrounds() END");
            }
            catch(Exception exception)
            {
                Log.e(TAG, "DownloadBackgrounds() failed", exception);
            }
            
            return bDownloaded;
        }

        private static List<DownloadInfo> ParseDownloadResult(string sHtml)
        {
            if (string.IsNullOrEmpty(sHtml))
            {
                return null;
            }

            List<DownloadInfo> listDownloadInfo = new List<DownloadInfo>();
            string sLowerHtml = sHtml.ToLower();
            int iLocation = 0;
            int iLocation2 = 0;
            string sTr = null;
            string sTd = null;
            List<string> listTdTags = new List<string>();
            DownloadInfo downloadInfo = null;
            
            // NextTag sets iLocation to -1 as soon as no further complete tr element is found, and
            // that is also the only way it returns null, so both loops end together.
            while (iLocation >= 0)
            {
                sTr = BackgroundPictureHelper.NextTag(sHtml, "tr", ref iLocation);
                while (sTr != null)
                {
                    // Cell positions are offsets inside the row text, not inside the page, so the
                    // cell search restarts at 0 for every row.
                    iLocation2 = 0;

                    // Get all the columns
                    sTd = NextTag(sTr, "td", ref iLocation2);
                    while (sTd != null)
                    {
                        listTdTags.Add(sTd);
                        sTd = NextTag(sTr, "td", ref iLocation2);
                    }

                    // Turn the list of columns into DownloadInfo if Some were found
                    if (listTdTags.Count > 0)
                    {
                        downloadInfo = BackgroundPictureHelper.ToDownloadInfo(listTdTags);
                        if (downloadInfo != null)
                        {
                            listDownloadInfo.Add(downloadInfo);
                        }
                        
                        // The cell list is reused for every row and must be cleared here, or cells
                        // from earlier rows would be mixed into the next entry.
                        listTdTags.Clear();
                    }
                    
                    sTr = NextTag(sHtml, "tr", ref iLocation);
                }
            }

            return listDownloadInfo;
        }

        /// <summary>
        /// Finds the next element named sTag at or after iPos, matching case-insensitively, and
        /// returns its text from the opening "&lt;" through the closing tag's "&gt;". On success
        /// iPos moves just past that "&gt;", so repeated calls step through the elements in order.
        /// When no opening tag or no matching closing tag follows, or the input is blank, iPos
        /// becomes -1 and null is returned. Nested elements of the same name are not paired: the
        /// first closing tag after the opening one ends the match.
        /// </summary>
        private static string NextTag(string sHtml, string sTag, ref int iPos)
        {
            if (string.IsNullOrWhiteSpace(sHtml))
            {
                iPos = -1;
                return null;
            }

            string sResult = null;
            int iStart = 0;
            int iEnd = 0;
            string sLower = sHtml.ToLower();
            // Surrounding angle brackets are stripped so that both "td" and "<td>" can be passed
            // as the tag name.
            if (sTag.StartsWith("<"))
            {
                sTag = sTag.Substring(1);
            }
            if (sTag.EndsWith(">"))
            {
                sTag = sTag.Substring(0, sTag.Length - 1);
            }

            iStart = sLower.IndexOf("<" + sTag.ToLower(), iPos);
            if (iStart >= 0)
            {
                // The search for the closing tag starts one character past the opening "<" so that
                // the same position cannot be matched twice.
                iEnd = sLower.IndexOf("</" + sTag.ToLower(), iStart + 1);
                if (iEnd >= 0)
                {
                    // Walk to the end of the closing tag
                    while (iEnd < sHtml.Length)
                    {
                        if (sHtml[iEnd] == '>')
                        {
                            break;
                        }

                        iEnd++;
                    }
                    iEnd++; // Get at the final '>'
                    sResult = sHtml.Substring(iStart, iEnd - iStart);
                    iPos = iEnd;
                }
                else
                {
                    iPos = -1;
                }
            }
            else
            {
                iPos = -1;
            }

            return sResult;
        }

        /// <summary>
        /// Returns the inner text of one element. It reads the tag name up to the first space or
        /// "&gt;", skips any attributes up to the "&gt;", then takes everything up to the first
        /// closing tag with that name. For example "&lt;td class=n&gt;&lt;a
        /// href=\"p.jpg\"&gt;p.jpg&lt;/a&gt;&lt;/td&gt;" gives the code "&lt;td", the inner text
        /// starts after "class=n&gt;", and the result is "&lt;a href=\"p.jpg\"&gt;p.jpg&lt;/a&gt;".
        /// The input must hold a "&gt;" and a matching closing tag, which NextTag guarantees for
        /// the text it returns.
        /// </summary>
        private static string GetTagValue(string sTag)
        {
            if (string.IsNullOrEmpty(sTag))
            {
                return null;
            }

            int iStart = 0;
            int iEnd = 0;
            string sCode = "";
            string sLower = sTag.ToLower();

            // Get opening tag first code
            while (true)
            {
                if (sTag[iStart] == '>' || sTag[iStart] == ' ')
                {
                    break;
                }

                sCode += sTag[iStart];
                iStart++;
            }

            // Strip off all the attributes
            while (true)
            {
                if (sTag[iStart] == '>')
                {
                    break;
                }
                iStart++;
            }
            iStart++;

            // The collected code still begins with "<", because reading starts at index 0; it is
            // removed so that the closing tag can be searched as "</" plus the name.
            if (sCode.StartsWith("<"))
            {
                sCode = sCode.Substring(1);
            }

            // Get everything after the opening tag to the closing tag
            iEnd = sLower.IndexOf("</" + sCode.ToLower(), iStart);

            return sTag.Substring(iStart, iEnd - iStart);
        }

        /// <summary>
        /// Builds one entry from a row's cells, using what each cell looks like rather than its
        /// position. An anchor cell supplies the name from the anchor's text, not from its href.
        /// The first cell containing a dash that parses supplies the modified time. The first cell
        /// after both of those have been set supplies the size. Rows that end without a name or
        /// without a valid time give null and are left out of the listing.
        /// </summary>
        private static DownloadInfo ToDownloadInfo(List<string> listTags)
        {
            DownloadInfo downloadInfo = null;
            string sValue = null;

            downloadInfo = new DownloadInfo();

            // Tags are in same order as display columns so we can look of them in order
            // [0] is a link to file
            // [1] is file name
            // [2] should be last modified
            // [3] should be file size
            foreach (string sTag in listTags)
            {
                sValue = BackgroundPictureHelper.GetTagValue(sTag);
                if (sValue != null)
                {
                    if (sValue.StartsWith("<a"))
                    {
                        // If tag is an anchor then the next tag will have the file name
                        downloadInfo.Name = BackgroundPictureHelper.GetTagValue(sValue);
                        
                    }
                    else if (sValue.IndexOf("-") >= 0 && downloadInfo.Modified == DateTime.MinValue)
                    {
                        // If the next tag has a dash in the text then its the modified date
                        // Format: 2019-09-02 22:33
                        downloadInfo.Modified = ToModifiedTime(sValue);
                    }
                    else if (downloadInfo.Name != null && downloadInfo.Modified != DateTime.MinValue && downloadInfo.Size == 0)
                    {
                        // If the next tag is all numbers then its the file size                        
                        downloadInfo.Size = ToFileSize(sValue);
                    }
                }
            }

            if (string.IsNullOrEmpty(downloadInfo.Name) || downloadInfo.Modified == DateTime.MinValue)
            {
                downloadInfo = null;
            }

            return downloadInfo;
        }

        private static DateTime ToModifiedTime(string sValue)
        {
            if (string.IsNullOrWhiteSpace(sValue))
            {
                return DateTime.MinValue;
            }

            DateTime dtResult = DateTime.MinValue;

            sValue = sValue.Trim();

            // Format: 2019-09-02 22:33
            if (sValue.Length == 16 && sValue.IndexOf("-") == 4 && sValue.IndexOf(" ") == 10)
            {
                try
                {
                    int iYear = 0;
                    int iMonth = 0;
                    int iDay = 0;
                    int iHour = 0;
                    int iMinute = 0;

                    iYear = int.Parse(sValue.Substring(0, 4));
                    iMonth = int.Parse(sValue.Substring(5, 2));
                    iDay = int.Parse(sValue.Substring(8, 2));
                    iHour = int.Parse(sValue.Substring(11, 2));
                    iMinute = int.Parse(sValue.Substring(14, 2));

                    dtResult = new DateTime(iYear, iMonth, iDay, iHour, iMinute, 0, 0, DateTimeKind.Utc);
                }
                catch { }
            }

            return dtResult;
        }

        /// <summary>
        /// Converts a listing size in kilobytes to bytes: "245K" gives 245 times 1024, which is
        /// 250880. A value without the K is also multiplied by 1024 after trailing non-digits are
        /// removed. Anything that cannot be parsed, including an empty string, gives 0. The size is
        /// only shown by DownloadInfo.ToString and plays no part in choosing files.
        /// </summary>
        private static long ToFileSize(string sValue)
        {
            long lResult = 0;

            try
            {
                if (sValue.EndsWith("K", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Strip off the K
                    sValue = sValue.Substring(0, sValue.Length - 1);
                    lResult = int.Parse(sValue) * 1024;                    
                }
                else
                {
                    while(Char.IsNumber(sValue[sValue.Length - 1]) == false)
                    {
                        // Strip off any non-numeric characters (shouldn't be any)
                        sValue = sValue.Substring(0, sValue.Length - 1);
                    }
                    lResult = int.Parse(sValue) * 1024;   // Presenting everything in K so we shouldn't ever get here
                }
            }
            catch { }

            return lResult;
        }

        /// <summary>
        /// Saves one listed picture into the background folder under its listed name and returns
        /// true only when bytes were received and written.
        /// </summary>
        private static bool DownloadImage(DownloadInfo downloadInfo)
        {
            if (downloadInfo == null || string.IsNullOrEmpty(downloadInfo.Name))
            {
                return false;
            }

            bool bResult = false;
            byte[] btaDownload = null;
            string sLocalFile = Path.Combine(App.BackgroundPicturePath, downloadInfo.Name);
            string sUrl = null;

            try
            {
                Log.d(TAG, "DownloadImage(" + downloadInfo.Name + ")");

                // The name comes from the remote page, so a name such as "..\\x.jpg", or a rooted
                // path that Path.Combine would return unchanged, could point outside the folder;
                // such names are refused before anything is fetched or written.
                if (IsInsideFolder(App.BackgroundPicturePath, sLocalFile) == false)
                {
                    Log.d(TAG, "DownloadImage(" + downloadInfo.Name + ") File name is outside the background folder");
                    return false;
                }
                
                sUrl = downloadInfo.Name;
                // A name that already starts with "http" is used as a full URL. Anything else is
                // taken as relative to the listing folder.
                if (sUrl.StartsWith("http", StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    sUrl = BackgroundPictureHelper.DOWNLOAD_URL + sUrl;
                }

                btaDownload = Inet.GetBytes(sUrl, null);
                if (btaDownload != null)
                {
                    // An existing copy is deleted first so the new bytes and timestamp fully
                    // replace it.
                    if (File.Exists(sLocalFile))
                    {
                        File.Delete(sLocalFile);
                    }
                    File.WriteAllBytes(sLocalFile, btaDownload);
                    // Stamping the server's modified time lets later runs rank this file against
                    // server entries by the same time, through File.GetLastWriteTimeUtc in
                    // CombinedForSort.
                    File.SetLastWriteTime(sLocalFile, downloadInfo.Modified);
                    bResult = true;
                }
            }
            catch (Exception exception)
            {
                Log.e(TAG, "DownloadImage() failed", exception);
            }

            return bResult;
        }

        /// <summary>
        /// True only when sPath resolves to something strictly inside sFolder; an empty folder
        /// stands for the current directory. A separator is added to the base so that a folder
        /// "C:\\bg" does not match "C:\\bg2\\x.jpg", and the length test excludes the folder
        /// itself. The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string sFolder, string sPath)
        {
            string sBase = Path.GetFullPath(string.IsNullOrEmpty(sFolder) ? "." : sFolder);
            sBase = sBase.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string sFull = Path.GetFullPath(sPath);
            return sFull.StartsWith(sBase, StringComparison.OrdinalIgnoreCase) && sFull.Length > sBase.Length;
        }

        // Keep in mind that new pictures are added to the website
        // So never delete pictures on the server and ignore those older than selected cutoff
        // Old pictures on device that are no longer above cutoff get deleted        
        private static void GetDownloadAndRemoveLists(BackgroundClearOldOption backgroundClearOld, List<DownloadInfo> listDownloadInfo,
            List<string> listExistingPictures, out List<DownloadInfo> listToDownload, out List<string> listToRemove)
        {
            // int.MaxValue stays in effect for DoNotClear and for any option value not listed
            // below, so nothing is cut off in those cases.
            int iCutoffCount = int.MaxValue;
            List<DownloadInfo> listDownload = new List<DownloadInfo>();
            List<string> listRemove = new List<string>();
            List<CombinedForSort> listCombined = new List<CombinedForSort>();

            switch (backgroundClearOld)
            {
                case BackgroundClearOldOption.DoNotClear:   // Do not delete any backgrounds from local DeviceId folder
                    iCutoffCount = int.MaxValue;            // Never cutoff any pictures on the list
                    break;
                case BackgroundClearOldOption.Keep5:        // Keep the 5 most recent pictures
                    iCutoffCount = 5;
                    break;
                case BackgroundClearOldOption.Keep10:       // Keep the 10 most recent pictures
                    iCutoffCount = 10;
                    break;
                case BackgroundClearOldOption.Keep20:       // Keep the 20 most recent pictures
                    iCutoffCount = 20;
                    break;
                case BackgroundClearOldOption.Keep40:       // Keep the 40 most recent pictures
                    iCutoffCount = 40;
                    break;
            }

            // Server entries whose file already exists locally are skipped here, because the same
            // picture is ranked once, as a local file, in the next loop.
            foreach (DownloadInfo downloadInfo in listDownloadInfo)
            {
                if (File.Exists(Path.Combine(App.BackgroundPicturePath, downloadInfo.Name)) == false)
                {
                    listCombined.Add(new CombinedForSort(downloadInfo));
                }
            }
            // A path that no longer exists, or that makes File.Exists throw, is silently left out
            // of the ranking.
            foreach (string sFile in listExistingPictures)
            {
                try
                {
                    if (File.Exists(sFile))
                    {
                        listCombined.Add(new CombinedForSort(sFile));
                    }
                }
                catch { }
            }

            // Sort from last to first
            listCombined.Sort((item1, item2) =>
            {
                if (item1.Modified > item2.Modified)
                {
                    return -1;
                }
                else if (item1.Modified < item2.Modified)
                {
                    return 1;
                }
                return 0;
            });

            // Everything at or after the cutoff index should be added to the remove list
            // Everything before the cutoff index will be compared to what's already downloaded
            //    and added to the appropriate list
            // Anything extra will not be downloaded because it was deleted by the user
            CombinedForSort currCombined = null;
            // For example, with Keep5, three new server pictures dated newest and four older local
            // files give seven ranked items: indexes 0 to 2 are downloaded, indexes 3 and 4 keep
            // two local files, and the local files at 5 and 6 are removed. Server entries ranked
            // at or past the cutoff are neither downloaded nor removed, and local files inside the
            // cutoff are left alone.
            for (int i = 0; i < listCombined.Count; i++)
            {
                currCombined = listCombined[i];
                if (i >= iCutoffCount)
                {
                    if (currCombined.Value is string)
                    {
                        listRemove.Add(currCombined.Value as string);
                    }
                }
                else
                {
                    if (currCombined.Value is DownloadInfo)
                    {
                        listDownload.Add(currCombined.Value as DownloadInfo);
                    }
                }
            }

            listToDownload = listDownload;
            listToRemove = listRemove;
        }

        /// <summary>
        /// Returns the clockwise rotation in degrees that the EXIF orientation tag records: 6 gives
        /// 90, 3 gives 180 and 8 gives 270. Any other tag value, a missing tag or missing metadata,
        /// a missing or empty file, or a decoding error gives 0.
        /// </summary>
        public static int GetOrientation(string sFile)
        {
            int iOrientation = 0;

            try
            {
                if (File.Exists(sFile) == false)
                {
                    Log.d(TAG, "GetOrientation(" + sFile + ") File does not exist");
                    return 0;
                }

                FileInfo fileInfo = new FileInfo(sFile);
                if (fileInfo.Length <= 0)
                {
                    Log.d(TAG, "GetOrientation(" + sFile + ") File is 0 size");
                    return 0;
                }

                using (FileStream stream = new FileStream(sFile, FileMode.Open, FileAccess.Read))
                {
                    BitmapFrame photoFrame = BitmapFrame.Create(stream);
                    BitmapMetadata metadata = photoFrame.Metadata as BitmapMetadata;

                    if (metadata != null)
                    {
                        object oOrientation = metadata.GetQuery("System.Photo.Orientation");
                        if (oOrientation != null)
                        {
                            // The unboxing cast expects the tag as a ushort; a value of any other
                            // type throws, and the catch below turns that into 0.
                            switch ((ushort)oOrientation)
                            {
                                case 6:
                                    iOrientation = 90;
                                    break;
                                case 3:
                                    iOrientation = 180;
                                    break;
                                case 8:
                                    iOrientation = 270;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.d(TAG, "GetOrientation(" + sFile + ")", exception);
            }

            return iOrientation;
        }

        /// <summary>
        /// One parsed row of the listing. Modified keeps DateTime.MinValue to mean that no valid
        /// time has been read yet.
        /// </summary>
        private class DownloadInfo
        {
            public string Name;
            public DateTime Modified = DateTime.MinValue;
            public long Size;

            public override string ToString()
            {
                return this.Name + " (" + this.Modified.ToString() + ") (" + this.Size.ToString() + " bytes)";
            }
        }

        /// <summary>
        /// One item in the combined ranking. Value holds either a DownloadInfo from the server
        /// listing or a local file path, and GetDownloadAndRemoveLists tells them apart by that
        /// type to pick the download or the remove list.
        /// </summary>
        private class CombinedForSort
        {
            public object Value;
            public DateTime Modified = DateTime.MinValue;

            public CombinedForSort(DownloadInfo downloadInfo)
            {
                this.Modified = downloadInfo.Modified;
                this.Value = downloadInfo;
            }

            public CombinedForSort(string sFile)
            {
                // Local files are ranked by their UTC last write time, which DownloadImage sets to
                // the listed time, so they compare directly with the UTC times parsed from the
                // listing.
                this.Modified = File.GetLastWriteTimeUtc(sFile);
                this.Value = sFile;
            }
        }
    }
}
