/*
 * A static front end over the program's COM automation; each operation looks up the running
 * application object afresh through App, so a closed program shows up as null. Launch starts the
 * program through the backend installation when that lookup fails, then has Events reconnect its
 * registered subscribers. Header fields go through DocFunctions by Record.Fields names, and line
 * items go through ItemFunctions by LineItem.Fields names. CurrentRecordData gathers both into the
 * dictionary that Record.CalculateTotal and Events read. Failures are logged and become false or
 * null results rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.VisualBasic;

using QuoteWerks;

namespace QuoteWerksHelper
{
    public static partial class Helper
    {
        private const string TAG = "QuoteWorksHelper.Helper";

        #region enum DocumentType

        /// <summary>
        /// NewDocument maps each member to the type name it passes to DocumentNew; a cast value
        /// outside these three maps to null.
        /// </summary>
        public enum DocumentType
        {
            Quote,
            Invoice,
            Order,
        }

        #endregion

        #region QuoteWerks.Application

        /// <summary>
        /// Not cached: every read repeats the lookup, which is why Launch reads it again after
        /// starting the program. Returns null when no running instance is found or the object does
        /// not implement the interface.
        /// </summary>
        public static QuoteWerks.Application App
        {
            get
            {
                QuoteWerks.Application App = null;
                try
                {
                    // With a null path, Visual Basic's GetObject asks for the already running
                    // instance registered under the class name rather than a file-backed object.
                    App = Interaction.GetObject(null, "QuoteWerks.Application") as QuoteWerks.Application;
                }
                catch
                {
                    // Without COM the null path always fails; the program's class then refuses
                    // creation unless it is running.
                    if (NoCom)
                        try { App = Interaction.GetObject("", "QuoteWerks.Application") as QuoteWerks.Application; } catch { }
                }
                return App;
            }
        }

        public static bool IsRunning
        {
            get
            {
                // Answers through the backend installation, without attaching to the application
                // object. With no installation object it reports false.
                QuoteWerksBackend.Installation Install = Helper.Install;
                if (Install != null)
                    return Install.Application.IsRunning;
                return false;
            }
        }

        public static bool IsInstalled
        {
            get
            {
                try
                {
                    // With throwOnError set to true, a missing ProgID throws instead of returning
                    // null, so the catch below handles the unregistered case.
                    if (Type.GetTypeFromProgID("QuoteWerksBackend.Installations", true) != null)
                        return true;
                }
                catch
                {
                    // Without COM the ProgID is looked up by creating the class that has it.
                    if (NoCom)
                        try { return Interaction.CreateObject("QuoteWerksBackend.Installations") != null; } catch { }
                }
                return false;
            }
        }

        public static string LogPath
        {
            get { return Log.LogPath; }
            set { Log.LogPath = value; }
        }

        public static bool LogEnabled
        {
            get { return Log.Enabled; }
            set { Log.Enabled = value; }
        }

        /// <summary>
        /// Starts the program only when App finds no running instance, handing the optional
        /// credentials to the backend's start call. Success means App can be obtained afterwards;
        /// the result of start is not consulted. On success, Events.RegisterPending reconnects
        /// subscribers, first dropping their links to the old instance when this call did the
        /// starting. Any exception, including one from a missing installation object, is logged and
        /// yields false.
        /// </summary>
        public static bool Launch(string sUsername = null, string sPassword = null, short iTimeoutSeconds = 0)
        {
            bool bSuccess = false;

            try
            {
                QuoteWerks.Application App = Helper.App;
                bool bStarted = (App == null);

                if (bStarted)
                {
                    Log.Debug(TAG, "Launch() Launching QuoteWerks");

                    QuoteWerksBackend.Installation Install = Helper.Install;

                    // A timeout of zero or less is left out of the call altogether rather than
                    // passed as a value, and the count start may write back is not used.
                    if (iTimeoutSeconds > 0)
                    {
                        Install.Application.start(sUsername, sPassword, ref iTimeoutSeconds);
                    }
                    else
                    {
                        Install.Application.start(sUsername, sPassword);
                    }

                    // Looked up again because the earlier read was null; if the program has not
                    // registered itself yet this stays null and Launch returns false.
                    App = Helper.App;
                }
                else
                {
                    Log.Debug(TAG, "Launch() QuoteWerks already running");
                }

                bSuccess = (App != null);
                if (bSuccess)
                    Events.RegisterPending(bStarted);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, "Launch()", ex);
            }

            return bSuccess;
        }

        #endregion 

        #region Utility methods

        /// <summary>
        /// Creates a document of the given type, saves it at once so the program assigns a DocNo,
        /// and returns that number through sDocNo, launching the program if needed. Only DocName
        /// from dataInitial is set before the first save. Once a DocNo exists, the whole dictionary
        /// is written through UpdateCurrentRecord, whose result is ignored. For example, {DocName:
        /// "Spring bid", BillToCity: "Leeds"} names the saved document, then both fields are
        /// written.
        /// </summary>
        public static bool NewDocument(DocumentType documentType, out string sDocNo, Dictionary<string, object> dataInitial = null)
        {
            bool bSuccess = false;
            // Starts empty, so any failure before the DocNo is read hands back an empty string.
            sDocNo = "";

            try
            {
                Log.Debug(TAG, "NewDocument(" + documentType.ToString() + ")");

                QuoteWerks.Application App = Helper.App;

                if (App == null)
                {
                    // This will launch QuoteWerks if it isn't running
                    if (Helper.Launch())
                        App = Helper.App;
                }

                if (App != null)
                {
                    string sDocType = null;
                    switch (documentType)
                    {
                        case DocumentType.Invoice: sDocType = "Invoice"; break;
                        case DocumentType.Quote: sDocType = "Quote"; break;
                        case DocumentType.Order: sDocType = "Order"; break;
                    }

                    short iDocID = App.DocFunctions.DocumentNew(sDocType);
                    // -1 is the only DocumentNew result treated as failure here; the early return
                    // skips the closing debug line and leaves sDocNo empty.
                    if (iDocID == -1)
                    {
                        Log.Debug(TAG, "NewDocument() failed");
                        return false;
                    }

                    // Initialize document with any data
                    if (dataInitial != null && dataInitial.ContainsKey(Record.Fields.DocName))
                    {
                        App.DocFunctions.SetDocumentHeaderValue(Record.Fields.DocName, dataInitial[Record.Fields.DocName] as string);
                    }
                    
                    // Auto save the new document so we get a DocNo
                    if (string.IsNullOrWhiteSpace(App.DoAction("CallMenuFileSave")))
                    {
                        sDocNo = App.DocFunctions.GetDocumentHeaderValue(Record.Fields.DocNo);

                        // A blank DocNo after the save counts as failure and skips the full write
                        // of dataInitial.
                        if (!string.IsNullOrWhiteSpace(sDocNo))
                        {
                            if (dataInitial != null)
                                UpdateCurrentRecord(dataInitial);

                            bSuccess = true;
                        }
                    }

                    Log.Debug(TAG, "NewDocument() returning DocID: " + sDocNo);
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, "NewDocument()", ex);
            }

            return bSuccess;
        }

        /// <summary>
        /// Opens the document whose DocNo header field equals sDocNo, launching the program first
        /// if needed. Any non-negative DocumentOpen result, zero included, counts as success; a
        /// negative result or an exception gives false.
        /// </summary>
        public static bool OpenDocument(string sDocNo)
        {
            bool bSuccess = false;

            try
            {
                Log.Debug(TAG, "OpenDocument(" + sDocNo + ")");

                QuoteWerks.Application App = Helper.App;

                if (App == null)
                {
                    // This will launch QuoteWerks if it isn't running
                    if (Helper.Launch())
                        App = Helper.App;
                }

                if (App != null)
                {
                    // Load db information intoQuoteWerks
                    short iResult = App.DocFunctions.DocumentOpen(Record.Fields.DocNo, sDocNo);
                    if (iResult >= 0)
                    {
                        bSuccess = true;
                        Log.Debug(TAG, "OpenDocument() succeeded");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, "OpenDocument()", ex);
            }

            return bSuccess;
        }

        /// <summary>
        /// Logs the current header as two tab-separated rows: field names in
        /// Record.Fields.ALL_FIELDS order, then their values. With no DocNo the logged body is
        /// empty yet the method returns true; only a missing program or an exception gives false.
        /// </summary>
        public static bool LogCurrentRecord()
        {
            bool bSuccess = false;

            try
            {
                QuoteWerks.Application App = Helper.App;

                if (App == null)
                    return false;

                if (App != null)
                {
                    string sDocNo = App.DocFunctions.GetDocumentHeaderValue(Record.Fields.DocNo);

                    System.Text.StringBuilder sb = new System.Text.StringBuilder();

                    if (!string.IsNullOrWhiteSpace(sDocNo))
                    {
                        foreach (string sField in Record.Fields.ALL_FIELDS)
                        {
                            if (sb.Length > 0)
                                sb.Append("\t");

                            sb.Append(sField);
                        }
                        sb.Append("\r\n");

                        bool bFirst = true;
                        foreach (string sField in Record.Fields.ALL_FIELDS)
                        {
                            if (bFirst)
                                bFirst = false;
                            else
                                sb.Append("\t");

                            string sValue = App.DocFunctions.GetDocumentHeaderValue(sField);
                            if (sValue != null)
                            {
                                // Line breaks are folded in this order so a CRLF pair becomes one
                                // marker: "a\r\nb\rc" becomes "a\nb\nc" and then
                                // "a<CRLF>b<CRLF>c". Tabs are escaped so a value cannot split the
                                // columns.
                                sValue = sValue.Replace("\r\n", "\n");
                                sValue = sValue.Replace("\r", "\n");
                                sValue = sValue.Replace("\n", "<CRLF>");
                                sValue = sValue.Replace("\t", "<tab>");
                            }

                            sb.Append(sValue);
                        }
                    }

                    Log.Debug(TAG, "LogCurrentRecord()\r\n" + sb.ToString());
                    bSuccess = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, "LogCurrentRecord()", ex);
            }

            return bSuccess;
        }

        /// <summary>
        /// Returns the current document's DocNo header value as the program gives it, or null when
        /// the program is not running or the read throws.
        /// </summary>
        public static string CurrentDocNo
        {
            get
            {
                string sDocNo = null;
                try
                {
                    QuoteWerks.Application App = Helper.App;

                    if (App == null)
                        return null;

                    if (App != null)
                        sDocNo = App.DocFunctions.GetDocumentHeaderValue(Record.Fields.DocNo);
                }
                catch (Exception ex)
                {
                    Log.Error(TAG, "CurrentDocNo [get]", ex);
                }
                return sDocNo;
            }
        }

        /// <summary>
        /// Snapshots the current document: one entry per Record.Fields.ALL_FIELDS name, plus
        /// LineItems holding one dictionary per line keyed by LineItem.Fields. Null when the
        /// program is not running, the DocNo is blank, or the DocNo read throws. A header read that
        /// throws returns the partly filled dictionary without LineItems. A line item field that
        /// cannot be read is only logged and left out of that line.
        /// </summary>
        public static Dictionary<string, object> CurrentRecordData
        {
            get
            {
                Dictionary<string, object> ret = null;
                try
                {
                    QuoteWerks.Application App = Helper.App;

                    if (App == null)
                        return null;

                    if (App != null)
                    {
                        string sDocNo = App.DocFunctions.GetDocumentHeaderValue(Record.Fields.DocNo);
                        if (!string.IsNullOrWhiteSpace(sDocNo))
                        {
                            ret = new Dictionary<string, object>();

                            // Main record fields
                            foreach (string sField in Record.Fields.ALL_FIELDS)
                            {
                                ret[sField] = App.DocFunctions.GetDocumentHeaderValue(sField);
                            }

                            // Line items
                            short iCount = App.ItemFunctions.LineItemCount;
                            short i = 0;

                            List<Dictionary<string, object>> lineItems = new List<Dictionary<string, object>>();

                            // Indexes run from 0 to LineItemCount minus one; a count of zero or
                            // less gives an empty list, not a missing entry.
                            for (i = 0; i < iCount; i++)
                            {
                                Dictionary<string, object> fields = new Dictionary<string, object>();

                                foreach (string sField in LineItem.Fields.ALL_FIELDS)
                                {
                                    try
                                    {
                                        // One failed read loses only this key;
                                        // Record.CalculateTotal copes with missing keys through
                                        // TryGetValue.
                                        fields[sField] = App.ItemFunctions.LineItemGetValue(i, sField);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error(TAG, "CurrentRecordData [get] Unable to read field: " + sField, ex);
                                    }
                                }

                                lineItems.Add(fields);
                            }

                            ret[Record.Fields.LineItems] = lineItems;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(TAG, "CurrentRecordData [get]", ex);
                }
                return ret;
            }
        }

        /// <summary>
        /// Writes each key of values as a header field of the current document, which must have a
        /// non-blank DocNo or nothing is written and the result is false. An empty dictionary
        /// writes nothing yet returns true; a null one throws inside the try and returns false.
        /// </summary>
        public static bool UpdateCurrentRecord(Dictionary<string, object> values)
        {
            bool bSuccess = false;

            try
            {
                QuoteWerks.Application App = Helper.App;

                if (App == null)
                    return false;

                if (App != null)
                {
                    string sDocNo = App.DocFunctions.GetDocumentHeaderValue(Record.Fields.DocNo);
                    if (!string.IsNullOrWhiteSpace(sDocNo))
                    {
                        int count = values.Count;
                        int iFieldNumber = 0;

                        foreach (string sField in values.Keys)
                        {
                            iFieldNumber++;

                            // The third argument is true only for the last key: three keys pass
                            // false, false, true, and a single key passes true.
                            App.DocFunctions.SetDocumentHeaderValue(sField, values[sField], (iFieldNumber >= count));
                        }
                        bSuccess = true;
                    }
                }

                Log.Debug(TAG, "UpdateCurrentRecord()");
            }
            catch (Exception ex)
            {
                Log.Error(TAG, "UpdateCurrentRecord()", ex);
            }

            return bSuccess;
        }

        /// <summary>
        /// Calls BringToFocus on the running program. It never launches the program and returns
        /// false when none is running.
        /// </summary>
        public static bool Focus()
        {
            bool bSuccess = false;

            try
            {
                Log.Debug(TAG, "Focus()");

                QuoteWerks.Application App = Helper.App;

                if (App == null)
                    return false;

                if (App != null)
                {
                    App.BringToFocus();
                    bSuccess = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, "Focus()", ex);
            }

            return bSuccess;
        }

        #endregion
    }
}
