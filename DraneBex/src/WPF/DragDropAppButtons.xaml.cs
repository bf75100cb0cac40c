/*
 * Provides a row of WPF buttons that either open a record page or receive mail items dragged onto
 * them. The Boolean ShowX dependency properties are exposed to the control's own markup by setting
 * DataContext to the control. Each working click handler copies a preference into the shared
 * DPCHelper.UsePipes flag and then either shows a page inside the add-in or sends a pipe message.
 * Each working DragOver handler asks IsDragEnterValid whether the dragged text has tab-separated
 * header words. Each working Drop handler turns the data into a string with ToDPCData, sends it as
 * a pipe message and then calls ResetSelectionChange.
 */
using DraneBex.WPF;
using QuaviRex;
using QuaviRex.Helpers;
using QuaviRex.Pages;
using QuaviRex.Pages.DealPages;
using QuaviRex.Pages.MemoPages;
using QuaviRex.Pages.EventPages;
using QuaviRex.Pages.HistoryPages;
using QuaviRex.Pages.TaskPages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DraneBex.WPF
{
    /// <summary>
    /// Interaction logic for DragDropAppButtons.xaml
    /// </summary>
    public partial class DragDropAppButtons : UserControl
    {
        #region Properties (public)

        /// <summary>
        /// Calendar, Tasks, Memos, Histories and Label default to true. Goals, Priorities, Planning
        /// and Deals default to false, so a host must set those explicitly to get true.
        /// </summary>
        public static readonly DependencyProperty ShowCalendarProperty =
                DependencyProperty.Register("ShowCalendar", typeof(bool), typeof(DragDropAppButtons),
                new PropertyMetadata(true));
        /// <summary>
        /// WPF bindings, styles and XAML setters call SetValue on ShowCalendarProperty directly and
        /// skip this wrapper, so logic added to the accessors would not run for them; the same
        /// holds for every ShowX wrapper here.
        /// </summary>
        public bool ShowCalendar
        {
            get { return (bool)GetValue(ShowCalendarProperty); }
            set { SetValue(ShowCalendarProperty, value); }
        }
        public static readonly DependencyProperty ShowTasksProperty =
                DependencyProperty.Register("ShowTasks", typeof(bool), typeof(DragDropAppButtons),
                new PropertyMetadata(true));
        public bool ShowTasks
        {
            get { return (bool)GetValue(ShowTasksProperty); }
            set { SetValue(ShowTasksProperty, value); }
        }
        public static readonly DependencyProperty ShowMemosProperty =
                DependencyProperty.Register("ShowMemos", typeof(bool), typeof(DragDropAppButtons),
                new PropertyMetadata(true));
        public bool ShowMemos
        {
            get { return (bool)GetValue(ShowMemosProperty); }
            set { SetValue(ShowMemosProperty, value); }
        }
        public static readonly DependencyProperty ShowHistoriesProperty =
                DependencyProperty.Register("ShowHistories", typeof(bool), typeof(DragDropAppButtons),
                new PropertyMetadata(true));
        public bool ShowHistories
        {
            get { return (bool)GetValue(ShowHistoriesProperty); }
            set { SetValue(ShowHistoriesProperty, value); }
        }
        public static readonly DependencyProperty ShowGoalsProperty =
                DependencyProperty.Register("ShowGoals", typeof(bool), typeof(DragDropAppButtons),
                new PropertyMetadata(false));
        public bool ShowGoals
        {
            get { return (bool)GetValue(ShowGoalsProperty); }
            set { SetValue(ShowGoalsProperty, value); }
        }
        public static readonly DependencyProperty ShowPrioritiesProperty =
                DependencyProperty.Register("ShowPriorities", typeof(bool), typeof(DragDropAppButtons),
                new PropertyMetadata(false));
        public bool ShowPriorities
        {
            get { return (bool)GetValue(ShowPrioritiesProperty); }
            set { SetValue(ShowPrioritiesProperty, value); }
        }
        public static readonly DependencyProperty ShowPlanningProperty =
                DependencyProperty.Register("ShowPlanning", typeof(bool), typeof(DragDropAppButtons),
                new PropertyMetadata(false));
        public bool ShowPlanning
        {
            get { return (bool)GetValue(ShowPlanningProperty); }
            set { SetValue(ShowPlanningProperty, value); }
        }
        public static readonly DependencyProperty ShowDealsProperty =
                DependencyProperty.Register("ShowDeals", typeof(bool), typeof(DragDropAppButtons),
                new PropertyMetadata(false));
        public bool ShowDeals
        {
            get { return (bool)GetValue(ShowDealsProperty); }
            set { SetValue(ShowDealsProperty, value); }
        }
        public static readonly DependencyProperty ShowLabelProperty =
                DependencyProperty.Register("ShowLabel", typeof(bool), typeof(DragDropAppButtons),
                new PropertyMetadata(true));
        public bool ShowLabel
        {
            get { return (bool)GetValue(ShowLabelProperty); }
            set { SetValue(ShowLabelProperty, value); }
        }

        #endregion Properties (public)

        #region Members (private)

        /// <summary>
        /// Tag passed to every Log.d and Log.e call so this control's entries can be told apart.
        /// </summary>
        private const string TAG = "DragDropAppButtons";
        /// <summary>
        /// Both lists stay null until the first HasTabHeaderTo or HasTabHeaderFrom call with
        /// non-null text fills them. Each instance builds its own copy.
        /// </summary>
        private List<string> ListHeaderTo;
        private List<string> ListHeaderFrom;

        #endregion Members (private)

        #region Methods (public)

        public DragDropAppButtons()
        {
            InitializeComponent();
            // With the control as its own DataContext, bindings with no explicit source resolve
            // against the ShowX properties above. Replacing DataContext from outside would cut
            // those bindings off.
            DataContext = this;
        }

        #endregion Methods (public)

        #region Methods (private)

        /// <summary>
        /// Returns the same global add-in instance that the click handlers reach through
        /// Globals.ThisAddIn.
        /// </summary>
        private ThisAddIn AddIn
        {
            get { return Globals.ThisAddIn; }
        }
        /// <summary>
        /// Starting from None means a rejected drag shows the no-drop cursor. Copy is offered only
        /// when IsDragEnterValid accepts the data, and that check requires the source to allow
        /// Copy.
        /// </summary>
        private void ButtonCalendar_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (IsDragEnterValid(e))
            {
                e.Effects = DragDropEffects.Copy; 
            }
            // Marking the event handled stops routing, so an ancestor's DragOver cannot override
            // the effect chosen here.
            e.Handled = true;
        }
        /// <summary>
        /// The drop does not read the pipe preference; it always sends over the pipe. Any
        /// exception, whether from conversion or from sending, is logged and swallowed, so a failed
        /// drop leaves no trace in the UI.
        /// </summary>
        private void ButtonCalendar_Drop(object sender, DragEventArgs e)
        {
            try
            {
                Log.d(TAG, "ButtonCalendar_Drop()");
                ContactInfoControlWPF.DropDataRecordType recordType = ContactInfoControlWPF.DropDataRecordType.Unknown;
                // recordType starts as Unknown and is filled in by ThisAddIn.ToDPCData through the
                // out parameter.
                string sEmailToEvent = ToDPCData(new DropData(e.Data), out recordType);
                DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.EmailToEvent, sEmailToEvent);
                // This only runs after SendPipeMessage returns; if the send throws, the reset is
                // skipped.
                AddIn.ResetSelectionChange();
            }
            catch (Exception exp)
            {
                Log.e(TAG, "ButtonCalendar_Drop()", exp);
            }
        }
        /// <summary>
        /// The preference is re-read on every click, so a change takes effect on the next click
        /// without a restart. Because UsePipes is shared DPCHelper state, this also changes how
        /// later DPCHelper calls behave.
        /// </summary>
        private void ButtonCalendar_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonCalendar_Click()");
            DPCHelper.UsePipes = QuaviRex.App.Prefs.General.OutlookAddinUseDPCAppForPopups;
            if (!DPCHelper.UsePipes)
            {
                // The week page gets one named parameter, "dayWeekMode", with the long value 1.
                PageParameters pageParams = new PageParameters("dayWeekMode", 1L);
                Uri targetUri = EventDayWeekPage.NAVIGATE_URI_WEEK;
                // This in-process branch sits outside the try, so an exception from ShowDPCPage
                // escapes this handler.
                Globals.ThisAddIn.ShowDPCPage(targetUri, pageParams);
                return;
            }
            try
            {
                // A click sends no payload, unlike the drop handlers.
                DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.Event, null);
                AddIn.ResetSelectionChange();
            }
            catch (Exception exp)
            {
                Log.e(TAG, "ButtonCalendar_Click()", exp);
            }
        }
        private void ButtonTask_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (IsDragEnterValid(e))
            {
                e.Effects = DragDropEffects.Copy;
            }
            e.Handled = true;
        }
        /// <summary>
        /// Same flow as ButtonCalendar_Drop, but sends the EmailToTask message.
        /// </summary>
        private void ButtonTask_Drop(object sender, DragEventArgs e)
        {
            try
            {
                Log.d(TAG, "ButtonTask_Drop()");
                ContactInfoControlWPF.DropDataRecordType recordType = ContactInfoControlWPF.DropDataRecordType.Unknown;
                string sEmailToTask = ToDPCData(new DropData(e.Data), out recordType);
                DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.EmailToTask, sEmailToTask);
                AddIn.ResetSelectionChange();
            }
            catch (Exception exp)
            {
                Log.e(TAG, "ButtonTask_Drop()", exp);
            }
        }
        /// <summary>
        /// Same two-branch flow as ButtonCalendar_Click, with TaskListPage and empty parameters, or
        /// the Task pipe message.
        /// </summary>
        private void ButtonTask_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonTask_Click()");
            DPCHelper.UsePipes = QuaviRex.App.Prefs.General.OutlookAddinUseDPCAppForPopups;
            if (!DPCHelper.UsePipes)
            {
                PageParameters pageParams = new PageParameters();
                Uri targetUri = TaskListPage.NAVIGATE_URI;
                Globals.ThisAddIn.ShowDPCPage(targetUri, pageParams);
                return;
            }
            try
            {
                DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.Task, null);
                AddIn.ResetSelectionChange();
            }
            catch (Exception exp)
            {
                Log.e(TAG, "ButtonTask_Click()", exp);
            }
        }
        private void ButtonMemo_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (IsDragEnterValid(e))
            {
                e.Effects = DragDropEffects.Copy;
            }
            e.Handled = true;
        }
        /// <summary>
        /// Same flow as ButtonCalendar_Drop, sending EmailToMemo.
        /// </summary>
        private void ButtonMemo_Drop(object sender, DragEventArgs e)
        {
            try
            {
                Log.d(TAG, "ButtonMemo_Drop()");
                ContactInfoControlWPF.DropDataRecordType recordType = ContactInfoControlWPF.DropDataRecordType.Unknown;
                string sEmailToMemo = ToDPCData(new DropData(e.Data), out recordType);
                DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.EmailToMemo, sEmailToMemo);
                AddIn.ResetSelectionChange();
            }
            catch (Exception exp)
            {
                Log.e(TAG, "ButtonMemo_Drop()", exp);
            }
        }
        private void ButtonMemo_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonMemo_Click()");
            DPCHelper.UsePipes = QuaviRex.App.Prefs.General.OutlookAddinUseDPCAppForPopups;
            if (!DPCHelper.UsePipes)
            {
                PageParameters pageParams = new PageParameters();
                Uri targetUri = MemoListPage.NAVIGATE_URI;
                Globals.ThisAddIn.ShowDPCPage(targetUri, pageParams);
                return;
            }
            try
            {
                DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.Memo, null);
                AddIn.ResetSelectionChange();
            }
            catch (Exception exp)
            {
                Log.e(TAG, "ButtonMemo_Click()", exp);
            }
        }
        private void ButtonHistory_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (IsDragEnterValid(e))
            {
                e.Effects = DragDropEffects.Copy;
            }
            e.Handled = true;
        }
        /// <summary>
        /// Same flow as ButtonCalendar_Drop, sending EmailToHistory.
        /// </summary>
        private void ButtonHistory_Drop(object sender, DragEventArgs e)
        {
            try
            {
                Log.d(TAG, "ButtonHistory_Drop()");
                ContactInfoControlWPF.DropDataRecordType recordType = ContactInfoControlWPF.DropDataRecordType.Unknown;
                string sEmailToHistory = ToDPCData(new DropData(e.Data), out recordType);
                DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.EmailToHistory, sEmailToHistory);
                AddIn.ResetSelectionChange();
            }
            catch (Exception exp)
            {
                Log.e(TAG, "ButtonHistory_Drop()", exp);
            }
        }
        private void ButtonHistory_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonHistory_Click()");
            DPCHelper.UsePipes = QuaviRex.App.Prefs.General.OutlookAddinUseDPCAppForPopups;
            if (!DPCHelper.UsePipes)
            {
                PageParameters pageParams = new PageParameters();
                Uri targetUri = HistoryListPage.NAVIGATE_URI;
                Globals.ThisAddIn.ShowDPCPage(targetUri, pageParams);
                return;
            }
            try
            {
                DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.History, null);
                AddIn.ResetSelectionChange();
            }
            catch (Exception exp)
            {
                Log.e(TAG, "ButtonHistory_Click()", exp);
            }
        }
        /// <summary>
        /// When UsePipes is false, ShowDPCPage receives a null Uri. When it is true, the handler
        /// only logs and updates UsePipes; nothing is sent.
        /// </summary>
        private void ButtonPlanning_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonPlanning_Click()");
            DPCHelper.UsePipes = QuaviRex.App.Prefs.General.OutlookAddinUseDPCAppForPopups;
            if (!DPCHelper.UsePipes)
            {
                Uri targetUri = null;
                PageParameters pageParams = new PageParameters();
                Globals.ThisAddIn.ShowDPCPage(targetUri, pageParams);
                return;
            }
        }
        private void ButtonPlanning_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (IsDragEnterValid(e))
            {
                e.Effects = DragDropEffects.Copy;
            }
            e.Handled = true;
        }
        /// <summary>
        /// Sends the same EmailToEvent message as ButtonCalendar_Drop, so the receiver sees no
        /// difference between the two buttons.
        /// </summary>
        private void ButtonPlanning_Drop(object sender, DragEventArgs e)
        {
            try
            {
                Log.d(TAG, "ButtonPlanning_Drop()");
                ContactInfoControlWPF.DropDataRecordType recordType = ContactInfoControlWPF.DropDataRecordType.Unknown;
                string sEmailToEvent = ToDPCData(new DropData(e.Data), out recordType);
                DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.EmailToEvent, sEmailToEvent);
                AddIn.ResetSelectionChange();
            }
            catch (Exception exp)
            {
                Log.e(TAG, "ButtonPlanning_Drop()", exp);
            }
        }
        /// <summary>
        /// Behaves like ButtonPlanning_Click: a null Uri in the in-process branch, and nothing
        /// beyond the flag update when pipes are enabled.
        /// </summary>
        private void ButtonGoals_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonGoals_Click()");
            DPCHelper.UsePipes = QuaviRex.App.Prefs.General.OutlookAddinUseDPCAppForPopups;
            if (!DPCHelper.UsePipes)
            {
                Uri targetUri = null;
                PageParameters pageParams = new PageParameters();
                Globals.ThisAddIn.ShowDPCPage(targetUri, pageParams);
                return;
            }
        }
        /// <summary>
        /// Neither Effects nor Handled is touched here, unlike the other DragOver handlers.
        /// </summary>
        private void ButtonGoals_DragOver(object sender, DragEventArgs e)
        {
        }
        /// <summary>
        /// Only logs; no data is read or sent.
        /// </summary>
        private void ButtonGoals_Drop(object sender, DragEventArgs e)
        {
            Log.d(TAG, "ButtonGoals_Drop()");
        }
        /// <summary>
        /// Thin instance wrapper over the static ThisAddIn.ToDPCData, so every Drop handler
        /// converts data the same way.
        /// </summary>
        private string ToDPCData(DropData data, out ContactInfoControlWPF.DropDataRecordType recordType)
        {
            return ThisAddIn.ToDPCData(data, out recordType);
        }
        /// <summary>
        /// Returns true only when the UnicodeText payload has a known header word and the source
        /// allows Copy. A missing text format yields null, which both header checks reject. Any
        /// exception gives false.
        /// </summary>
        private bool IsDragEnterValid(DragEventArgs e)
        {
            bool retVal = false;
            try
            {
                // Detect if data has "To" attribute in header; if so, this is from an Email; if not, ignore.
                string sData = e.Data.GetData(DataFormats.UnicodeText) as string;
                // The To and From checks are ORed, so which list a word sits in does not change
                // the result.
                if (HasTabHeaderTo(sData) || HasTabHeaderFrom(sData))
                {
                    if (e.AllowedEffects.HasFlag(DragDropEffects.Copy))
                    {
                        retVal = true;
                    }
                }
                // The formats and the raw text are logged on every DragOver, and DragOver fires
                // repeatedly while the pointer moves.
                string sFormats = Utility.ArrayToString<string>(e.Data.GetFormats(), ";");
                Log.d(TAG, "IsDragEnterValid() returning " + retVal + " [Formats=" + sFormats + "] [UnicodeText=" + sData + "]");
            }
            catch (Exception exp)
            {
                Log.e(TAG, "IsDragEnterValid()", exp);
            }
            return retVal;
        }
        /// <summary>
        /// A word counts only as a whole tab-delimited cell, either at the very start or between
        /// two tabs. Example: "Subject\tTo\tSent" matches on "\tTo\t", while "Total\t5" does not,
        /// because "To" is followed by "t" rather than a tab.
        /// </summary>
        private bool HasTabHeaderTo(string sData)
        {
            if (sData == null) return false;
            if (ListHeaderTo == null)
            {
                ListHeaderTo = new List<string>();
                ListHeaderTo.Add("To");
                ListHeaderTo.Add("An");
                ListHeaderTo.Add("De"); // French
                ListHeaderTo.Add("Van");
            }
            bool bRetVal = false;
            foreach (string headerTo in ListHeaderTo)
            {
                // InvariantCultureIgnoreCase lets "TO\t" and "to\t" match as well.
                if (sData.StartsWith(headerTo + "\t", StringComparison.InvariantCultureIgnoreCase)
                    || sData.IndexOf("\t" + headerTo + "\t", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    bRetVal = true;
                    break;
                }
            }
            return bRetVal;
        }
        /// <summary>
        /// Same matching rule as HasTabHeaderTo, applied to a separate word list built the same
        /// lazy way.
        /// </summary>
        private bool HasTabHeaderFrom(string sData)
        {
            if (sData == null) return false;
            if (ListHeaderFrom == null)
            {
                ListHeaderFrom = new List<string>();
                ListHeaderFrom.Add("From");
                ListHeaderFrom.Add("Von");
                ListHeaderFrom.Add("Para"); // Portuguese
                ListHeaderFrom.Add("À"); // French
                ListHeaderFrom.Add("Aan"); // Dutch
            }
            bool bRetVal = false;
            foreach (string headerFrom in ListHeaderFrom)
            {
                if (sData.StartsWith(headerFrom + "\t", StringComparison.InvariantCultureIgnoreCase)
                    || sData.IndexOf("\t" + headerFrom + "\t", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    bRetVal = true;
                    break;
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// The Priorities handlers only log or do nothing; clicks and drops cause no navigation or
        /// message.
        /// </summary>
        private void ButtonPriorities_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonPriorities_Click()");
        }

        private void ButtonPriorities_Drop(object sender, DragEventArgs e)
        {
            Log.d(TAG, "ButtonPriorities_Drop()");
        }

        private void ButtonPriorities_DragOver(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Same acceptance logic as ButtonCalendar_DragOver.
        /// </summary>
        private void ButtonDeals_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (IsDragEnterValid(e))
            {
                e.Effects = DragDropEffects.Copy;
            }
            e.Handled = true;
        }
        /// <summary>
        /// Same flow as ButtonCalendar_Drop, sending EmailToDeal.
        /// </summary>
        private void ButtonDeals_Drop(object sender, DragEventArgs e)
        {
            try
            {
                Log.d(TAG, "ButtonDeals_Drop()");
                ContactInfoControlWPF.DropDataRecordType recordType = ContactInfoControlWPF.DropDataRecordType.Unknown;
                string sEmailToDeal = ToDPCData(new DropData(e.Data), out recordType);
                DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.EmailToDeal, sEmailToDeal);
                AddIn.ResetSelectionChange();
            }
            catch (Exception exp)
            {
                Log.e(TAG, "ButtonDeals_Drop()", exp);
            }
        }
        /// <summary>
        /// Same two-branch flow as ButtonCalendar_Click, with DealListPage or the Deal pipe
        /// message.
        /// </summary>
        private void ButtonDeals_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonDeals_Click()");
            DPCHelper.UsePipes = QuaviRex.App.Prefs.General.OutlookAddinUseDPCAppForPopups;
            if (!DPCHelper.UsePipes)
            {
                PageParameters pageParams = new PageParameters();
                Uri targetUri = DealListPage.NAVIGATE_URI;
                Globals.ThisAddIn.ShowDPCPage(targetUri, pageParams);
                return;
            }
            try
            {
                DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.Deal, null);
                AddIn.ResetSelectionChange();
            }
            catch (Exception exp)
            {
                Log.e(TAG, "ButtonDeals_Click()", exp);
            }
        }
        #endregion Methods (private)
    }
}
