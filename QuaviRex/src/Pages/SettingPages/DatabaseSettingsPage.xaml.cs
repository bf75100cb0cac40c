/*
 * Provides the database settings page, where the user opens, creates, copies, moves or renames the
 * database folder, backs up and restores it, compacts it, condenses attachments, and manages
 * multi-user, password and preference-file options. Folder operations gather a target folder
 * through dialogs and checks, then go through one of four private wrappers around
 * App.OpenOrCreateDatabase; each wrapper refreshes the bound path properties and reloads the
 * recent-database list. OnLoaded subscribes to the App and General preference events and snapshots
 * two multi-user flags, and OnUnloaded unsubscribes. The preference handlers compare new values
 * with those snapshots and revert changes made by limited or read-only users. Record counts and
 * the full recent-database scan run on worker threads and reach the UI through property
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Options;
using Microsoft.Win32;
using Action = System.Action;

namespace QuaviRex.Pages.SettingPages {
	/// <summary>
	/// Interaction logic for DatabaseSettingsPage.xaml
	/// </summary>
	public partial class DatabaseSettingsPage: BaseSettingsPage {
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/DatabaseSettingsPage.xaml", UriKind.Relative);
		protected override Uri SelfUri => NAVIGATE_URI;
		protected override Controls.TopBarControl TopBarControl => null;
		protected override string PageDisplayName {
			get { return App.GetString("SettingsDatabase"); }
		}

		/// <summary>
		/// Reads App.AppDataPath on every get and keeps no copy, so raising a change for
		/// "DatabasePath" after an open or move makes bindings show the new folder.
		/// </summary>
		public string DatabasePath {
			get { return App.AppDataPath; }
		}

		private const string TAG = "ContactSettingsPage";

		public DatabaseSettingsPage() {
			InitializeComponent();
			Log.d(TAG, "DatabaseSettingsPage()");
			// Bindings in the XAML resolve against this page itself, so properties such as
			// RecordCountText, DatabaseMRU and CurrentDataPath are bound directly.
			this.DataContext = this;
		}

		/// <summary>
		/// Value of the preference when the page loaded. OnMultiUserMultipleOwnersChanged compares
		/// against it to detect a change, and it is not updated afterwards.
		/// </summary>
		protected bool MultiUserMultipleOwnersExisting;
		/// <summary>
		/// Load-time snapshot used the same way by OnMultiUserDefaultOwnerToUserChanged.
		/// </summary>
		protected bool MultiUserDefaultOwnerToUserExisting;

		protected override void OnLoaded() {
			base.OnLoaded();
			// Counts are requested before the handlers are attached, and the counting itself runs
			// in the background.
			UpdateRecordCounts();

			Prefs.App.OnPreferenceChanged += App_OnPreferenceChanged;
			Prefs.General.OnPreferenceChanged += General_OnPreferenceChanged;

			// Snapshots are taken after subscribing, so later changes are compared with the values
			// in effect when the page appeared.
			MultiUserMultipleOwnersExisting = Prefs.App.MultiUserMultipleOwners;
			MultiUserDefaultOwnerToUserExisting = Prefs.App.MultiUserDefaultOwnerToUser;

			// The quick load inspects only the first recent entry, so the list has content at
			// once. The background full load then checks every entry on disk and replaces the
			// list.
			LoadDatabaseMRU(false);
			Task.Run(() => {
				LoadDatabaseMRU(true);
				return DatabaseMRU;
			}).ContinueWith(T => {
				// The full load always assigns a new list, so the notification is raised on the UI
				// scheduler once the background scan completes.
				if(T != null && T.Result != null) {
					OnPropertyChanged("DatabaseMRU");
				}
			}, TaskSchedulerUI);
		}
		/// <summary>
		/// Detaches the handlers attached in OnLoaded, so preference changes made after the page
		/// leaves do not run its prompts or reverts.
		/// </summary>
		protected override void OnUnloaded() {
			base.OnUnloaded();
			Prefs.App.OnPreferenceChanged -= App_OnPreferenceChanged;
			Prefs.General.OnPreferenceChanged -= General_OnPreferenceChanged;
		}

		private void ButtonOpenFolder_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonOpenFolder_Click()");

			Process.Start("explorer.exe", App.AppDataPath);
		}

		private void ButtonOpenDatabase_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonOpenDatabase_Click()");

			// An existing database folder is accepted only if it holds the plain or the encrypted
			// database file. Otherwise a prompt is shown and nothing is opened.
			DialogFolderBrowser dialog = new DialogFolderBrowser();
			dialog.Folder = App.AppDataPath;
			dialog.Title = App.GetString("SpecifyFolderForExistingDatabase");
			if(dialog.ShowDialog(ParentWindow)) {
				string sFolder = dialog.Folder;
				if(!string.IsNullOrEmpty(sFolder)) {
					if(!File.Exists(Path.Combine(sFolder, App.DatabaseFile)) &&
						!File.Exists(Path.Combine(sFolder, App.DatabaseEncryptedFile))) {
						DialogPrompt.Show(App.GetString("DatabaseNotFound"), DialogPrompt.PromptType.OK);
						return;
					}

					OpenDatabase(sFolder);
				}
			}
		}

		private void ButtonCopyDatabase_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonCopyDatabase_Click()");

			DialogFolderBrowser dialog = new DialogFolderBrowser();
			// Browsing starts in the parent of the current data folder. The chosen target must be
			// empty, and the user decides whether the copy becomes the open database.
			dialog.Folder = Directory.GetParent(App.AppDataPath).FullName;
			dialog.Title = App.GetString("SpecifyFolderForNewDatabase");
			if(dialog.ShowDialog(ParentWindow)) {
				string sFolder = dialog.Folder;
				if(!string.IsNullOrEmpty(sFolder)) {
					if(!Utility.IsFolderEmpty(sFolder)) {
						DialogPrompt.Show(App.GetString("SpecifiedFolderMustBeEmpty"), DialogPrompt.PromptType.OK);
						return;
					}

					bool bOpenAfterCreate = false;
					if(DialogPrompt.Show(App.GetString("OpenNewDatabase"), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes) {
						bOpenAfterCreate = true;
					}

					CopyDatabase(sFolder, true, bOpenAfterCreate);
				}
			}
		}

		private void ButtonMoveDatabase_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonMoveDatabase_Click()");

			// Moving is refused while the Outlook add-in is enabled and Outlook is running. The
			// user gets a prompt and no folder dialog appears.
			if(OutlookMessageHelper.OutlookAddinEnabled && OutlookMessageHelper.IsOutlookRunning) {
				DialogPrompt.Show(App.GetString("CloseOutlookBeforeProceeding"), DialogPrompt.PromptType.OK);
				return;
			}

			DialogFolderBrowser dialog = new DialogFolderBrowser();
			dialog.Folder = Directory.GetParent(App.AppDataPath).FullName;
			dialog.Title = App.GetString("SpecifyFolderForNewDatabase");
			if(dialog.ShowDialog(ParentWindow)) {
				string sFolder = dialog.Folder;
				if(!string.IsNullOrEmpty(sFolder)) {
					if(!Utility.IsFolderEmpty(sFolder)) {
						DialogPrompt.Show(App.GetString("SpecifiedFolderMustBeEmpty"), DialogPrompt.PromptType.OK);
						return;
					}

					MoveDatabase(sFolder);
				}
			}
		}

		private void ButtonNewDatabase_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonNewDatabase_Click()");

			DialogFolderBrowser dialog = new DialogFolderBrowser();
			dialog.Folder = Directory.GetParent(App.AppDataPath).FullName;
			dialog.Title = App.GetString("SpecifyFolderForNewDatabase");
			if(dialog.ShowDialog(ParentWindow)) {
				string sFolder = dialog.Folder;
				if(!string.IsNullOrEmpty(sFolder)) {
					if(!Utility.IsFolderEmpty(sFolder)) {
						DialogPrompt.Show(App.GetString("SpecifiedFolderMustBeEmpty"), DialogPrompt.PromptType.OK);
						return;
					}

					bool bOpenAfterCreate = false;
					if(DialogPrompt.Show(App.GetString("OpenNewDatabase"), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes) {
						bOpenAfterCreate = true;
					}

					// Same empty-folder rule as copy, but with DatabaseOperation.Create, so a
					// fresh database is made instead of copying the current one.
					CreateDatabase(sFolder, false, bOpenAfterCreate);
				}
			}
		}

		private void ButtonRenameDatabase_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonRenameDatabase_Click()");

			if(OutlookMessageHelper.OutlookAddinEnabled && OutlookMessageHelper.IsOutlookRunning) {
				DialogPrompt.Show(App.GetString("CloseOutlookBeforeProceeding"), DialogPrompt.PromptType.OK);
				return;
			}

			// Renaming is done as a move. The entered name becomes a sibling folder of the current
			// data folder. Example: data in C:\Data\Main with the name "Work" gives C:\Data\Work.
			DialogTextInput.DialogTextInputResult result = DialogTextInput.Show(new DialogTextInput.DialogTextInputParameters() {
				Message = App.GetString("Name"),
				Owner = ParentWindow,
			});
			if(result.Result && !string.IsNullOrWhiteSpace(result.Data)) {
				string sFolder = Path.Combine(Directory.GetParent(App.AppDataPath).FullName, result.Data);
				// Captured before the move so that, on failure, the message can add that the
				// target already had contents.
				bool bFolderAlreadyExists = !Utility.IsFolderEmpty(sFolder);
				if(!MoveDatabase(sFolder)) {
					string sMessage = App.GetString("DatabaseRenameFailed");
					if(bFolderAlreadyExists) {
						sMessage += "\r\n" + App.GetString("FolderAlreadyExists");
					}
					else if(OutlookMessageHelper.OutlookAddinEnabled && OutlookMessageHelper.IsOutlookRunning) {
						sMessage += "\r\n" + App.GetString("CloseOutlookAndTryAgain");
					}
					DialogPrompt.Show(sMessage, DialogPrompt.PromptType.OK);
				}
			}
		}

		/// <summary>
		/// Returns false at once for a blank folder, without touching bindings. Otherwise it
		/// returns whatever OpenOrCreateDatabase reports, after refreshing DatabasePath, reloading
		/// the full recent list synchronously and notifying CurrentDataPath.
		/// </summary>
		private bool CreateDatabase(string sFolder, bool bCopyExistingDB, bool bOpenAfterCreate) {
			Log.d(TAG, "CreateDatabase()");

			if(string.IsNullOrWhiteSpace(sFolder)) {
				return false;
			}

			bool bReturn = App.OpenOrCreateDatabase(sFolder, App.DatabaseOperation.Create, bOpenAfterCreate);

			OnPropertyChanged("DatabasePath");
			LoadDatabaseMRU(true);

			OnPropertyChanged("CurrentDataPath");
			// A null property name is the WPF convention for "all properties changed", so every
			// binding on the page re-reads its value.
			OnPropertyChanged(null);

			return bReturn;
		}

		/// <summary>
		/// Same shape as CreateDatabase but with DatabaseOperation.Copy. Whether the copy is opened
		/// afterwards depends on bOpenAfterCreate.
		/// </summary>
		private bool CopyDatabase(string sFolder, bool bCopyExistingDB, bool bOpenAfterCreate) {
			Log.d(TAG, "CopyDatabase()");

			if(string.IsNullOrWhiteSpace(sFolder)) {
				return false;
			}

			bool bReturn = App.OpenOrCreateDatabase(sFolder, App.DatabaseOperation.Copy, bOpenAfterCreate);

			OnPropertyChanged("DatabasePath");
			LoadDatabaseMRU(true);

			OnPropertyChanged("CurrentDataPath");
			OnPropertyChanged(null);

			return bReturn;
		}

		/// <summary>
		/// Always asks OpenOrCreateDatabase to open the folder. After the refresh it queues
		/// ShowMainWindow(Settings) on the dispatcher, so that call runs after the current handler
		/// returns.
		/// </summary>
		private bool OpenDatabase(string sFolder) {
			Log.d(TAG, "OpenDatabase()");

			if(string.IsNullOrWhiteSpace(sFolder)) {
				return false;
			}

			bool bReturn = App.OpenOrCreateDatabase(sFolder, App.DatabaseOperation.Open, true);

			OnPropertyChanged("DatabasePath");
			LoadDatabaseMRU(true);

			OnPropertyChanged("CurrentDataPath");
			OnPropertyChanged(null);

			Dispatcher.BeginInvoke((Action) (() => {
				// The is-check is already false for null. The settings window is shown again only
				// when the app's main window is a MainWindow.
				if(App.CurrentApp.MainWindow != null && App.CurrentApp.MainWindow is MainWindow) {
					App.CurrentApp.ShowMainWindow(App.AppWindow.Settings);
				}
			}));
			return bReturn;
		}

		private bool MoveDatabase(string sFolder) {
			Log.d(TAG, "MoveDatabase()");

			if(string.IsNullOrWhiteSpace(sFolder)) {
				return false;
			}

			// Read before the operation, because App.AppDataPath is what the bindings re-read
			// afterwards as the new location. The old value is needed to update the ini path.
			string sOldFolder = App.AppDataPath;
			bool bReturn = App.OpenOrCreateDatabase(sFolder, App.DatabaseOperation.Move, true);

			OnPropertyChanged("DatabasePath");
			LoadDatabaseMRU(true);

			OnPropertyChanged("CurrentDataPath");
			OnPropertyChanged(null);

			// Runs only when the move succeeds, with the requested folder as the new location.
			if(bReturn) {
				SyncHelper.UpdateIniDatabasePathToNewLocation(sOldFolder, sFolder);
			}

			return bReturn;
		}

		private void ButtonBackupDatabase_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonBackupDatabase_Click()");
			// There are three custom buttons. Button 3 (OK) backs up to App.BackupPath, button 1
			// (Browse) lets the user pick a folder, and button 2 (Cancel) leaves sFolder null, so
			// no backup is made.
			DialogPrompt.PromptResult result = DialogPrompt.Show(new DialogPrompt.ShowParameters() {
				Message = App.GetString("BackupDatabase"),
				Title = App.GetString("AppName"),
				Submessage = App.BackupPath,

				Prompt = DialogPrompt.PromptType.Custom,
				Width = -1,
				CustomButtonText3 = App.GetString("OK"),
				CustomButtonText2 = App.GetString("Cancel"),
				CustomButtonText1 = App.GetString("Browse"),
			});

			string sFolder = null;
			if(result == DialogPrompt.PromptResult.CustomButton3) { //OK
				sFolder = App.BackupPath;
			}
			else if(result == DialogPrompt.PromptResult.CustomButton1) {
				DialogFolderBrowser dialog = new DialogFolderBrowser();
				// The browser starts in the configured backup folder when it exists, and in the
				// default backup folder otherwise.
				if(Directory.Exists(App.BackupPath)) {
					dialog.Folder = App.BackupPath;
				}
				else {
					dialog.Folder = App.DefaultBackupPath;
				}
				if(dialog.ShowDialog(ParentWindow)) {
					sFolder = dialog.Folder;
				}
			}

			if(sFolder != null) {
				// The callback refreshes the page's frame after CreateBackup reports through it.
				CreateBackup(true, (o, args) => {
					RefreshFrame();
				}, sFolder);
			}
		}

		private void ButtonRestoreDatabase_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonRestoreDatabase_Click()");

			// Restoring needs a valid backup folder. Without one the user is told and no dialog
			// with choices appears.
			if(!App.ValidateDirectory(App.BackupPath)) {
				Log.d(TAG, "RestoreBackup() Failed, unable to locate backup folder");
				DialogPrompt.Show(App.GetString("UnableToLocateBackupFolder"), DialogPrompt.PromptType.OK);
				return;
			}

			List<RestoreDatabaseOption> options = new List<RestoreDatabaseOption>();

			string[] sBackups = null;
			// Only files directly inside the backup folder are considered, not subfolders.
			sBackups = Directory.GetFiles(App.BackupPath);

			if(sBackups != null && sBackups.Length > 0) {
				foreach(string sFile in sBackups) {
					string sFileName = System.IO.Path.GetFileName(sFile);
					if(sFileName.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase)) {
						// Only .zip files whose names start with "Backup " or "AutoBackup"
						// (case-insensitive) are offered, and zero-length files are skipped.
						if(sFileName.StartsWith("Backup ", StringComparison.InvariantCultureIgnoreCase) ||
							sFileName.StartsWith("AutoBackup", StringComparison.InvariantCultureIgnoreCase)) {
							RestoreDatabaseOption option = new RestoreDatabaseOption(sFile);
							if(option.FileSize > 0) {
								options.Add(option);
							}
						}
					}
				}

				// The comparer returns 1 when item1 is older, so the list is sorted newest first.
				// For example, backups dated day 3 and day 5 sort as day 5, then day 3.
				// options[0], the newest, becomes the default selection.
				options.Sort((RestoreDatabaseOption item1, RestoreDatabaseOption item2) => {
					return item1.LastModified < item2.LastModified ? 1 : item1.LastModified > item2.LastModified ? -1 : 0;
				});
			}
			
			// The Browse option is only offered when the folder has at least one matching backup.
			// With none, only the "no backups" prompt appears.
			if(options.Count > 0) {
				object comboOptionSelected = options[0];
				DialogPrompt.ShowParameters parameters = new DialogPrompt.ShowParameters();
				parameters.Message = App.GetString("RestoreDatabase");
				parameters.Title = App.GetString("AppName");
				parameters.Prompt = DialogPrompt.PromptType.Custom;
				parameters.ComboOptions = options;
				parameters.ComboItemTemplate = (DataTemplate) FindResource("RestoreDatabaseItemTemplate");
				parameters.ComboOptionSelected = comboOptionSelected;
				parameters.Width = -1;
				parameters.CustomButtonText3 = App.GetString("OK");
				parameters.CustomButtonText2 = App.GetString("Cancel");
				parameters.CustomButtonText1 = App.GetString("Browse");
				DialogPrompt.PromptResult result = DialogPrompt.Show(parameters);

				string sFileName = null;
				if(result == DialogPrompt.PromptResult.CustomButton3) { //OK
					// The prompt writes the user's combo choice back into
					// parameters.ComboOptionSelected, so the value is read again after Show
					// returns.
					comboOptionSelected = parameters.ComboOptionSelected;
					sFileName = ((RestoreDatabaseOption) comboOptionSelected).FileName;
				}
				else if(result == DialogPrompt.PromptResult.CustomButton1) {
					OpenFileDialog ofd = new OpenFileDialog();
					ofd.DefaultExt = "*.zip";  
					// Browsing accepts either a backup .zip or a bare .db file.
					ofd.Filter = "Backup Files (*.zip)|*.zip|Database Files (*.db)|*.db";
					if(ofd.ShowDialog() == true) {
						sFileName = ofd.FileName;
					}
				}
				if(sFileName != null) {
					if(DialogPrompt.Show(App.GetString("RestoreDatabaseVerify"), DialogPrompt.PromptType.OKCancel) == DialogPrompt.PromptResult.OK) {
						DialogDelayBox delayBox = new DialogDelayBox(App.GetString("RestoringBackup"), ParentWindow);

						// The task packs two results into a list, because a lambda cannot return
						// an out value. Index 0 is RestoreBackup's return value and index 1 is its
						// restoreFailed output.
						Task.Run(() => {
							bool restoreFailed = false;
							bool bReturnDecrypted = BackupHelper.RestoreBackup(sFileName, out restoreFailed);
							return new List<bool> { bReturnDecrypted, restoreFailed };
						})
							.ContinueWith(T => {
								List<bool> restoreResults = T.Result;
								bool bReturnDecrypted = restoreResults[0];
								bool restoreFailed = restoreResults[1];
								delayBox.Close();
								UpdateRecordCounts();
								if(bReturnDecrypted) {
									DialogPrompt.Show(App.GetString("RestoreSuccessful"), DialogPrompt.PromptType.OK);
								}
								else {
									DialogPrompt.Show(App.GetString("RestoreFailed"), DialogPrompt.PromptType.OK);
								}
								// When the restore leaves no database open and restoreFailed is
								// set, the app's open-encrypted-database prompt is shown.
								if(App.DB == null) {
									if(restoreFailed) {
										App.CurrentApp.ShowOpenEncryptedDatabasePrompt();
									}
								}
								RefreshFrame();
							}, TaskScheduler.FromCurrentSynchronizationContext());
						// ShowDialog blocks after the task has started. Its message loop lets the
						// UI continuation run and close the box.
						delayBox.ShowDialog();
					}
				}
			}
			else {
				DialogPrompt.Show(App.GetString("NoBackupsFound"), DialogPrompt.PromptType.OK);
			}
		}

		/// <summary>
		/// Does nothing when no database is open. Otherwise the counting runs on the thread pool
		/// and the text is set on the UI thread. Both tasks go into RunningTasks.
		/// </summary>
		private void UpdateRecordCounts() {
			if(App.DB == null || !App.DB.IsOpen) {
				Log.d(TAG, "UpdateRecordCounts() failed, db not open");
				return;
			}

			Log.d(TAG, "UpdateRecordCounts()");
			Task<string> task = Task.Run(() => {
				Log.d(TAG, "UpdateRecordCounts() Thread start");
				string sCountList = "";
				long contactCount = 0;
				long eventCount = 0;
				long taskCount = 0;
				long memoCount = 0;
				long categoryCount = 0;
				long historyCount = 0;
				long expenseCount = 0;
				long dealCount = 0;

				// The open check is repeated inside the task, because the database can be closed
				// between scheduling and running it.
				if(App.DB == null || !App.DB.IsOpen) {
					return "";
				}

				contactCount = App.DB.Contacts.GetRecordCount(null, null, App.DB.Contacts.IsTableLarge);
				eventCount = App.DB.Events.GetRecordCount(null, null, App.DB.Contacts.IsTableLarge);
				taskCount = App.DB.Tasks.GetRecordCount(null, null, App.DB.Contacts.IsTableLarge);
				// Memos, histories, expenses and deals are only counted when their feature
				// preference is on. Otherwise their count stays 0 and no line is written for them.
				if(Prefs.Memos.UseMemos) {
					memoCount = App.DB.Memos.GetRecordCount(null, null, App.DB.Contacts.IsTableLarge);
				}
				// Categories are counted only where clxdeleted and specialCode are both "0",
				// passed as query parameters.
				categoryCount = App.DB.Categories.GetRecordCount("clxdeleted=? AND specialCode=?", new string[] { "0", "0" }, App.DB.Categories.IsTableLarge);
				if(Prefs.Histories.UseHistories) {
					historyCount = App.DB.Histories.GetRecordCount(null, null, App.DB.Contacts.IsTableLarge);
				}
				if(Prefs.Expenses.UseExpenses) {
					expenseCount = App.DB.Expenses.GetRecordCount(null, null, App.DB.Contacts.IsTableLarge);
				}
				if(Prefs.Deals.UseDeals) {
					dealCount = App.DB.Deals.GetRecordCount(null, null, App.DB.Contacts.IsTableLarge);
				}
				// Lines follow a fixed order: contacts, events, tasks, memos, histories, expenses,
				// deals, categories. Zero counts are omitted. Example: 12 contacts, 0 events and 3
				// tasks give two lines, and all zeros give an empty string.
				if(contactCount > 0) {
					// The separator goes in only before a second or later line, so the text never
					// starts with a line break.
					if(!string.IsNullOrEmpty(sCountList)) {
						sCountList += "\r\n";
					}
					sCountList += App.GetString("RecordCountContacts", contactCount.ToString());
				}
				if(eventCount > 0) {
					if(!string.IsNullOrEmpty(sCountList)) {
						sCountList += "\r\n";
					}
					sCountList += App.GetString("RecordCountEvents", eventCount.ToString());
				}
				if(taskCount > 0) {
					if(!string.IsNullOrEmpty(sCountList)) {
						sCountList += "\r\n";
					}
					sCountList += App.GetString("RecordCountTasks", taskCount.ToString());
				}
				if(memoCount > 0) {
					if(!string.IsNullOrEmpty(sCountList)) {
						sCountList += "\r\n";
					}
					sCountList += App.GetString("RecordCountMemos", memoCount.ToString());
				}
				if(historyCount > 0) {
					if(!string.IsNullOrEmpty(sCountList)) {
						sCountList += "\r\n";
					}
					sCountList += App.GetString("RecordCountHistories", historyCount.ToString());
				}
				if(expenseCount > 0) {
					if(!string.IsNullOrEmpty(sCountList)) {
						sCountList += "\r\n";
					}
					sCountList += App.GetString("RecordCountExpenses", expenseCount.ToString());
				}
				if(dealCount > 0) {
					if(!string.IsNullOrEmpty(sCountList)) {
						sCountList += "\r\n";
					}
					sCountList += App.GetString("RecordCountDeals", dealCount.ToString());
				}
				if(categoryCount > 0) {
					if(!string.IsNullOrEmpty(sCountList)) {
						sCountList += "\r\n";
					}
					sCountList += App.GetString("RecordCountCategories", categoryCount.ToString());
				}
				Log.d(TAG, "UpdateRecordCounts() Thread end");
				return sCountList;
			});
			RunningTasks.Add(task);
			
			Task uiTask = null;
			// Runs on the synchronization context captured on the UI thread, so the setter's
			// change notification reaches the bindings there.
			uiTask = task.ContinueWith(t => {
				RecordCountText = t.Result;
			}, TaskScheduler.FromCurrentSynchronizationContext());
			RunningTasks.Add(uiTask);
		}

		private string _RecordCountText;
		public string RecordCountText {
			get => _RecordCountText;
			set {
				_RecordCountText = value;
				OnPropertyChanged("RecordCountText");
			}
		}
		
		/// <summary>
		/// Assigning this property, from code or through a two-way binding, opens the database in
		/// the assigned folder through OpenDatabase.
		/// </summary>
		public string CurrentDataPath {
			get {
				return App.AppDataPath;
			}
			set {
				OpenDatabase(value);
			}
		}

		/// <summary>
		/// Describes one file, a backup zip or a database file, for both the restore chooser and
		/// the recent-database list. The constructor reads size, folder and date from disk.
		/// </summary>
		public class RestoreDatabaseOption {
			public string FileName { get; set; }
			public DateTime LastModified { get; set; } = DateTime.MinValue;
			public long FileSize { get; set; }
			public string FolderName { get; set; }
			public string Path { get; set; }

			public RestoreDatabaseOption(string sFileName) {
				FileName = sFileName;
				FileSize = new FileInfo(sFileName).Length;
				Path = System.IO.Path.GetDirectoryName(sFileName);
				// FolderName is the last segment of the containing folder. For example,
				// C:\Data\Work\file.db gives "Work".
				FolderName = new DirectoryInfo(Path).Name;
				// For files named like backups, the date comes from the zip's BackupFileInfo. Any
				// exception is swallowed, so the file-time fallback below still applies.
				try {
					string sFile = System.IO.Path.GetFileName(sFileName);
					if(sFile.StartsWith("Backup ", StringComparison.InvariantCultureIgnoreCase) ||
						sFile.StartsWith("AutoBackup", StringComparison.InvariantCultureIgnoreCase)) {
						if(sFile.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase)) {
							BackupHelper.BackupFileInfo backupInfo = new BackupHelper.BackupFileInfo(sFileName);
							LastModified = backupInfo.CreateDate;
						}
					}
				}
				catch { }
				// DateTime.MinValue marks that no backup date was obtained, so the file's last
				// write time is used.
				if(LastModified == DateTime.MinValue) {
					LastModified = File.GetLastWriteTime(sFileName);
				}
			}
		}

		private List<RestoreDatabaseOption> _DatabaseMRU;
		public List<RestoreDatabaseOption> DatabaseMRU {
			get => _DatabaseMRU;
		}

		/// <summary>
		/// A full load checks each folder in Prefs.App.LastDatabaseMRU for the plain database file
		/// first and then the encrypted one. It keeps the folders that have either file and writes
		/// the pruned list back. A quick load checks only the first entry and never writes the
		/// preference. Either way the field is replaced without a notification; callers raise it.
		/// </summary>
		private void LoadDatabaseMRU(bool bFullLoad = true) {
			Log.d(TAG, "DatabaseMRU START");
			List<RestoreDatabaseOption> mru = new List<RestoreDatabaseOption>();
			if(bFullLoad) {
				List<string> list = Prefs.App.LastDatabaseMRU;
				List<string> newAppList = new List<string>();
				if(list != null) {
					foreach(string item in list) {
						string itemFileName = null;
						if(File.Exists(Path.Combine(item, App.DatabaseFile))) {
							itemFileName = Path.Combine(item, App.DatabaseFile);
						}
						else if(File.Exists(Path.Combine(item, App.DatabaseEncryptedFile))) {
							itemFileName = Path.Combine(item, App.DatabaseEncryptedFile);
						}

						if(!string.IsNullOrWhiteSpace(itemFileName)) {
							mru.Add(new RestoreDatabaseOption(itemFileName));
							newAppList.Add(item);
						}
						else {
							// Database reference no longer exists. Do not add to MRU.
							Log.d(TAG, "DatabaseMRU Removing some item: " + item);
						}
					}
					// The counts differ only when an entry was dropped, so the preference is
					// rewritten only after pruning.
					if(newAppList != null && list != null && newAppList.Count != list.Count) {
						Prefs.App.LastDatabaseMRU = newAppList;
					}
				}
			}
			else {
				List<string> list = Prefs.App.LastDatabaseMRU;
				if(list != null && list.Count > 0) {
					string item = list[0];
					string itemFileName = null;
					if(File.Exists(Path.Combine(item, App.DatabaseFile))) {
						itemFileName = Path.Combine(item, App.DatabaseFile);
					}
					else if(File.Exists(Path.Combine(item, App.DatabaseEncryptedFile))) {
						itemFileName = Path.Combine(item, App.DatabaseEncryptedFile);
					}

					if(!string.IsNullOrWhiteSpace(itemFileName)) {
						mru.Add(new RestoreDatabaseOption(itemFileName));
					}
				}
			}
			_DatabaseMRU = mru;
			Log.d(TAG, "DatabaseMRU END (" + ((_DatabaseMRU != null) ? _DatabaseMRU.Count : 0) + " items)");
		}

		private List<BaseOption<long>> _AutoBackupIntervals;
		/// <summary>
		/// Built on the first read and cached. Each option pairs a localized label with its stored
		/// value: 0 for never, 1 for once per day, 7 for once per week.
		/// </summary>
		public List<BaseOption<long>> AutoBackupIntervals {
			get {
				if(_AutoBackupIntervals == null) {
					_AutoBackupIntervals = new List<BaseOption<long>>();
					_AutoBackupIntervals.Add(new BaseOption<long>(App.GetString("Never"), 0));
					_AutoBackupIntervals.Add(new BaseOption<long>(App.GetString("OncePerDay"), 1));
					_AutoBackupIntervals.Add(new BaseOption<long>(App.GetString("OncePerWeek"), 7));
				}
				return _AutoBackupIntervals;
			}
		}

		private List<BaseOption<long>> _AutoBackupLimits;
		/// <summary>
		/// Built on the first read and cached, offering limits of 5, 10, 20 and 50 backups.
		/// </summary>
		public List<BaseOption<long>> AutoBackupLimits {
			get {
				if(_AutoBackupLimits == null) {
					_AutoBackupLimits = new List<BaseOption<long>>();
					_AutoBackupLimits.Add(new BaseOption<long>(App.GetString("Backups5"), 5));
					_AutoBackupLimits.Add(new BaseOption<long>(App.GetString("Backups10"), 10));
					_AutoBackupLimits.Add(new BaseOption<long>(App.GetString("Backups20"), 20));
					_AutoBackupLimits.Add(new BaseOption<long>(App.GetString("Backups50"), 50));
				}
				return _AutoBackupLimits;
			}
		}

		private void ButtonUserManagement_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonUserManagement_Click()");
			UserManagementPage.ShowAsDialog(ParentWindow);
			// Once the dialog closes, multi-user mode is switched on if any user records now
			// exist. The login state is then checked against the new setting.
			if(!Prefs.App.MultiUserEnabled && App.DB.Users.GetRecordCount() > 0) {
				Prefs.App.MultiUserEnabled = true;
			}
			VerifyUserLoggedIn();
		}
		
		private void ButtonLogout_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonLogout_Click()");
			// Logs the current user out, then asks for a new login.
			App.Logout(true);

			App.ShowLoginPrompt();
		}

		/// <summary>
		/// An empty preference means the default backup folder. The chosen and the stored folders
		/// are both turned into null when they equal the default, so choosing the default while
		/// already on it counts as no change. On a change, all backup files move to the new folder
		/// and the preference is saved. The old folder is deleted if it is left empty.
		/// </summary>
		private void ButtonBackupLocation_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonBackupLocation_Click()");
			string sPrefBackupFolder = Prefs.App.BackupFolder;
			string sFolder = null;
			DialogFolderBrowser dialog = new DialogFolderBrowser();
			if(Directory.Exists(App.BackupPath)) {
				dialog.Folder = App.BackupPath;
			}
			dialog.Title = App.GetString("BackupLocation");
			if(dialog.ShowDialog(ParentWindow)) {
				string sSelected = dialog.Folder;
				if(!string.IsNullOrEmpty(sSelected)) {
					sFolder = sSelected;

					if(Utility.IsPathEqual(sFolder, App.DefaultBackupPath)) {
						sFolder = null;
					}
					if(Utility.IsPathEqual(sPrefBackupFolder, App.DefaultBackupPath)) {
						sPrefBackupFolder = null;
					}

					if(!Utility.IsPathEqual(sFolder, sPrefBackupFolder)) {
						// Kept before sFolder is replaced by the default path, so the preference
						// stores null when the default is chosen.
						string newBackupFolder = sFolder;
						if(string.IsNullOrEmpty(sFolder)) {
							sFolder = App.DefaultBackupPath;
						}

						if(string.IsNullOrEmpty(sPrefBackupFolder)) {
							sPrefBackupFolder = App.DefaultBackupPath;
						}

						List<BackupHelper.BackupFileInfo> files = BackupHelper.AllBackupFiles;
						List<string> sourceFiles = new List<string>();
						foreach(BackupHelper.BackupFileInfo item in files) {
							sourceFiles.Add(item.File);
						}

						// The file moves happen before the preference is saved. Example: the
						// default folder in use and D:\Backups chosen moves the files to
						// D:\Backups and stores D:\Backups.
						App.MoveFiles(sourceFiles, sFolder);
						Prefs.App.BackupFolder = newBackupFolder;

						if(Utility.IsFolderEmpty(sPrefBackupFolder) && Directory.Exists(sPrefBackupFolder)) {
							Directory.Delete(sPrefBackupFolder);
						}
					}
				}
			}
		}

		private void App_OnPreferenceChanged(object source, Prefs.BasePrefs.PreferenceChangedArgs e) {
			Log.d(TAG, "App_OnPreferenceChanged(" + e.Name + ")");
			// Preference names are matched exactly and case-sensitively. Names not listed are
			// ignored here.
			if(e.Name.Equals("sharedDatabase")) {
				OnSharedDatabaseChanged();
			}
			else if(e.Name.Equals("multiUserEnabled")) {
				OnMultiUserEnabledChanged();
			}
			else if(e.Name.Equals("multiUserMultipleOwners")) {
				OnMultiUserMultipleOwnersChanged();
			}
			else if(e.Name.Equals("multiUserDefaultOwnerToUser")) {
				OnMultiUserDefaultOwnerToUserChanged();
			}
			else if(e.Name.Equals("optimizeLargeDBSearches")) {
				OnOptimizeLargeDBSearchesChanged();
			}
		}

		private void General_OnPreferenceChanged(object source, Prefs.BasePrefs.PreferenceChangedArgs e) {
			// Unlike the App handler, this match ignores case. Turning owner notifications off
			// clears those already stored in the database.
			if(e.Name.Equals("notifyWhenNewRecordsForOwner", StringComparison.InvariantCultureIgnoreCase)) {
				if(!Prefs.General.NotifyWhenNewRecordsForOwner) {
					App.DB.ClearNotifications();
				}
			}
		}

		private void OnSharedDatabaseChanged() {
			Log.d(TAG, "OnSharedDatabaseChanged()");
			// After the shared-database flag changes, the database re-checks its WAL mode and the
			// app reloads its preferences.
			App.DB.VerifyWALMode();

			App.CurrentApp?.LoadPreferences();
		}

		/// <summary>
		/// A logged-in user who is limited or read-only cannot turn multi-user mode off: the
		/// preference is written back to true. Enabling it also turns SharedDatabase on. If no
		/// users exist yet, user management opens, and the mode is switched off again if the user
		/// creates none.
		/// </summary>
		private void OnMultiUserEnabledChanged() {
			Log.d(TAG, "OnMultiUserEnabledChanged()");

			if(App.CurrentUserID != 0) {
				if(IsUserLimited || IsUserReadOnly) {
					if(!Prefs.App.MultiUserEnabled) {
						// Can only be turned off by a master level owner
						DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
						Prefs.App.MultiUserEnabled = true;
						return;
					}
				}
			}

			if(Prefs.App.MultiUserEnabled) {
				Prefs.App.SharedDatabase = true;
			}

			if(Prefs.App.MultiUserEnabled && App.DB.Users.GetRecordCount() == 0) {
				UserManagementPage.ShowAsDialog(ParentWindow);
				if(App.DB.Users.GetRecordCount() == 0) {
					Prefs.App.MultiUserEnabled = false;
				}
				else {
					VerifyUserLoggedIn();
				}
			}
			else {
				VerifyUserLoggedIn();
			}
		}

		private void OnMultiUserMultipleOwnersChanged() {
			Log.d(TAG, "OnMultiUserMultipleOwnersChanged()");
			
			if(App.CurrentUserID != 0) {
				if(IsUserLimited || IsUserReadOnly) {
					// The current value is compared with the load-time snapshot. For a limited or
					// read-only user, negating the flag restores it to the snapshot.
					if(Prefs.App.MultiUserMultipleOwners != MultiUserMultipleOwnersExisting) {
						DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
						Prefs.App.MultiUserMultipleOwners = !Prefs.App.MultiUserMultipleOwners;
						return;
					}
				}
			}
		}
		
		private void OnMultiUserDefaultOwnerToUserChanged() {
			Log.d(TAG, "OnMultiUserDefaultOwnerToUserChanged()");

			if(App.CurrentUserID != 0) {
				if(IsUserLimited || IsUserReadOnly) {
					// The same rule as for multiple owners, applied to the default-owner
					// preference and its snapshot.
					if(Prefs.App.MultiUserDefaultOwnerToUser != MultiUserDefaultOwnerToUserExisting) {
						DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
						Prefs.App.MultiUserDefaultOwnerToUser = !Prefs.App.MultiUserDefaultOwnerToUser;
						return;
					}
				}
			}
		}

		/// <summary>
		/// The scan and the condensing both run on the UI thread, each under a non-modal delay box.
		/// The orphan figure adds orphaned attachments, attachments missing records and duplicates
		/// on the same record. Example: 2 + 1 + 0 gives 3.
		/// </summary>
		private void ButtonCondenseAttachments_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonCondenseAttachments_Click()");

			DialogDelayBox delayDlg = new DialogDelayBox(App.GetString("AttachmentCondenseMessageReading"), ParentWindow);
			delayDlg.Show();
			Database.Database.AttachmentCondenseInfo info = App.DB.BuildCondenseAttachmentsInfo();
			delayDlg.Close();
			if(info != null) {
				string sMessage = "";
				DialogPrompt.PromptType promptType = DialogPrompt.PromptType.YesNo;

				int iOrphanCount = (info.OrphanedAttachments != null) ? info.OrphanedAttachments.Count : 0;
				if(info.AttachmentsMissingRecords != null && info.AttachmentsMissingRecords.Count > 0) {
					iOrphanCount += info.AttachmentsMissingRecords.Count;
				}
				if(info.AttachmentsDuplicatedOnSameRecords != null && info.AttachmentsDuplicatedOnSameRecords.Count > 0) {
					iOrphanCount += info.AttachmentsDuplicatedOnSameRecords.Count;
				}

				sMessage += App.GetString("AttachmentCondenseMessageAttachmentCount", info.TotalAttachments.ToString()) + "\r\n";
				sMessage += App.GetString("AttachmentCondenseMessageAttachmentsToMerge", info.TotalToMerge.ToString()) + "\r\n";
				sMessage += App.GetString("AttachmentCondenseMessageAttachmentOrphanCount", iOrphanCount.ToString()) + "\r\n";

				// A Yes/No question is asked only when there is something to condense or an orphan
				// to remove. Otherwise an OK-only prompt is shown, which cannot return Yes, so
				// nothing runs.
				if((info.AttachmentsToCondense != null && info.AttachmentsToCondense.Count > 0) || iOrphanCount > 0) {
					sMessage += "\r\n" + App.GetString("AttachmentCondenseMessageVerifyPrompt");
				}
				else {
					// no action to perform, just act as an OK/Acknowledgement message
					sMessage += "\r\n" + App.GetString("AttachmentCondenseMessageNoAttachmentsToCondense");
					promptType = DialogPrompt.PromptType.OK;
				}

				if(DialogPrompt.Show(sMessage, promptType) == DialogPrompt.PromptResult.Yes) {
					if(promptType == DialogPrompt.PromptType.YesNo) {
						DialogDelayBox delayDlg2 = new DialogDelayBox(App.GetString("AttachmentCondenseMessageCondensing"), ParentWindow);
						delayDlg2.Show();
						App.DB.CondenseAttachments(info);
						delayDlg2.Close();

						DialogPrompt.Show(App.GetString("AttachmentCondenseMessageComplete"), DialogPrompt.PromptType.OK);
					}
				}
			}
		}

		/// <summary>
		/// On a worker thread this compacts contact notes when that table is in use, then removes
		/// marked-deleted records from every table, then vacuums. The modal delay box stays open
		/// until the continuation on TaskSchedulerUI closes it.
		/// </summary>
		private void ButtonCompactDatabase_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonCompactDatabase_Click()");

			DialogDelayBox delayDlg = new DialogDelayBox(App.GetString("CompactingDatabase"), ParentWindow);
			Task.Run(() => {
				if(Prefs.Contacts.UseContactNotesTable) {
					App.DB.CompactContactNotes();
				}

				foreach(BaseTable table in App.DB.AllTables) {
					// The cutoff passed is DateTime.MaxValue, the largest representable date.
					table.RemoveRecordsMarkedDeleted(DateTime.MaxValue);
				}
				App.DB.Vacuum();
			}).ContinueWith(T => {
				delayDlg.Close();
				DialogPrompt.Show(App.GetString("CompactComplete"), DialogPrompt.PromptType.OK);
			}, TaskSchedulerUI);
			delayDlg.ShowDialog();
		}

		private void ButtonChangePasswordOfCurrentUser_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonChangePasswordOfCurrentUser_Click()");

			// The user must first re-enter the current password, which is checked against
			// App.LastUserName. Only then is the new one stored for App.CurrentUserID.
			DialogPasswordSet.DialogPasswordSetResult result = DialogPasswordSet.ShowPrompt(App.CurrentApp?.MainWindow, true);
			if(result != null && result.Result) {
				bool bValidUser = false;
				long iUserID = 0;
				string sName;
				DateTime lastloggedinHH;
				Users.UserLevel Level;

				if(App.DB.Users.CheckUsernameAndPassword(App.LastUserName, result.PasswordForVerification, out iUserID,
					out sName, out lastloggedinHH, out Level)) {
					bValidUser = true;
				}

				if(bValidUser) {
					string sPassword = result.Password;
					Dictionary<string, object> recordValues = new Dictionary<string, object>();
					DateTime modified = DateTime.UtcNow;
					
					// A blank new password stores salt 0 and an empty password. Any other password
					// gets a fresh salt and is stored only as its hash with that salt.
					if(!string.IsNullOrWhiteSpace(sPassword)) {
						int salt = Database.Database.GenerateSalt();
						recordValues["salt"] = (long) salt;
						recordValues["password"] = Database.Database.HashPassword(sPassword, salt);
					}
					else {
						recordValues["salt"] = 0;
						recordValues["password"] = "";
					}
					// The modification time is taken in UTC and converted with
					// BaseTable.ToDateTime before it is stored.
					recordValues["modifiedHH"] = BaseTable.ToDateTime(modified, true);
					
					App.DB.Users.UpdateRecord(App.CurrentUserID, recordValues);
					DialogPrompt.Show(App.GetString("PasswordSet"), DialogPrompt.PromptType.OK);
				}
				else {
					DialogPrompt.Show(App.GetString("InvalidPassword"), DialogPrompt.PromptType.OK);
				}
			}
		}

		/// <summary>
		/// Keystrokes in the search-limit box are checked by VerifyNumber against the whole range
		/// of long.
		/// </summary>
		private void TextBoxLimitSearches_PreviewTextInput(object sender, TextCompositionEventArgs e) {
			Log.d(TAG, "TextBoxLimitSearches_PreviewTextInput()");
			((System.Windows.Controls.TextBox) e.Source).VerifyNumber(e, long.MinValue, long.MaxValue);
		}
		
		private void OnOptimizeLargeDBSearchesChanged() {
			Log.d(TAG, "OnOptimizeLargeDBSearchesChanged()");
			// Turning the large-database search optimization on also turns off the birthday and
			// anniversary display. Turning it off leaves those settings as they are.
			if(Prefs.App.OptimizeLargeDBSearches) {
				Log.d(TAG, "OnOptimizeLargeDBSearchesChanged() disabling birthdays/anniversaries");
				Prefs.Events.BirthdaysShow = false;
				Prefs.Events.AnniversariesShow = false;
			}
		}

		private void ButtonExportPreferences_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonExportPreferences_Click()");
			try {
				if(!Directory.Exists(App.PreferencesPath)) {
					Directory.CreateDirectory(App.PreferencesPath);
				}

				DateTime dt = DateTime.Now;
				// Hours, minutes and seconds are separated by underscores instead of colons, which
				// Windows file names do not allow.
				string sFormat = "yyyy-MM-dd HH_mm_ss";
				string sFile = "preferences_export_" + dt.ToString(sFormat) + ".txt";

				sFile = Path.Combine(App.PreferencesPath, sFile);

				// On success the preferences folder is opened in the shell. Exceptions anywhere in
				// the handler are only logged, with no prompt to the user.
				if(Prefs.Export(sFile)) {
					Process.Start(App.PreferencesPath);
				}
				else {
					DialogPrompt.Show(App.GetString("PreferencesExportFailed"), DialogPrompt.PromptType.OK);
				}
			}
			catch(Exception ex) {
				Log.e(TAG, "ButtonExportPreferences_Click", ex);
			}
		}

		private void ButtonImportPreferences_Click(object sender, RoutedEventArgs e) {
			Log.d(TAG, "ButtonImportPreferences_Click()");
			try {
				if(!Directory.Exists(App.PreferencesPath)) {
					Directory.CreateDirectory(App.PreferencesPath);
				}

				string sFileName = null;
				OpenFileDialog ofd = new OpenFileDialog();
				ofd.DefaultExt = "*.txt";  
				ofd.Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
				// The picker starts in the preferences folder, which is created first if missing.
				// The chosen file is imported only if it still exists when checked.
				ofd.InitialDirectory = App.PreferencesPath;
				if(ofd.ShowDialog() == true) {
					sFileName = ofd.FileName;
				}

				if(sFileName != null) {
					if(File.Exists(sFileName)) {
						if(Prefs.Import(sFileName)) {
							DialogPrompt.Show(App.GetString("PreferencesImported"), DialogPrompt.PromptType.OK);
						}
						else {
							DialogPrompt.Show(App.GetString("PreferencesImportFailed"), DialogPrompt.PromptType.OK);
						}
					}
				}
			}
			catch(Exception ex) {
				Log.e(TAG, "ButtonImportPreferences_Click", ex);
			}
		}

		/// <summary>
		/// With a user logged in, the user is logged out only when multi-user mode is off. With no
		/// user logged in, a login prompt appears only when the product supports multi-user, the
		/// preference is on and at least one user record exists.
		/// </summary>
		protected void VerifyUserLoggedIn() {
			if(App.CurrentUserID != 0) {
				if(!Prefs.App.MultiUserEnabled) {
					App.Logout();
				}
				return;
			}
			if(!Product.IsMultiUserSupported) {
				return;
			}
			if(!Prefs.App.MultiUserEnabled) {
				return;
			}
			Log.d(TAG, "VerifyUserLoggedIn()");

			if(App.CurrentUserID == 0 && App.DB.Users.GetRecordCount() > 0) {
				App.ShowLoginPrompt();
			}
			else if(App.CurrentUserID != 0 && !App.DB.Users.IsRecord(App.CurrentUserID)) {
				App.Logout();
				App.ShowLoginPrompt();
			}
		}
	}
}
