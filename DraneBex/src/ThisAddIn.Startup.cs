using System;
using System.Collections.Generic;
using System.Windows.Threading;
using DraneBex.Helpers;
using Microsoft.Office.Tools;
using OutlookInt = Microsoft.Office.Interop.Outlook;

namespace DraneBex
{
    /// <summary>
    /// The rest of the add-in: its state, the start that the Startup event begins, and the
    /// selection tracking that raises CurrentItemChanged.
    /// </summary>
    public sealed partial class ThisAddIn
    {
        private const string TAG = "ThisAddIn";

        /// <summary>
        /// Name the program's library is started under (QuaviRex.App.LibraryName).
        /// </summary>
        private const string LibraryName = "OutlookAddin";

        /// <summary>
        /// Milliseconds the add-in waits after Startup before it starts the program's library, so
        /// the mail program finishes opening first.
        /// </summary>
        private const double StartupDelay = 1000;

        public SettingsInfo DPCSettings = null;

        /// <summary>
        /// Contact pane (docked right), the floating pane with the program's pages, and the
        /// calendar pane (docked right), each with its host control.
        /// </summary>
        public CustomTaskPane WPFHostPaneContact = null;
        public CustomTaskPane WPFHostPane = null;
        public CustomTaskPane WPFHostPaneCalendar = null;
        public WPFHostControl WPFHostControlContact = null;
        public WPFHostControl WPFHostControl = null;
        public WPFHostControl WPFHostControlCalendar = null;

        private System.Timers.Timer StartupTimer = null;
        private Dispatcher UIDispatcher = null;
        private Dictionary<string, string> _AccountRecipientIDToEmail = null;

        // Kept so the mail program's event sources stay alive while the add-in listens to them.
        private OutlookInt.Explorer SelectionExplorer = null;
        private OutlookInt.Inspectors Inspectors = null;

        /// <summary>
        /// Entry ID of the item CurrentItemChanged was last raised for; null after
        /// ResetSelectionChange, so the next selection change is raised even for the same item.
        /// </summary>
        private string LastSelectionID = null;

        /// <summary>
        /// Runs on the mail program's UI thread. The assembly resolver goes first, before any
        /// method that needs the program's library is compiled; the library itself is started
        /// from StartupTimer_Elapsed.
        /// </summary>
        private void BeginStartup()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            UIDispatcher = Dispatcher.CurrentDispatcher;

            App.Initialize();
            Log.d(TAG, "BeginStartup()");
            InitializeProduct();

            Inspectors = Application.Inspectors;
            Inspectors.NewInspector += Inspectors_NewInspector;
            SelectionExplorer = Application.ActiveExplorer();
            if (SelectionExplorer != null)
            {
                SelectionExplorer.SelectionChange += Explorer_SelectionChange;
                SelectionExplorer.FolderSwitch += Explorer_FolderSwitch;
            }

            StartupTimer = new System.Timers.Timer(StartupDelay);
            StartupTimer.Elapsed += StartupTimer_Elapsed;
            StartupTimer.Start();
        }

        /// <summary>
        /// Called from the timer's thread: the library and the panes are made on the UI thread.
        /// </summary>
        private void InitializeAddin()
        {
            Log.d(TAG, "InitializeAddin()");
            UIDispatcher.BeginInvoke(new Action(InitializeLibraryAndWaitForStartup));
        }

        /// <summary>
        /// After an action of the add-in, the next selection change reloads the panes even when
        /// the same item stays selected.
        /// </summary>
        public void ResetSelectionChange()
        {
            LastSelectionID = null;
        }

        /// <summary>
        /// Tells the panes to load the selected item again.
        /// </summary>
        internal void OnCurrentItemChanged()
        {
            LastSelectionID = GetEntryID(CurrentItem);
            CurrentItemChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Explorer_SelectionChange()
        {
            string sEntryID = GetEntryID(CurrentItem);
            if (sEntryID != null && sEntryID == LastSelectionID)
                return;
            Log.d(TAG, "Explorer_SelectionChange() " + sEntryID);
            OnCurrentItemChanged();
        }

        private void Explorer_FolderSwitch()
        {
            ShowPaneForCurrentType();
        }

        private static string GetEntryID(object item)
        {
            if (item is OutlookInt.MailItem)
                return (item as OutlookInt.MailItem).EntryID;
            if (item is OutlookInt.ContactItem)
                return (item as OutlookInt.ContactItem).EntryID;
            if (item is OutlookInt.MeetingItem)
                return (item as OutlookInt.MeetingItem).EntryID;
            return null;
        }
    }
}
