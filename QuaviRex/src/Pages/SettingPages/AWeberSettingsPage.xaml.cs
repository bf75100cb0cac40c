/*
 * Manages the AWeber connection settings: getting OAuth tokens, choosing an account and a list,
 * and running list downloads and uploads. Tokens are stored in Prefs.Contacts, and BuildConnection
 * loads them into the AWeberConnection field. RefreshLists then fetches accounts and lists on a
 * background task, copying tokens back after each request. Preference-change events for the
 * selected account or list ID record the chosen name, and a new account triggers a refresh. The
 * upload and download buttons run AWeberSync on a background task behind a modeless progress box.
 */
using AWeberHelper;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace QuaviRex.Pages.SettingPages
{
	/// <summary>
	/// Interaction logic for AWeberSettingsPage.xaml
	/// </summary>
	public partial class AWeberSettingsPage : BaseSettingsPage
	{
		private const string TAG = "UserFieldsPage";

		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/AWeberSettingsPage.xaml", UriKind.Relative);

		protected override Uri SelfUri { get { return NAVIGATE_URI; } }

		protected override Controls.TopBarControl TopBarControl { get { return null; } }

		protected override string PageDisplayName { get { return App.GetString("SettingsAWeber"); } }

		private AWeber AWeberConnection;

		/// <summary>
		/// Built lazily with "None" (value 0) first. If an account ID and name are already saved,
		/// that account is added too, so the combo box can show the saved choice before any fetch.
		/// Example: saved ID 42 named "Main" gives [None, Main].
		/// </summary>
		private List<BaseOption<long>> _AccountOptions = null;
		public List<BaseOption<long>> AccountOptions
		{
			get
			{
				if (_AccountOptions == null)
				{
					_AccountOptions = new List<BaseOption<long>>();
					_AccountOptions.Add(new BaseOption<long>(App.GetString("None"), 0));
					if (Prefs.Contacts.AWeberAccountID > 0 && !string.IsNullOrWhiteSpace(Prefs.Contacts.AWeberAccountName))
					{
						_AccountOptions.Add(new BaseOption<long>(Prefs.Contacts.AWeberAccountName, Prefs.Contacts.AWeberAccountID));
					}
				}
				return _AccountOptions;
			}
		}

		private List<BaseOption<long>> _ListOptions = null;
		public List<BaseOption<long>> ListOptions
		{
			get
			{
				if (_ListOptions == null)
				{
					_ListOptions = new List<BaseOption<long>>();
					_ListOptions.Add(new BaseOption<long>(App.GetString("None"), 0));
					if (Prefs.Contacts.AWeberListID > 0 && !string.IsNullOrWhiteSpace(Prefs.Contacts.AWeberListName))
					{
						_ListOptions.Add(new BaseOption<long>(Prefs.Contacts.AWeberListName, Prefs.Contacts.AWeberListID));
					}
				}
				return _ListOptions;
			}
		}

		private bool _IsLoadingAccounts = false;
		public bool IsLoadingAccounts
		{
			get
			{
				return _IsLoadingAccounts;
			}
			set
			{
				_IsLoadingAccounts = value;
				OnPropertyChanged("IsLoadingAccounts");
			}
		}

		private bool _IsLoadingLists = false;
		public bool IsLoadingLists
		{
			get
			{
				return _IsLoadingLists;
			}
			set
			{
				_IsLoadingLists = value;
				OnPropertyChanged("IsLoadingLists");
			}
		}

		/// <summary>
		/// Set only after a fetch ran with a connection present. Until then, opening a drop-down
		/// starts a refresh.
		/// </summary>
		private bool IsAccountsLoaded = false;
		private bool IsListsLoaded = false;
		/// <summary>
		/// Serialises overlapping refreshes, such as one started from each drop-down, so the two
		/// never rebuild the shared option lists at the same time.
		/// </summary>
		private readonly object RefreshLock = new object();

		public AWeberSettingsPage()
		{
			InitializeComponent();
			this.DataContext = this;
		}


		protected override void OnLoaded()
		{
			base.OnLoaded();

			// Paired with the unsubscribe in OnUnloaded, so the handler is attached only while the
			// page is loaded.
			Prefs.Contacts.OnPreferenceChanged += Contacts_OnPreferenceChanged;
			// A stored refresh token is enough to rebuild the connection. Lists are not fetched
			// here; that waits for a drop-down to open.
			if (!string.IsNullOrWhiteSpace(Prefs.Contacts.AWeberRefreshToken))
			{
				BuildConnection();
			}
		}

		protected override void OnUnloaded()
		{
			base.OnUnloaded();
			Prefs.Contacts.OnPreferenceChanged -= Contacts_OnPreferenceChanged;
		}

		private void ButtonGetToken_Click(object sender, RoutedEventArgs e)
		{
			Log.d(TAG, "ButtonGetToken_Click()");
			// The helper library's logging mirrors the app's before any AWeber object is created.
			AWeberHelper.Log.LogPath = Log.LogPath;
			AWeberHelper.Log.Enabled = Log.Enabled;
			AWeberHelper.AWeber conn = new AWeber();
			conn.LaunchAuthorizeOAuth();
			// The user pastes the code they got from the authorization flow. On cancel or a blank
			// entry, nothing is stored.
			DialogTextInput.DialogTextInputResult result = DialogTextInput.Show(MainWindow, "Code", "");
			if (result != null && result.Result && !string.IsNullOrWhiteSpace(result.Data))
			{
				string accessToken = null;
				string refreshToken = null;
				DateTime expiresAtUTC = DateTime.MinValue;
				if (conn.GetAccessTokenFromCode(result.Data, out accessToken, out refreshToken, out expiresAtUTC))
				{
					Prefs.Contacts.AWeberAccessToken = accessToken;
					Prefs.Contacts.AWeberRefreshToken = refreshToken;
					Prefs.Contacts.AWeberTokenExpirationUTC = expiresAtUTC;
					BuildConnection();
					RefreshLists();
				}
			}
		}

		private void Contacts_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
		{
			// A new account makes the old lists invalid, so its name is looked up and the lists
			// are fetched again. If no option has the ID, the stored name stays unchanged.
			if (e.Name.Equals("aweberAccountID"))
			{
				foreach (BaseOption<long> account in AccountOptions)
				{
					if (account.Value == Prefs.Contacts.AWeberAccountID)
					{
						Prefs.Contacts.AWeberAccountName = account.Name;
						break;
					}
				}
				RefreshLists();
			}
			else if (e.Name.Equals("aweberListID"))
			{
				foreach (BaseOption<long> list in ListOptions)
				{
					if (list.Value == Prefs.Contacts.AWeberListID)
					{
						Prefs.Contacts.AWeberListName = list.Name;
						// Both sync timestamps are reset to DateTime.MinValue, so the next
						// download and upload for the new list are not given the previous list's
						// sync time.
						Prefs.Contacts.AWeberLastSyncFromWeb = DateTime.MinValue;
						Prefs.Contacts.AWeberLastSyncToWeb = DateTime.MinValue;
						break;
					}
				}
			}
		}

		public static void ShowDialog(Window owner)
		{
			// Hosts this page in a modal dialog window at a 900×550 size, with only an OK button.
			Dialogs.DialogWindow dlg = new Dialogs.DialogWindow(NAVIGATE_URI, App.GetString("SettingsAWeber"), null, SizeToContent.WidthAndHeight, new Size(900, 550));
			if (owner != null)
			{
				dlg.Owner = owner;
			}
			dlg.BottomBar = Dialogs.DialogWindow.BottomBarMode.OK;
			dlg.CloseOnEscape = true;
			dlg.HideTitleBarOnDeactivate = false;
			dlg.ShowDialog();
		}

		private void BuildConnection()
		{
			AWeberHelper.Log.LogPath = Log.LogPath;
			AWeberHelper.Log.Enabled = Log.Enabled;
			AWeberConnection = new AWeber();
			AWeberConnection.AccessToken = Prefs.Contacts.AWeberAccessToken;
			AWeberConnection.RefreshToken = Prefs.Contacts.AWeberRefreshToken;
			AWeberConnection.ExpiresAtUTC = Prefs.Contacts.AWeberTokenExpirationUTC;
		}

		/// <summary>
		/// Called after each AWeber request, so any tokens the connection holds at that point are
		/// written back to preferences.
		/// </summary>
		private void SaveTokens()
		{
			Prefs.Contacts.AWeberAccessToken = AWeberConnection.AccessToken;
			Prefs.Contacts.AWeberRefreshToken = AWeberConnection.RefreshToken;
			Prefs.Contacts.AWeberTokenExpirationUTC = AWeberConnection.ExpiresAtUTC;
		}

		private void RefreshLists()
		{
			// Both busy flags are set on the calling thread before the task starts, so busy
			// indicators bound to them appear at once.
			IsLoadingAccounts = true;
			IsLoadingLists = true;

			// Accounts are filled before lists because FillLists depends on the saved account ID.
			// The continuation runs on the UI scheduler and raises change notifications, because
			// the option list objects were replaced.
			Task.Run(() => {
				lock (RefreshLock)
				{
					// Blank the current lists out first, so we don't error trying to load the old list.
					_AccountOptions = null;
					_ListOptions = null;
					FillAccounts();
					FillLists();
				}
			}).ContinueWith((T) => { OnPropertyChanged("AccountOptions"); OnPropertyChanged("ListOptions"); }, TaskSchedulerUI);
		}

		private void FillAccounts()
		{
			if (AWeberConnection != null)
			{
				IsLoadingAccounts = true;

				// Reading AccountOptions here rebuilds the list that RefreshLists set to null,
				// including any saved entry. Trimming to index 0 leaves only "None", so the
				// fetched accounts do not duplicate the saved one.
				if (AccountOptions != null && AccountOptions.Count > 1)
				{
					while (AccountOptions.Count > 1)
					{
						AccountOptions.RemoveAt(1);
					}
				}

				// A null result still leaves the list holding "None".
				List<AWeberAccount> accounts = AWeberConnection.GetAccounts();
				if (accounts != null)
				{
					foreach (AWeberAccount account in accounts)
					{
						_AccountOptions.Add(new BaseOption<long>(account.Name, account.ID));
					}
				}
				SaveTokens();
				IsLoadingAccounts = false;
				IsAccountsLoaded = true;
			}
			else
			{
				IsLoadingAccounts = false;
			}
		}

		private void FillLists()
		{
			// With no account chosen (ID 0), lists cannot be fetched. The list field stays null
			// until the getter next rebuilds it from preferences.
			if (AWeberConnection != null && Prefs.Contacts.AWeberAccountID != 0)
			{
				IsLoadingLists = true;
				// The same trim as for accounts: rebuild from preferences, then keep only "None"
				// before adding fetched lists.
				if (ListOptions != null && ListOptions.Count > 1)
				{
					while (ListOptions.Count > 1)
					{
						ListOptions.RemoveAt(1);
					}
				}

				List<AWeberList> lists = AWeberConnection.GetLists(Prefs.Contacts.AWeberAccountID);
				if (lists != null)
				{
					foreach (AWeberList list in lists)
					{
						_ListOptions.Add(new BaseOption<long>(list.Name, list.ID));
					}
				}
				SaveTokens();
				IsLoadingLists = false;
				IsListsLoaded = true;
			}
			else
			{
				IsLoadingLists = false;
			}
		}

		private void ComboBoxAccount_DropDownOpened(object sender, EventArgs e)
		{
			if (!IsAccountsLoaded)
			{
				RefreshLists();
			}
		}

		private void ComboBoxList_DropDownOpened(object sender, EventArgs e)
		{
			if (!IsListsLoaded)
			{
				RefreshLists();
			}
		}

		private void ButtonDownloadList_Click(object sender, RoutedEventArgs e)
		{
			DialogDelayBox dlg = new DialogDelayBox();
			if (ParentWindow != null)
			{
				dlg.Owner = ParentWindow;
			}
			dlg.Message = App.GetString("DownloadingData");
			// The message changes only once both index and count are positive, so the initial text
			// stays until real progress arrives.
			AWeberSync.SyncProgressHandler progress = ((object source, AWeberSync.SyncProgressArgs eArg) => {
				if (eArg.Count > 0 && eArg.Index > 0)
				{
					dlg.Message = App.GetString("UpdatingContactsCount", eArg.Index.ToString(), eArg.Count.ToString());
				}
			});

			// The last-sync time is set only when the download reports success. The dialog closes
			// on the UI thread whatever the result, and it is shown after the task has started.
			Task.Run(() => {
				if (AWeberSync.DownloadListIntoCategory(Prefs.Contacts.AWeberAccountID, Prefs.Contacts.AWeberListID, Prefs.Contacts.AWeberListName, Prefs.Contacts.AWeberLastSyncFromWeb, progress))
				{
					Prefs.Contacts.AWeberLastSyncFromWeb = DateTime.UtcNow;
				}
			}).ContinueWith((T) => { dlg.Close(); }, TaskSchedulerUI);
			dlg.Show();
		}

		private void ButtonUploadList_Click(object sender, RoutedEventArgs e)
		{
			DialogDelayBox dlg = new DialogDelayBox();
			if (ParentWindow != null)
			{
				dlg.Owner = ParentWindow;
			}
			dlg.Message = App.GetString("UploadingData");
			AWeberSync.SyncProgressHandler progress = ((object source, AWeberSync.SyncProgressArgs eArg) => {
				if (eArg.Count > 0 && eArg.Index > 0)
				{
					dlg.Message = App.GetString("UpdatingContactsCount", eArg.Index.ToString(), eArg.Count.ToString());
				}
			});
			
			// Mirrors the download path but records the upload timestamp.
			Task.Run(() => {
				if (AWeberSync.UploadListFromCategory(Prefs.Contacts.AWeberAccountID, Prefs.Contacts.AWeberListID, Prefs.Contacts.AWeberListName, Prefs.Contacts.AWeberLastSyncToWeb, progress))
				{
					Prefs.Contacts.AWeberLastSyncToWeb = DateTime.UtcNow;
				}
			}).ContinueWith((T) => { dlg.Close(); }, TaskSchedulerUI);
			dlg.Show();
		}
	}
}
