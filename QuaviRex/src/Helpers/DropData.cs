using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Text and entry IDs read from a drag-and-drop data object.
    /// </summary>
    public class DropData
    {
        const string TAG = "DropData";

        public string EntryID = null;
        public string Data = null;
        public List<string> EntryIDs = new List<string>();

        public DropData()
        {

        }

        public DropData(IDataObject data)
        {
            if(data != null)
            {
                LogData(data);
                Data = data.GetData(DataFormats.UnicodeText) as string;
                // The CSV format is tried first, then the "Csv" name; only a MemoryStream result
                // is decoded, as UTF-16 text.
                object objEntryID = data.GetData(DataFormats.CommaSeparatedValue);
                if (!(objEntryID is MemoryStream))
                {
                    objEntryID = data.GetData("Csv"); // this can be multiple entryIDs comma separated
                }
                if (objEntryID is MemoryStream)
                {
                    byte[] temp = (objEntryID as MemoryStream).ToArray();
                    if (temp != null)
                    {
                        EntryID = Encoding.Unicode.GetString(temp).Trim();

                        // trim off trailing 0's
                        while(EntryID.EndsWith("\0"))
                        {
                            EntryID = EntryID.Substring(0,EntryID.Length-1);
                        }
                    }
                    // A comma-separated list fills EntryIDs and EntryID keeps the first item;
                    // otherwise EntryIDs holds the single value.
                    if (EntryID != null && EntryID.IndexOf(",") >= 0)
                    {
                        EntryIDs.AddRange(EntryID.Split(','));
                        EntryID = EntryIDs[0];
                    }
                    else
                    {
                        EntryIDs.Add(EntryID);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a WinForms drop (the add-in's WinForms pane) the same way: its formats are copied
        /// into a WPF data object first; a format that can't be read is left out.
        /// </summary>
        public DropData(System.Windows.Forms.IDataObject data) : this(ToDataObject(data))
        {
        }

        private static IDataObject ToDataObject(System.Windows.Forms.IDataObject data)
        {
            if (data == null)
                return null;
            DataObject copy = new DataObject();
            foreach (string sFormat in data.GetFormats())
            {
                try
                {
                    copy.SetData(sFormat, data.GetData(sFormat));
                }
                catch (System.Exception)
                {
                }
            }
            return copy;
        }

        /// <summary>
        /// Logs each available format; a format whose data throws on read is logged as an exception
        /// and skipped.
        /// </summary>
        private void LogData(IDataObject data)
        {
            Log.d(TAG, "LogData()");
            string[] formats = data.GetFormats();
            foreach (string sFormat in formats)
            {
                try
                {
                    object obj = data.GetData(sFormat);
                    Log.d(TAG, "Data(" + sFormat + "): " + (obj == null ? "null" : obj.ToString()));
                }
                catch (System.Exception)
                {
                    Log.d(TAG, "Data(" + sFormat + "): <exception>");
                }
            }
        }
    }
}
