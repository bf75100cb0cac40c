/*
 * Backs the journal settings page, which offers two actions. One opens sync setup for emailing
 * into history, and only when the sync state allows it. The other purges history records through a
 * dialog, a record count, a confirmation and then the delete. The purge builds one parameterized
 * filter and reuses it for both the count and the delete, so the confirmation reports the number
 * the delete will target.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Prefs;
using static QuaviRex.Helpers.SyncHelper;

namespace QuaviRex.Pages.SettingPages
{
	public partial class HistorySettingsPage : BaseSettingsPage
	{
		private const string TAG = "HistorySettingsPage";

		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/HistorySettingsPage.xaml", UriKind.Relative);

		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		protected override TopBarControl TopBarControl { get { return null; } }

		protected override string PageDisplayName
		{
			get { return App.GetString("SettingsJournal"); }
		}

		/// <summary>
		/// True only when sync is installed, the source profile is None or Outlook, and SyncMode
		/// ends up on the option checked below. Reading it can change SyncMode: with no mode and
		/// zero sync profiles, the getter assigns that option, so a first read returns true.
		/// </summary>
		public bool EmailToHistorySettingsEnabled
		{
			get
			{
				if (!SyncHelper.SyncInstalled)
					return false;

				if (Prefs.Sync.SourceProfile == SyncPrefs.SyncProfileTarget.None ||
					Prefs.Sync.SourceProfile == SyncPrefs.SyncProfileTarget.Outlook)
				{
					if (SyncHelper.SyncMode == SyncHelper.SyncModeOption.None && SyncHelper.SyncProfileCount == 0)
						SyncHelper.SyncMode = SyncModeOption.DejaOffice;

					if (SyncHelper.SyncMode == SyncModeOption.DejaOffice)
						return true;
				}

				return false;
			}
		}

		public HistorySettingsPage()
		{
			InitializeComponent();
			DataContext = this;
		}

		private void ButtonEmailToHistorySettings_Click(object sender, RoutedEventArgs e)
		{
			Log.d(TAG, "ButtonEmailToHistorySettings_Click()");

			if (EmailToHistorySettingsEnabled)
			{
				// A source profile of None also passes the enabled check, so it is promoted to
				// Outlook before setup opens, keeping the preference in line with the target
				// passed to OpenSetup.
				if (Prefs.Sync.SourceProfile == SyncPrefs.SyncProfileTarget.None)
					Prefs.Sync.SourceProfile = SyncPrefs.SyncProfileTarget.Outlook;

				SyncHelper.OpenSetup(SyncPrefs.SyncProfileTarget.Outlook, ProfileType.Source, SettingsType.EmailToHistory);
			}
		}

		private void ButtonPurgeRecords_Click(object sender, RoutedEventArgs e)
		{
			// Read-only users are stopped before the dialog opens and nothing is logged.
			if (IsUserReadOnly)
			{
				DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);

				return;
			}

			Log.d(TAG, "ButtonPurgeRecords_Click()");

			var dialog = new DialogPurgeCalendar();
			// The owner filter is offered only when multi-user is enabled, the product supports it
			// and a user is signed in (ID not 0).
			dialog.IncludeOwner = App.Prefs.App.MultiUserEnabled && Product.IsMultiUserSupported && App.CurrentUserID != 0;
			
			if(ParentWindow != null)
				dialog.Owner = ParentWindow;

			if (dialog.ShowDialog() == true)
			{
				var count = 0L;
				// Drops the time of day, so the cutoff is local midnight at the start of the
				// chosen date.
				var purgeDate = new DateTime(dialog.DateSelected.Year, dialog.DateSelected.Month, dialog.DateSelected.Day, 0, 0, 0, 0, DateTimeKind.Local);
				var queryFields = new List<string>();
				// Without IsDeleteOld the where clause stays null, so the count and delete are not
				// limited by date, only by the owner filter if one is added.
				var where = dialog.IsDeleteOld ? "timeStamp<=?" : null;

				// Parameters must follow the order of the ? markers, so the date goes in before
				// AddUserFilterToQuery appends its own clause and values.
				if (dialog.IsDeleteOld) queryFields.Add(BaseTable.ToDateTime(purgeDate, true).ToString());
				if (dialog.IncludeOwner)
				{
					var multiUserIds = dialog.UserID.ToString();
					// Adds user 0 for unassigned records; for example user 5 becomes "5;0".
					if (dialog.IncludeUnassigned) multiUserIds += ";0";
					
					Users.AddUserFilterToQuery(multiUserIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, null, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref where, ref queryFields);
				}
				Log.d(TAG, "Deleting records since: " + purgeDate.ToString());
				// An empty parameter list is passed as null rather than an empty array.
				count = App.DB.Histories.GetRecordCount(where, queryFields.Count > 0 ? queryFields.ToArray() : null);
				if (count > 0)
				{
					if (DialogPrompt.Show(App.GetString("DeleteConfirmationHistoryMultiple", count.ToString()), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes)
					{
						App.DB.Histories.DeleteRecords(where, queryFields.Count > 0 ? queryFields.ToArray() : null);
						DialogPrompt.Show(App.GetString("DeleteCompleted"), DialogPrompt.PromptType.OK);
					}
				}
				else
					DialogPrompt.Show(App.GetString("NoRecordsToDelete"), DialogPrompt.PromptType.OK);
			}
		}
	}
}
