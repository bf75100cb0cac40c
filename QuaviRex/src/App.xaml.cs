/*
 * Hosts application-wide behaviour that the rest of the program reaches through the App instance
 * and its static members: shutting down, rotating the desktop background picture, confirming event
 * deletions, tracking floating dialog windows, keeping the startup registry entry, running upgrade
 * steps and unlocking an encrypted database. Background work runs on thread-pool tasks or timers
 * and hands results back through a TaskScheduler taken from the calling thread's synchronization
 * context. Encryption auto-lock shares TimeoutLock, EncryptionTimeoutTime and
 * EncryptionTimeoutTimer between TouchEncryptionTimeout and its timer callback. Private-record
 * masking shares PrivacyExpiration and PrivacyTimeoutTimer between its touch method, its callback
 * and the password prompt.
 */
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages;
using QuaviRex.Prefs;
using H.NotifyIcon;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace QuaviRex
{
	public partial class App : Application, INotifyPropertyChanged
	{
		/// <summary>
		/// Closes each open window except those whose type name contains "WpfTap", letting every
		/// DialogWindow save its floating window info first. It then hides the tray icon and stops
		/// a running SyncHelper sync. The process is ended with Environment.Exit(0) when no window
		/// was closed or when ShowTrayOnLaunch is set.
		/// </summary>
		public void CloseApplication()
		{
			bool bClosedWindow = false;

			foreach (Window window in Windows)
			{
				if (window.GetType().FullName.IndexOf("WpfTap", StringComparison.InvariantCultureIgnoreCase) >= 0) // engine view dock hack
				{
					continue;
				}

				if (window is DialogWindow)
				{
					DialogWindow dw = (DialogWindow)window;
					// Saved before Close, while the window and its page still exist.
					if (dw.PageDialog != null) dw.PageDialog.SaveFloatingWindowInfo();
				}

				window.Close();
				bClosedWindow = true;
			}

			if (MainWindow != null)
			{
				MainWindow.Close();
				bClosedWindow = true;
			}

			if (TaskbarHelper != null && TaskbarHelper.Visibility == Visibility.Visible)
			{
				TaskbarHelper.Visibility = Visibility.Collapsed;
			}

			if (Product.IsLiveDeskCal && SyncHelper.IsRunning)
			{
				SyncHelper.ExitSyncLiveDeskCal(0);
			}

			if (bClosedWindow == false || ShowTrayOnLaunch == true)
			{
				System.Environment.Exit(0);
			}
		}

		/// <summary>
		/// Lists the files directly inside BackgroundPicturePath whose extension matches one of
		/// those listed, ignoring case; subfolders are not searched. A new list is built on every
		/// read, so callers may change it freely.
		/// </summary>
		public List<string> BackgroundPictureFiles
		{
			get
			{
				string[] cFiles = Directory.GetFiles(BackgroundPicturePath);
				List<string> cList = new List<string>();
				foreach (string sFile in cFiles)
				{
					if (sFile.EndsWith(".bmp", StringComparison.InvariantCultureIgnoreCase) ||
						sFile.EndsWith(".gif", StringComparison.InvariantCultureIgnoreCase) ||
						sFile.EndsWith(".ico", StringComparison.InvariantCultureIgnoreCase) ||
						sFile.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase) ||
						sFile.EndsWith(".jpeg", StringComparison.InvariantCultureIgnoreCase) ||
						sFile.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase) ||
						sFile.EndsWith(".tiff", StringComparison.InvariantCultureIgnoreCase) ||
						sFile.EndsWith(".wmp", StringComparison.InvariantCultureIgnoreCase)
						)
					{
						cList.Add(sFile);
					}
				}
				return cList;
			}
		}

		/// <summary>
		/// Decides by calendar days rather than elapsed hours, because both times are cut to local
		/// midnight before subtracting. Example: a last change yesterday at 23:50 and a check today
		/// at 00:10 give a span of 1, so EveryDay changes; a change six days ago gives 6, so
		/// EveryWeek still waits.
		/// </summary>
		public bool IsBackgroundChangeNeeded
		{
			get
			{
				if (Prefs.App.BackgroundPictureEnabled == false)
				{
					Log.d(TAG, "IsBackgroundChangeNeeded returning false, BackgroundPictureEnabled=false");
					return false;
				}

				bool bChange = false;

				DateTime dtNow = DateTime.Now;
				DateTime dtChanged = Prefs.App.BackgroundLastChange.ToLocalTime();
				int iSpan = 0;

				// A missing current picture forces a change under EveryDay or EveryWeek, but Never
				// still sets the result back to false below; any other mode keeps this result as
				// it is.
				if (File.Exists(BackgroundPictureFile) == false)
				{
					bChange = true;
				}

				dtNow = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, DateTimeKind.Local);
				dtChanged = new DateTime(dtChanged.Year, dtChanged.Month, dtChanged.Day, 0, 0, 0, 0, DateTimeKind.Local);
				// A clock set backwards gives a negative span, which meets neither threshold.
				iSpan = (int)(dtNow - dtChanged).TotalDays;

				switch (Prefs.App.BackgroundAutomaticallyChangeMode)
				{
					case AppPrefs.BackgroundAutomaticallyChangeOption.EveryDay:
					{
						if (iSpan >= 1) bChange = true;
						break;
					}
					case AppPrefs.BackgroundAutomaticallyChangeOption.EveryWeek:
					{
						if (iSpan >= 7) bChange = true;
						break;
					}
					case AppPrefs.BackgroundAutomaticallyChangeOption.Never:
					{
						bChange = false;
						break;
					}
				}

				return bChange;
			}
		}

		/// <summary>
		/// Does nothing until the database is open. When a change is due, it either downloads fresh
		/// pictures on a background task and then picks one, or picks one from the files already on
		/// disk.
		/// </summary>
		public void UpdateBackgroundsFromWeb(int iWaitMilliseconds = 0)
		{
			if (DB == null || DB.IsOpen == false) return;

			Log.d(TAG, "UpgradeBackgroundsFromWeb() LastBackgroundChange: " + Prefs.App.BackgroundLastChange.ToLocalTime().ToString() + ", BackgroundPictureEnabled: " + Prefs.App.BackgroundPictureEnabled.ToString() + ", BackgroundAutomaticallyChangedMode: " + Prefs.App.BackgroundAutomaticallyChangeMode.ToString());

			if (IsBackgroundChangeNeeded == true)
			{
				// Get background pictures from web
				if (Prefs.App.BackgroundDownloadEnabled == true)
				{
					// The optional wait and the download run on the thread pool; the continuation
					// runs on the synchronization context of this call, so the picture change and
					// the preference writes happen back on that thread.
					Task.Run(() =>
					{
						if (iWaitMilliseconds > 0)
							Thread.Sleep(iWaitMilliseconds);

						return BackgroundPictureHelper.DownloadBackgrounds(Prefs.App.BackgroundClearOldMode);
					}).ContinueWith((Task<bool> t) =>
					{
						// A new picture is chosen whether or not the download succeeded; only a
						// successful download stamps BackgroundLastDownload.
						UpdateBackgroundFromSettings();

						if (t.Result == true)
						{
							Prefs.App.BackgroundLastDownload = DateTime.UtcNow;
						}
					}, TaskScheduler.FromCurrentSynchronizationContext());
				}
				else
				{
					UpdateBackgroundFromSettings();
				}
			}
		}

		/// <summary>
		/// Checks IsBackgroundChangeNeeded again, so calling it when no change is due only writes a
		/// log line.
		/// </summary>
		public void UpdateBackgroundFromSettings()
		{
			if (IsBackgroundChangeNeeded == true)
			{
				Log.d(TAG, "UpdateBackgroundFromSettings() Updating background, Lastchange: " + Prefs.App.BackgroundLastChange.ToLocalTime().ToString());
				List<string> cFiles = new List<string>();
				cFiles.AddRange(CurrentApp.BackgroundPictureFiles);
				// The current picture is removed from the candidates, so a different file is
				// picked whenever another one exists.
				if (Prefs.App.BackgroundCurrentFile != null && Prefs.App.BackgroundCurrentFile.Length > 0 && cFiles.Contains(BackgroundPictureFile) == true)
				{
					cFiles.Remove(BackgroundPictureFile);
				}
				// With no candidates Next(0, 0) returns 0 and the bounds check fails, so the
				// picture stays the same, yet BackgroundLastChange is still stamped and the next
				// attempt waits a day or a week. Example: with files a, b and c and b current, a
				// and c remain, and Next(0, 2) picks index 0 or 1.
				int iRand = new Random().Next(0, cFiles.Count);
				if (iRand >= 0 && iRand < cFiles.Count && File.Exists(cFiles[iRand]) == true)
				{
					BackgroundPictureFile = cFiles[iRand];
				}
				Prefs.App.BackgroundLastChange = DateTime.UtcNow;
			}
			else
			{
				Log.d(TAG, "UpdateBackgroundFromSettings() not changing background, LastChange: " + Prefs.App.BackgroundLastChange.ToLocalTime().ToString());
			}
		}

		/// <summary>
		/// Asks for confirmation, then deletes a whole event, a single occurrence or all later
		/// occurrences, and returns true only when a delete ran. lInternalEventID names the chosen
		/// occurrence; zero means none.
		/// </summary>
		public bool DeleteEventVerify(long lEventID, long lInternalEventID)
		{
			bool bDeleted = false;
			String sMsg = null;
			String sEventName = null;
			String sCategory = null;
			bool bFound = false;

			bool bInternalFound = false;
			DateTime dtInstance = DateTime.MinValue;
			long ownerUid = 0;

			// Loads the subject, category and owner id that the prompt and the permission check
			// below use.
			using (DataTable event1 = DB.Events.GetRecord(lEventID))
			{
				if (event1 != null && event1.Rows.Count > 0)
				{
					DataRow dr = event1.Rows.Count > 0 ? event1.Rows[0] : null;
					if (dr != null)
					{
						sEventName = dr[Events.Fields.COL_SUBJECT] as String;
						sCategory = dr[Events.Fields.COL_CATEGORY] as String;
						ownerUid = (long)dr[Events.Fields.COL_USERID];
						bFound = true;
					}
				}
			}

			// don't update records if user logged in as read-only or limited user (if record not theirs)

			if (IsUserReadOnly || (IsUserLimited && ownerUid != CurrentUserID))
			{
				// Read-only users are always refused, and limited users are refused for records
				// owned by someone else. When the event was not found, ownerUid stays 0 and is
				// still compared with CurrentUserID.
				DialogPrompt.Show(GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
				return false;
			}

			if (lInternalEventID != 0)
			{
				using (DataTable internalEvent = DB.InternalEvents.GetRecord(lInternalEventID))
				{
					if (internalEvent != null && internalEvent.Rows.Count > 0)
					{
						DataRow dr = internalEvent.Rows.Count > 0 ? internalEvent.Rows[0] : null;
						if (dr != null)
						{
							// The stored start time is a UTC value converted to a DateTime and
							// then to local time; that local instance time is what the exception
							// and future-instance deletes receive.
							dtInstance = Database.BaseTable.ToDateTime((long)dr[InternalEvents.Fields.COL_START_TIME_UTC]);
							dtInstance = dtInstance.ToLocalTime();
							bInternalFound = true;
						}
					}
				}
			}

			if (bFound == true)
			{
				sMsg = GetString("DeleteConfirmationEvent", sEventName);
				// A blank category or an occurrence that could not be loaded gets a plain Yes/No
				// prompt that deletes the whole event; the user can turn this prompt off through
				// the "DeleteSingle" do-not-prompt preference.
				if (String.IsNullOrWhiteSpace(sCategory) ||
					bInternalFound == false)
				{
					if ((DialogPrompt.Show(new DialogPrompt.ShowParameters()
					{
						Message = sMsg,
						Title = GetString("AppName"),
						Prompt = DialogPrompt.PromptType.YesNo,
						ShowDoNotPromptAgain = true,
						DoNotPromptAgainPrefName = "DeleteSingle",
					}) == DialogPrompt.PromptResult.Yes))

					{
						// The event row and its internal event rows are removed together.
						DB.Events.DeleteRecord(lEventID);
						DB.DeleteInternalEventByEventID(lEventID);
						bDeleted = true;
					}
				}
				else
				{
					// Otherwise the user picks this instance, all instances or later instances;
					// any other result, such as closing the dialog, deletes nothing.
					switch (DialogPrompt.Show(new DialogPrompt.ShowParameters()
					{
						Prompt = DialogPrompt.PromptType.Custom,
						Message = sMsg,
						CustomButtonText1 = GetString("ThisInstance"),
						CustomButtonText2 = GetString("AllInstances"),
						CustomButtonText3 = GetString("FutureInstances"),
					}))
					{
						case DialogPrompt.PromptResult.CustomButton1:
						{
							// Delete this instance in a series
							DB.CreateEventException(lEventID, dtInstance);
							bDeleted = true;
							break;
						}
						case DialogPrompt.PromptResult.CustomButton2:
						{
							// Delete entire series
							DB.Events.DeleteRecord(lEventID);
							DB.DeleteInternalEventByEventID(lEventID);
							bDeleted = true;
							break;
						}
						case DialogPrompt.PromptResult.CustomButton3:
						{
							// Delete all instances after this in a series
							DB.DeleteEventFutureInstances(lEventID, dtInstance);
							bDeleted = true;
							break;
						}
					}
				}
			}

			return bDeleted;
		}

		public static bool IsFloatingWindowOpen(FloatingWindowHelper floatingWindow)
		{
			return (GetFloatingWindow(floatingWindow) != null);
		}

		/// <summary>
		/// Finds the open DialogWindow whose page carries the helper's FloatingID and returns the
		/// first match, or null. Pages with an empty FloatingID are skipped, so a helper whose ID
		/// is empty never matches an unassigned page.
		/// </summary>
		public static Window GetFloatingWindow(FloatingWindowHelper floatingWindow)
		{
			if (floatingWindow == null) return null;

			DialogWindow matchingWindow = null;
			DialogWindow window = null;

			foreach (Window w in QuaviRex.App.CurrentApp.Windows)
			{
				if (w is DialogWindow)
				{
					window = w as DialogWindow;
					if (window.PageDialog != null &&
						window.PageDialog.FloatingID != Guid.Empty &&
						window.PageDialog.FloatingID == floatingWindow.ID
						)
					{
						matchingWindow = window;
						break;
					}
				}
			}

			return matchingWindow;
		}

		/// <summary>
		/// Brings each saved floating-window entry's Memorized flag in line with whether its window
		/// is open right now. Only entries whose flag changed are written back, and the counts are
		/// then logged.
		/// </summary>
		public static void MemorizeFloatingWindows()
		{
			if (Prefs == null) return;

			List<FloatingWindowHelper> floatingWindows = Prefs.App.FloatingWindowInfos;
			if (floatingWindows == null || floatingWindows.Count == 0)
			{
				Log.d(TAG, "MemorizeFloatingWindows() No floating windows found");
				return;
			}

			Log.d(TAG, "MemorizeFloatingWindows()");
			int memorized = 0;
			int nonmemorized = 0;

			foreach (FloatingWindowHelper floatingWindow in floatingWindows)
			{
				if (floatingWindow == null)
					continue;

				if (App.IsFloatingWindowOpen(floatingWindow) == true && floatingWindow.Memorized == false)
				{
					// Update memorized value
					floatingWindow.Memorized = true;
					Prefs.App.SetFloatingWindowInfo(floatingWindow);
				}
				else if (IsFloatingWindowOpen(floatingWindow) == false && floatingWindow.Memorized == true)
				{
					// Update memorized value
					floatingWindow.Memorized = false;
					Prefs.App.SetFloatingWindowInfo(floatingWindow);
				}

				if (floatingWindow.Memorized == true)
					++memorized;
				else
					++nonmemorized;
			}

			Log.d(TAG, "MemorizeFloatingWindows() completed, " + memorized.ToString() + " memorized, " + nonmemorized.ToString() + " non-memorized");
		}

		/// <summary>
		/// Turns logging on if needed so the exception is always written. e.Handled is left unset,
		/// so WPF's normal handling of an unhandled exception still follows.
		/// </summary>
		private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			if (Log.Enabled == false) Log.Enabled = true;
			Log.e(TAG, "App Unhandled exception: " + e.Exception.ToString());
		}

		/// <summary>
		/// Reads and writes the per-user Run registry value named Product.StartupRegistryName;
		/// reading treats any non-empty value as enabled.
		/// </summary>
		public static bool LaunchOnStartup
		{
			get
			{
				const string sRunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
				string sKeyName = Product.StartupRegistryName;

				return (string.IsNullOrEmpty(RegistryHelper.GetString(Registry.CurrentUser, sRunKey, sKeyName)) == false);
			}
			set
			{
				const string sRunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
				// The command line is the quoted executable path plus flags taken from
				// preferences, not from value. Example: with PinnedShowOnBootup and
				// LaunchOnStartup both on, it becomes the quoted path followed by "
				// -showpinnedonly -tray".
				string sValue = "\"" + QuaviRex.App.AppExeFile + "\"";
				string sKeyName = Product.StartupRegistryName;

				if (Prefs.App.PinnedShowOnBootup)
				{
					sValue = sValue + " -showpinnedonly";
				}
				if (Prefs.App.LaunchOnStartup)
				{
					sValue += " -tray";
				}

				if (value == true)
				{
					RegistryHelper.SetString(Registry.CurrentUser, sRunKey, sKeyName, sValue);
				}
				else
				{
					RegistryHelper.DeleteKeyValue(Registry.CurrentUser, sRunKey, sKeyName);
				}
				Log.d(TAG, "LaunchOnStartup=" + value.ToString());
				Log.WriteToFile(Log.PersistentLogPath, "LaunchOnStartup changed to " + value.ToString());

				// Keeps the running instance's tray and shutdown behaviour in line with the new
				// setting; when CurrentApp is null only the registry changes.
				if (CurrentApp != null)
				{
					CurrentApp.ShowTrayOnLaunch = value;
					CurrentApp.UpdateShutdownMode();
				}
			}
		}

		public static void UpdateLaunchOnStartup()
		{
			if (Prefs == null)
			{
				Log.d(TAG, "UpdateLaunchOnStartup() failed, preferences not loaded");
				return;
			}

			// Either option needs the startup entry, and each set rewrites the command line with
			// the current flags.
			if (Prefs.App.LaunchOnStartup || Prefs.App.PinnedShowOnBootup)
			{
				LaunchOnStartup = true;
				Log.d(TAG, "UpdateLaunchOnStartup() enabled");
			}
			else
			{
				LaunchOnStartup = false;
				Log.d(TAG, "UpdateLaunchOnStartup() disabled");
			}
		}

		private void CheckOutlookAddinTrial()
		{
			if (DB == null || DB.IsOpen == false) return;
			// Disables the add-in only when this product does not include it, it is currently on,
			// a trial end has been stored (non-zero as a timestamp) and that UTC time has passed.
			// Both the helper's flag and the saved preference are cleared.
			if (OutlookMessageHelper.IsOutlookAddinSupportedInProduct == false && OutlookMessageHelper.OutlookAddinEnabled == true && Database.BaseTable.ToDateTime(Prefs.General.OutlookAddinTrialEnd, true) != 0 && Prefs.General.OutlookAddinTrialEnd < DateTime.UtcNow)
			{
				// Trial has expired
				Log.d(TAG, "CheckOutlookAddinTrial() disabling Outlook Addin, trial expired");
				OutlookMessageHelper.OutlookAddinEnabled = false;
				Prefs.General.OutlookAddinEnabled = false;
			}
		}

		/// <summary>
		/// A last version of zero means there was no earlier run, so no release notes are shown.
		/// Before login nothing happens unless this is an upgrade, in which case
		/// ShowReleaseNotesAfterLogin defers the notes. OnCheckAndShowReleaseNotesCompleted runs
		/// only once the user is logged in: after the notes when upgrading, at once otherwise.
		/// </summary>
		private void CheckAndShowReleaseNotes(long lLastAppVersion)
		{
			if (IsLibrary == true) return;
			if (lLastAppVersion == 0) return;
			if (IsLoggedIn == false && lLastAppVersion >= BuildNumber) return;

			long iThisAppVersion = BuildNumber;

			if (lLastAppVersion < iThisAppVersion)
			{
				// When not logged in yet, the release notes are deferred until after login.
				if (IsLoggedIn == false)
				{
					ShowReleaseNotesAfterLogin = true;
					return; // Wait until logged in (currently it is too early during InitializeAfterDBCheck() when database is encrypted)
				}

				Log.d(TAG, "CheckAndShowReleaseNotes() Showing release notes (" + iThisAppVersion.ToString() + " vs " + lLastAppVersion.ToString() + ")");

				// Take a small delay in case of separate activation downloads (which need to show first)
				Task.Run(() =>
				{
					// The three-second wait runs on the thread pool and the dialog runs on the
					// context captured at this call, so the UI is not blocked during the delay.
					Thread.Sleep(3000);
				}).ContinueWith((Task T) =>
				{
					if (NeverShowReleaseNotes == false)
					{
						DialogReleaseNotes.ShowReleaseNotes(MainWindow);
					}

					OnCheckAndShowReleaseNotesCompleted();
				}, TaskScheduler.FromCurrentSynchronizationContext());
			}
			else
			{
				if (IsLoggedIn == true)
				{
					OnCheckAndShowReleaseNotesCompleted();
				}
			}
		}

		/// <summary>
		/// Runs upgrade steps when the recorded build is older than this one. Each threshold is
		/// checked on its own, so a jump across several builds applies every step it passes, in
		/// order. Example: from 1300 it clears internal events, then runs the 1335, 1353, 1357,
		/// 1364, 1377, 1492 and 1735 steps and the attachment recount, skipping the 1190, 1234 and
		/// 1237 steps.
		/// </summary>
		private void CheckIfUpdatedVersionSinceLastRun(long lLastAppVersion)
		{
			long iThisAppVersion = BuildNumber;

			if (lLastAppVersion < iThisAppVersion)
			{
				Log.d(TAG, "CheckIfUpdatedVersionSinceLastRun(" + lLastAppVersion.ToString() + ", " + iThisAppVersion.ToString() + ")");

				// Clear internal events to start fresh
				if (DB != null)
				{
					Log.d(TAG, "CheckIfUpdatedVersionSinceLastRun() clearing internal events");
					// Runs on every upgrade, before any of the version-gated steps.
					DB.ClearInternalEvents();
				}

				if (lLastAppVersion < 1190) // 1.190 added red flag to event categories
				{
					if (Prefs.Events.EmojiCustomList != null && Prefs.Events.EmojiCustomList.Contains("🚩") == false)
					{
						Prefs.Events.EmojiCustomList = Prefs.Events.EmojiCustomList + "🚩";
					}
				}

				if (lLastAppVersion < 1234)
				{
					DB.UpdateMissingSingleCategories();
				}

				if (lLastAppVersion < 1237)
				{
					// Formerly "CountryRegion"
					Prefs.Contacts.PhoneFormatStyle = Product.DefaultPhoneFormat;
				}

				if (lLastAppVersion < 1335)
				{
					// Version 1.1335 made some Windows preferences apply to non-WIndows phones as well for some products 
					// Because of this, some formerly imported contacts now have their birthday and anniversary enabled in Contacts list, making it too slow for the 
					// Grid to display.  Alert:
					if (DB.Contacts.IsTableLarge == true)
					{
						// Only large contact tables lose the birthday and anniversary display;
						// smaller tables keep their settings.
						Prefs.Events.BirthdaysShow = false;
						Prefs.Events.AnniversariesShow = false;
					}
				}

				if (lLastAppVersion < 1353)
				{
					Dictionary<string, object> cGlobalValues = new Dictionary<string, object>();
					// Setting clxdeleted to 1 marks the matching deal stages as deleted; stage
					// names are matched against the localized strings through LIKE with a bound
					// parameter.
					cGlobalValues["clxdeleted"] = 1L;

					DB.DealStages.UpdateRecords("name LIKE ?", new String[] { GetString("StageSuspended") }, cGlobalValues);
					DB.DealStages.UpdateRecords("name LIKE ?", new String[] { GetString("StageClosed") }, cGlobalValues);
				}

				if (lLastAppVersion < 1357)
				{
					DB.DealStages.UpdateOrders();
				}

				if (lLastAppVersion < 1364 && Prefs.App.CRMStyle == AppPrefs.CRMStyleOption.PHONESlips)
				{
					Prefs.General.NotifyWhenNewRecordsForOwner = true; // give PHONESlips users record/owner notifications       
				}

				if (lLastAppVersion < 1377)
				{
					DB.PriorityStrings.VerifyDefault();
				}

				if (lLastAppVersion < 1492)
				{
					DB.Categories.FixDisabledCategoryConduits();
				}

				if (lLastAppVersion < 1735 && lLastAppVersion > 0)
				{
					// Revert scrollbar style to Original to fix issue where updating Windows removes WPF's generic.xaml.cs style that adds up/down buttons
					Prefs.General.ScrollbarStyle = GeneralPrefs.ScrollbarStyleOption.Original;
				}

				// Attachment flags are recounted for 1.x builds before 1864 and for 2.x builds
				// before 2002; a stored version of 0 falls outside both ranges.
				if ((lLastAppVersion >= 1000 && lLastAppVersion < 2000 && lLastAppVersion < 1864) ||	// Version 1.1864.x - old tasks sometimes have HasAttachment=1 HasTrueAttachment=0, same with records with instances (timeslips/calendar events)
					(lLastAppVersion >= 2000 && lLastAppVersion < 2002))								// Version 2.2002.x - similar to above, but due to bug with conversion from 1x to 2, versions from 2.1 - 2.1.2001 can have incorrect HasTrueAttachment values
				{
					DB.UpdateAllHasAttachment();
				}

				// A stored version of 0 has already passed every other threshold above except the
				// 1735 and attachment steps, so those steps run before SetPreferencesForNewDB.
				if (lLastAppVersion == 0)
				{
					// First run, set things like CRM style and preferred database
					SetPreferencesForNewDB();
				}
			}
		}

		/// <summary>
		/// Caches the password kind stored under RegistryAppPath as "EncryptionType". While the
		/// cached value is zero, every get reads the registry again; the setter writes through at
		/// once.
		/// </summary>
		public Prefs.PrivacyPrefs.PasswordMode EncryptionPasswordType
		{
			get
			{
				if (_EncryptionPasswordType == 0)
				{
					_EncryptionPasswordType = (QuaviRex.Prefs.PrivacyPrefs.PasswordMode) RegistryHelper.GetLong(Registry.CurrentUser, RegistryAppPath, "EncryptionType");
				}

				return _EncryptionPasswordType;
			}

			set
			{
				_EncryptionPasswordType = value;
				RegistryHelper.SetLong(Registry.CurrentUser, RegistryAppPath, "EncryptionType", (int)_EncryptionPasswordType);
			}
		}

		/// <summary>
		/// Asks for the encrypted database's password or unlock code up to three times, opening the
		/// database and running InitializeAfterDBCheck on success. If the kind is still None the
		/// user picks one first; choosing Cancel leaves it None, so the loop runs three times
		/// without prompting and the application closes.
		/// </summary>
		public void ShowOpenEncryptedDatabasePrompt()
		{
			if (EncryptionPasswordType == QuaviRex.Prefs.PrivacyPrefs.PasswordMode.None)
			{
				switch (DialogPrompt.Show(GetString("PasswordTypePrompt"), GetString("PasswordTypeUnlockCode"), GetString("PasswordTypePassword"), GetString("Cancel")))
				{
					case DialogPrompt.PromptResult.CustomButton1:
					{
						EncryptionPasswordType = QuaviRex.Prefs.PrivacyPrefs.PasswordMode.UnlockCode;
						break;
					}
					case DialogPrompt.PromptResult.CustomButton2:
					{
						EncryptionPasswordType = QuaviRex.Prefs.PrivacyPrefs.PasswordMode.Password;
						break;
					}
				}
			}

			bool bCancel = false;
			for (int i = 0; i < 3; i++)
			{
				string sPassword = null;

				if (EncryptionPasswordType == QuaviRex.Prefs.PrivacyPrefs.PasswordMode.Password)
				{
					DialogPasswordGet.DialogPasswordGetResult r = DialogPasswordGet.ShowPrompt(MainWindow);
					// A null result gives no password and does not end the loop, so it only uses
					// up one attempt; only an explicit cancel (Result false) stops prompting.
					if (r != null)
					{
						if (r.Result == true)
						{
							sPassword = r.Password;
						}
						else
						{
							break;
						}
					}
				}
				else if (EncryptionPasswordType == QuaviRex.Prefs.PrivacyPrefs.PasswordMode.UnlockCode)
				{
					DialogUnlockCode.UnlockCodeResultResult r = DialogUnlockCode.ShowPrompt(MainWindow, false);
					// An empty pattern counts as a cancel and ends the attempts.
					if (r != null && r.Points != null && r.Points.Count > 0)
					{
						sPassword = r.PointsString;
					}
					else
					{
						break;
					}
				}

				if (sPassword != null && sPassword.Length > 0)
				{
					InitializeDB(sPassword);
					if (DB != null && DB.IsOpen == true)
					{
						InitializeAfterDBCheck();
					}
					else if (i == 2)
					{
						// Only a failed open on the third attempt sets bCancel, which resets the
						// stored password kind so the next unlock asks for it again.
						bCancel = true;
					}
				}

				if (DB != null && DB.IsOpen == true)
				{
					// Database has been opened
					break;
				}
			}

			if (DB == null || DB.IsOpen == false)
			{
				if (bCancel == true)
				{
					EncryptionPasswordType = QuaviRex.Prefs.PrivacyPrefs.PasswordMode.None;
				}

				if (IsLibrary == false) // Application is cancelling out of library dalogs which start the main window
				{
					CloseApplication();
				}
			}
			else
			{
				if (DatabaseDecrypted != null)
				{
					// Listeners hear of a successful unlock only after InitializeAfterDBCheck has
					// run.
					DatabaseDecrypted(this, new RoutedEventArgs());
				}
			}

			// Restarts the auto-lock timer from now; it returns at once if the database did not
			// open.
			TouchEncryptionTimeout(true);
		}

		public static bool IsDebugMode => Debugger.IsAttached;

		/// <summary>
		/// Pushes the auto-lock deadline EncryptionTimeoutMS into the future and starts a timer if
		/// none exists. TryEnter is used in place of lock, so a touch that arrives while the
		/// callback holds TimeoutLock is dropped with a log line instead of blocking the caller.
		/// Nothing happens when the password is remembered, the database is not encrypted or the
		/// timeout is 0.
		/// </summary>
		public void TouchEncryptionTimeout(bool bForceReschedule = false)
		{
			if (DB == null || DB.IsOpen == false) return;

			if (Prefs.Privacy.EncryptionRememberPassword == true)
			{
				return;
			}

			bool locked = false;
			try
			{
				locked = Monitor.TryEnter(TimeoutLock);
				if (locked)
				{
					if (IsEncryptedDB == false)
					{
						return;
					}

					if (Prefs == null) return;
					if (DB == null || DB.IsOpen == false) return;

					if (Prefs.Privacy.EncryptionTimeoutMS == 0)
					{
						return;
					}

					// Example: a timeout of 300000 ms touched at 10:00:00 moves the deadline to
					// 10:05:00.
					EncryptionTimeoutTime = DateTime.Now.AddMilliseconds(Prefs.Privacy.EncryptionTimeoutMS);
					Log.d(TAG, "TouchEncryptionTimeout() now at: " + EncryptionTimeoutTime.ToString());

					if (bForceReschedule == true)
					{
						if (EncryptionTimeoutTimer != null)
						{
							EncryptionTimeoutTimer.Dispose();
						}
						EncryptionTimeoutTimer = null;
					}

					if (EncryptionTimeoutTimer == null)
					{
						// The timer fires once after 1 ms, and the callback then re-arms it for
						// the time that remains. Its state is the calling thread's scheduler,
						// which the callback uses to run the lock-down on that thread.
						EncryptionTimeoutTimer = new Timer(EncyptionTimeoutTimerCallback, TaskScheduler.FromCurrentSynchronizationContext(), 1, Timeout.Infinite);
					}
				}
				else
				{
					Log.d(TAG, "TouchEncryptionTimeout() failed, TimeoutLock being used");
				}
			}
			finally
			{
				if (locked)
				{
					Monitor.Exit(TimeoutLock);
				}
			}
		}

		/// <summary>
		/// Runs on a timer thread while holding TimeoutLock. Before the deadline it re-arms the
		/// timer for the remaining time; after the deadline it queues the lock-down onto the
		/// scheduler passed as state.
		/// </summary>
		void EncyptionTimeoutTimerCallback(object state)
		{
			lock (TimeoutLock)
			{
				if (Prefs.Privacy.EncryptionRememberPassword == true)
				{
					Log.d(TAG, "Encryption Timeout passed, but password being remembered");
					return;
				}

				if (DB != null && DB.IsEncrypted == false)
				{
					Log.d(TAG, "Encryption Timeout passed, but db is not encrypted");
					return;
				}

				TaskScheduler mainThreadScheduler = state as TaskScheduler;

				DateTime dtNow = DateTime.Now;
				if (EncryptionTimeoutTime != DateTime.MinValue && dtNow > EncryptionTimeoutTime)
				{
					Log.d(TAG, "Encryption Timeout passed, handling on UI thread");
					// The body runs on the scheduler from the timer state, because WPF windows can
					// only be closed on their own thread.
					Task.Factory.StartNew(() =>
					{
						Log.d(TAG, "Encryption Timeout passed, closing db");

						if (DatabaseEncryptionTimedOut != null)
						{
							DatabaseEncryptionTimedOut(this, new RoutedEventArgs());
						}

						// Close app windows in two passes so MainWindow focus stays in order when they close (otherwise would go back to previous app)
						for (int iPass = 0; iPass < 2; ++iPass)
						{
							// Pass 0 closes each window that is not a DialogWindow and each
							// DialogWindow that hosts a BaseListPage; pass 1 closes the remaining
							// DialogWindows. Windows whose type name contains WpfTap, and
							// AppDialog windows, stay open in both passes.
							foreach (Window window in Windows)
							{
								if (window.GetType().FullName.IndexOf("WpfTap", StringComparison.InvariantCultureIgnoreCase) >= 0) // engine view dock hack
								{
									continue;
								}

								if (window is AppDialog) continue;

								if (window is DialogWindow)
								{
									DialogWindow dw = (DialogWindow)window;
									if (iPass == 0) // First time through, do all dependent dialogs (assume BaseListPages are MainWindow dependents)
									{
										if (dw.PageDialog is BaseListPage == false)
										{
											continue;
										}
									}
								}

								window.Close();
							}
						}

						Log.d(TAG, "EncryptionTimeoutTimerCallback() closing database");

						if (DB != null)
						{
							DB.CloseDatabase();
							// Clearing DB makes every method that checks DB and IsOpen treat the
							// application as locked until the prompt opens it again.
							DB = null;
						}

						// The old timer is released before the unlock prompt, so a timer that
						// TouchEncryptionTimeout(true) creates after reopening stays in place.
						EncryptionTimeoutTimer.Dispose();
						EncryptionTimeoutTimer = null;

						CurrentApp.ShowOpenEncryptedDatabasePrompt();
					}, CancellationToken.None, TaskCreationOptions.None, mainThreadScheduler);
				}
				else
				{
					Log.d(TAG, "EncryptionTimeout check at: " + EncryptionTimeoutTime.ToString());
					// Sets a single firing at the deadline. Example: a check at 10:01:00 against a
					// deadline of 10:05:00 schedules the next check four minutes later.
					EncryptionTimeoutTimer.Change(EncryptionTimeoutTime - dtNow, TimeSpan.Zero);
				}
			}
		}

		// Privacy Settings

		#region Private Data

		public event RoutedEventHandler ShowPrivateChanged;

		#endregion Private Data

		/// <summary>
		/// Extends the private-record unlock window and makes sure the privacy timer is running.
		/// Nothing happens when neither masking nor hiding is set, or when private records are
		/// already masked or hidden.
		/// </summary>
		public void TouchPrivacyTimeout()
		{
			if (Prefs.Privacy.MaskPrivate == false && Prefs.Privacy.HidePrivate == false)
				return;

			if (MaskPrivateActive || HidePrivateActive)
				return;

			// Only an unlock that has not yet expired is extended; an expired or unset expiration
			// is left to the timer callback.
			if (PrivacyExpiration != DateTime.MinValue && PrivacyExpiration > DateTime.Now)
			{
				PrivacyExpiration = DateTime.Now.AddMilliseconds(Prefs.Privacy.PrivateTimeoutMS);
			}

			if (PrivacyTimeoutTimer == null)
			{
				// Fires once right away, so the callback can set an expiration if none exists and
				// schedule the next check.
				PrivacyTimeoutTimer = new Timer(PrivacyTimeoutTimerCallback, TaskScheduler.FromCurrentSynchronizationContext(), 0, Timeout.Infinite);
			}
		}

		/// <summary>
		/// Runs on a timer thread and decides on the scheduler passed as state. Past the expiration
		/// it masks or hides private records through ShowPrivate(false); otherwise it replaces the
		/// timer with one due at the expiration. Example: an expiration of 10:05:00 checked at
		/// 10:03:00 gives a new timer due in 120000 ms.
		/// </summary>
		private void PrivacyTimeoutTimerCallback(object state)
		{
			if (Prefs.Privacy.MaskPrivate == false && Prefs.Privacy.HidePrivate == false)
				return;

			if (MaskPrivateActive || HidePrivateActive)
				return;

			DateTime dtNow = DateTime.Now;
			if (PrivacyExpiration == DateTime.MinValue && MaskPrivateActive == false && HidePrivateActive == false)
			{
				PrivacyExpiration = DateTime.Now.AddMilliseconds(Prefs.Privacy.PrivateTimeoutMS);
			}

			if (PrivacyExpiration != DateTime.MinValue)
			{
				Task.Factory.StartNew(() =>
				{
					// dtNow was captured on the timer thread, so the comparison uses the time the
					// timer fired, not the time the task runs.
					if (dtNow > PrivacyExpiration)
					{
						Log.d(TAG, "Privacy expiration expired, hiding/masking private records");
						ShowPrivate(false, MainWindow);
					}
					else
					{
						if (PrivacyTimeoutTimer != null) PrivacyTimeoutTimer.Dispose();

						PrivacyTimeoutTimer = new Timer(PrivacyTimeoutTimerCallback, TaskScheduler.FromCurrentSynchronizationContext(), (long)(PrivacyExpiration - dtNow).TotalMilliseconds, -1L);
					}
				}, CancellationToken.None, TaskCreationOptions.None, state as TaskScheduler);
			}
		}

		/// <summary>
		/// Without a private password, access is always allowed; with one, access is allowed only
		/// until the unlock from the last correct entry expires.
		/// </summary>
		public bool IsPrivacyPasswordValid
		{
			get
			{
				if (string.IsNullOrWhiteSpace(Prefs.Privacy.PrivatePassword)) return true;

				bool bValid = false;
				if (PrivacyExpiration != DateTime.MinValue && PrivacyExpiration > DateTime.Now)
				{
					bValid = true;
				}

				return bValid;
			}
		}

		public bool ShowPrivatePasswordPrompt(Window owner)
		{
			string sPasswordResult = null;
			return ShowPrivatePasswordPrompt(owner, out sPasswordResult);
		}

		/// <summary>
		/// Prompts in the set unlock mode and compares the answer exactly with the stored password;
		/// a match restarts the unlock window for PrivateTimeoutMS. Typed passwords are trimmed,
		/// but unlock-code strings are not. Any other mode or a cancelled prompt leaves sPassword
		/// null, which never equals the non-blank stored password.
		/// </summary>
		public bool ShowPrivatePasswordPrompt(Window owner, out string sPasswordResult)
		{
			if (string.IsNullOrWhiteSpace(Prefs.Privacy.PrivatePassword))
			{
				sPasswordResult = null;
				return true;
			}

			bool bPasswordCorrect = false;
			string sPassword = null;
			switch (Prefs.Privacy.PrivateUnlockMode)
			{
				case QuaviRex.Prefs.PrivacyPrefs.PasswordMode.UnlockCode:
				{
					DialogUnlockCode.UnlockCodeResultResult r = DialogUnlockCode.ShowPrompt(owner, false);
					if (r != null && r.Points != null && r.Points.Count > 0)
					{
						sPassword = r.PointsString;
					}

					break;
				}
				case QuaviRex.Prefs.PrivacyPrefs.PasswordMode.Password:
				{
					DialogPasswordGet.DialogPasswordGetResult r = DialogPasswordGet.ShowPrompt(owner);
					if (r != null)
					{
						if (r.Result == true)
						{
							sPassword = r.Password.Trim();
						}
					}

					break;
				}
			}

			if (string.Equals(sPassword, Prefs.Privacy.PrivatePassword))
			{
				bPasswordCorrect = true;
				PrivacyExpiration = DateTime.Now.AddMilliseconds(Prefs.Privacy.PrivateTimeoutMS);
			}

			sPasswordResult = sPassword;
			return bPasswordCorrect;
		}
	}
}
