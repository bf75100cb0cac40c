using System;
using System.Collections.Generic;

namespace QuoteWerksHelper
{
    /// <summary>
    /// Wraps the product's after-open and after-save notifications and re-raises them with the
    /// current document number and a snapshot of its header fields and line items.
    /// </summary>
    public class Events
    {
        private const string TAG = "Events";

        #region members

        private QuoteWerks.Application App;

        /// <summary>
        /// Registered instances; Helper.Launch connects those registered while the program was not
        /// running, and all of them again when it starts the program anew.
        /// </summary>
        private static readonly List<Events> Registered = new List<Events>();

        #endregion

        #region Register

        /// <summary>
        /// Connects the program's AfterSaveDocument and AfterOpenDocument events to this instance.
        /// When the program is not running, the instance waits until Helper.Launch starts it.
        /// </summary>
        public void RegisterForEvents()
        {
            lock (Registered)
            {
                if (!Registered.Contains(this))
                    Registered.Add(this);

                if (App != null)
                    return;

                App = Helper.App;
                if (App != null)
                {
                    App.AfterSaveDocument += App_AfterSaveDocument;
                    App.AfterOpenDocument += App_AfterOpenDocument;
                }
            }
        }

        public void UnregisterForEvents()
        {
            lock (Registered)
            {
                Registered.Remove(this);
                if (App != null)
                {
                    App.AfterSaveDocument -= App_AfterSaveDocument;
                    App.AfterOpenDocument -= App_AfterOpenDocument;
                    App = null;
                }
            }
        }

        /// <summary>
        /// bStarted: the program was just started, so the connections to a closed one are dropped.
        /// </summary>
        internal static void RegisterPending(bool bStarted)
        {
            lock (Registered)
            {
                foreach (Events events in Registered.ToArray())
                {
                    if (bStarted)
                        events.App = null;
                    events.RegisterForEvents();
                }
            }
        }

        #endregion

        #region Custom Events

        #region DocumentSaved

        public class DocumentSavedArgs
        {
            public string DocNo;
            public Dictionary<string, object> Data;

            public DocumentSavedArgs(string sDocNo, Dictionary<string, object> data)
            {
                DocNo = sDocNo;
                Data = data;
            }
        }

        public delegate void DocumentSavedHandler(object source, DocumentSavedArgs e);

        public event DocumentSavedHandler DocumentSaved;

        /// <summary>
        /// Runs on a product callback, so any exception is logged here rather than thrown back into
        /// the product.
        /// </summary>
        private void App_AfterSaveDocument(short iResult)
        {
            // Only a result of zero raises DocumentSaved; failed saves are dropped silently.
            if (iResult == 0) // Zero indicates a successful save, any other value is an error
            {
                try
                {
                    if (DocumentSaved != null)
                    {
                        string sDocNo = null;

                        // The snapshot is read again after the save, so it holds the values as
                        // stored, and it is null when no document has a DocNo.
                        Dictionary<string, object> data = Helper.CurrentRecordData;
                        if (data != null && data.ContainsKey(Record.Fields.DocNo))
                            sDocNo = data[Record.Fields.DocNo] as string;

                        // DocNo stays null when the snapshot is null or its DocNo value is not a
                        // string; handlers must accept a null DocNo.
                        DocumentSaved(this, new DocumentSavedArgs(sDocNo, data));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(TAG, "App_AfterSaveDocument()", ex);
                }
            }
        }

        #endregion

        #region DocumentOpened

        /// <summary>
        /// Uses the same handler and argument types as DocumentSaved, so one handler method can
        /// serve both events.
        /// </summary>
        public event DocumentSavedHandler DocumentOpened;

        /// <summary>
        /// Unlike the save handler there is no try/catch here, so an exception from a handler or
        /// from the snapshot read goes back to the caller of this callback.
        /// </summary>
        private void App_AfterOpenDocument()
        {
            if (DocumentOpened != null)
            {
                string sDocNo = null;

                Dictionary<string, object> data = Helper.CurrentRecordData;
                if (data != null && data.ContainsKey(Record.Fields.DocNo))
                    sDocNo = data[Record.Fields.DocNo] as string;

                DocumentOpened(this, new DocumentSavedArgs(sDocNo, data));
            }
        }

        #endregion

        #endregion

    }
}
