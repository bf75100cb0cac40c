/*
 * Runs the support and logging settings page. It emails support with the parts the user ticks, and
 * it reapplies logging when the LoggingUntil preference changes. On load it counts records off the
 * UI thread and shows one line per non-empty type. The preference handler is attached in the
 * constructor, detached on Unloaded, and reattached on each load so a page shown again keeps
 * listening.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using System.Collections.Generic;
using QuaviRex.Database;
using QuaviRex.Prefs;
using QuaviRex.Dialogs;
using QuaviRex.Controls;
using QuaviRex.Helpers;
using static QuaviRex.Helpers.SyncHelper;

namespace QuaviRex.Pages.SettingPages
{
	public partial class LoggingAndSupportPage : BaseSettingsPage
	{
		private const string TAG = "LoggingAndSupportPage";

		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/LoggingAndSupportPage.xaml", UriKind.Relative);

		private const string SUPPORT_EMAIL = "support@helpdesk.example";
		
		/// <summary>
		/// Backing field for RecordCountText; it stays null until the first background count
		/// finishes.
		/// </summary>
		private string _RecordCountText;

		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		protected override TopBarControl TopBarControl { get { return null; } }

		protected override string PageDisplayName
		{
			get { return App.GetString("SettingsSupport"); }
		}

		public LoggingAndSupportPage()
		{
			InitializeComponent();
			DataContext = this;

			Prefs.App.OnPreferenceChanged += App_OnPreferenceChanged;
			Unloaded += (s, e) => Prefs.App.OnPreferenceChanged -= App_OnPreferenceChanged;
		}

		private void ButtonEmailSupport_Click(object sender, RoutedEventArgs e)
		{
			var optionList = new List<DialogPrompt.CheckOption>();
			optionList.Add(new DialogPrompt.CheckOption(1, App.GetString("SupportDataLogs"), true));
			optionList.Add(new DialogPrompt.CheckOption(2, App.GetString("SupportAppData"), true));
			optionList.Add(new DialogPrompt.CheckOption(3, App.GetString("SupportBradaVexData"), true));

			// All three options start checked, and their Values are read after the prompt closes,
			// in order: data logs, app data, the third option.
			if (DialogPrompt.Show(App.GetString("EmailSupportPrompt"), App.GetString("AppName"), DialogPrompt.PromptType.OKCancel, optionList) == DialogPrompt.PromptResult.OK)
				Helpers.Support.SendSupportEmail(optionList[0].Value, optionList[1].Value, optionList[2].Value);

			// Runs whatever the prompt returned, including Cancel.
			RefreshFrame();
		}

		private void App_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
		{
			if (e.Name == "LoggingUntil")
			{
				// Log.Enabled comes from the LoggingEnabled preference and is also pushed to sync
				// logging, so both logs switch together.
				Log.Enabled = Prefs.App.LoggingEnabled;
				SyncHelper.EnableLogging(Log.Enabled);

				// A null property name tells WPF bindings that every property changed, so all
				// bindings on the page re-read.
				OnPropertyChanged(null);
			}
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();

			// Removing before adding stops a second subscription when the constructor already
			// attached the handler, and restores it after Unloaded removed it.
			Prefs.App.OnPreferenceChanged -= App_OnPreferenceChanged;
			Prefs.App.OnPreferenceChanged += App_OnPreferenceChanged;

			UpdateRecordCounts();
		}

		private void UpdateRecordCounts()
		{
			// Counting runs on the thread pool. Memos, histories, expenses and deals are counted
			// only when their feature preference is on; otherwise they stay 0 and are left out of
			// the text.
			var updateTask = Task.Run<string>(() =>
			{
				var text = "";
				var nContact  = 0L;
				var nEvent    = 0L;
				var nTask     = 0L;
				var nMemo	  = 0L;
				var nCategory = 0L;
				var nHistory  = 0L;
				var nDeal	  = 0L;
				var nExpense  = 0L;

				nContact = App.DB.Contacts.GetRecordCount();
				nEvent   = App.DB.Events.GetRecordCount();
				nTask    = App.DB.Tasks.GetRecordCount();
				if (Prefs.Memos.UseMemos)
					nMemo = App.DB.Memos.GetRecordCount();
				// Only categories with clxdeleted 0 and specialCode 0 are counted.
				nCategory = App.DB.Categories.GetRecordCount("clxdeleted=? AND specialCode=?", new string[] { "0", 0.ToString() });
				if (Prefs.Histories.UseHistories)
					nHistory = App.DB.Histories.GetRecordCount();
				if (Prefs.Expenses.UseExpenses)
					nExpense = App.DB.Expenses.GetRecordCount();
				if (Prefs.Deals.UseDeals)
					nDeal = App.DB.Deals.GetRecordCount();
				
				// Each non-zero count adds a line, with CRLF placed only between lines. For
				// example, 3 contacts, 0 events and 2 tasks give two lines. Categories come last
				// even though they are counted earlier.
				if (nContact > 0)
				{
					if (!string.IsNullOrEmpty(text)) text += "\r\n";
					text += App.GetString("RecordCountContacts", nContact.ToString());
				}

				if (nEvent > 0)
				{
					if (!string.IsNullOrEmpty(text)) text += "\r\n";
					text += App.GetString("RecordCountEvents", nEvent.ToString());
				}

				if (nTask > 0)
				{
					if (!string.IsNullOrEmpty(text)) text += "\r\n";
					text += App.GetString("RecordCountTasks", nTask.ToString());
				}

				if (nMemo > 0)
				{
					if (!string.IsNullOrEmpty(text)) text += "\r\n";
					text += App.GetString("RecordCountMemos", nMemo.ToString());
				}

				if (nHistory > 0)
				{
					if (!string.IsNullOrEmpty(text)) text += "\r\n";
					text += App.GetString("RecordCountHistories", nHistory.ToString());
				}

				if (nExpense > 0)
				{
					if (!string.IsNullOrEmpty(text)) text += "\r\n";
					text += App.GetString("RecordCountExpenses", nExpense.ToString());
				}

				if (nDeal > 0)
				{
					if (!string.IsNullOrEmpty(text)) text += "\r\n";
					text += App.GetString("RecordCountDeals", nDeal.ToString());
				}

				if (nCategory > 0)
				{
					if (!string.IsNullOrEmpty(text)) text += "\r\n";
					text += App.GetString("RecordCountCategories", nCategory.ToString());
				}

				Log.d(TAG, "UpdateRecordCounts() Contacts: " + nContact + ", Events: " + nEvent + ", Tasks: " + nTask +
								                   ", Memos: " + nMemo + ", Histories: " + nHistory + ", Expenses: " + nExpense + ", Deals: " + nDeal +
								                   ", Categories: " + nCategory);

				return (text);
			});
			// Both the count task and its UI continuation go into RunningTasks.
			RunningTasks.Add(updateTask);
			Task uiTask = null;
			// The scheduler is captured here on the calling thread, so the setter and its
			// PropertyChanged run on that thread rather than on the thread pool.
			uiTask = updateTask.ContinueWith((t) =>
			{
				RecordCountText = t.Result;
			}, TaskScheduler.FromCurrentSynchronizationContext());
			RunningTasks.Add(uiTask);
		}

		/// <summary>
		/// The setter raises PropertyChanged on every assignment, even when the text is unchanged.
		/// </summary>
		public string RecordCountText { get { return (_RecordCountText); } set { _RecordCountText = value; OnPropertyChanged("RecordCountText"); } }
	}
}
