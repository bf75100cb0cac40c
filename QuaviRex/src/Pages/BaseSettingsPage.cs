/*
 * Base for settings pages: it supplies option lists for bindings (default-category choices built
 * from the categories table, and UI formats), a SearchText property that raises change
 * notification, and a layout flag taken from the general prefs. It attaches a general-preference
 * listener when loaded and detaches it when unloaded, following the base page lifecycle.
 * CreateBackup runs the database backup on a worker task while a modal progress box is shown, then
 * closes the box, reports failure and calls back on the UI scheduler.
 */
using QuaviRex.Options;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;

namespace QuaviRex.Pages {
	public abstract class BaseSettingsPage : BasePage {
		#region --------------> Private Variables <--------------
		private const string TAG = "BaseSettingsPage";

		/// <summary>
		/// Built on first read and never cleared here, so categories added later do not appear on
		/// this page instance.
		/// </summary>
		private List<BaseOption<string>> _DefaultCategoryOptions;
		private List<UIFormatOption> _UIFormatOptions;

		private String _SearchText;
		#endregion

		/// <summary>
		/// The main window's navigation bar; null when the page is not hosted in MainWindow.
		/// </summary>
		protected Controls.NavigationBar NavigationBarControl {
			get {
				// Falls back to the application's main window when this page's own window is not a
				// MainWindow.
				return (ParentWindow as MainWindow ?? App.CurrentApp?.MainWindow as MainWindow)?.NavigationBarControl;
			}
		}

		protected SettingPages.SettingsPage SettingsPage {
			get {
				// In MainWindow the SettingsPage is the content of its frame; elsewhere (the
				// add-in's settings pane) it is the host that set ParentBasePage.
				if (this.ParentWindow != null && this.ParentWindow is MainWindow) {
					return ((MainWindow)ParentWindow).NavigationBarControl.ContentFrame.Content as SettingPages.SettingsPage;
				}
				return ParentBasePage as SettingPages.SettingsPage;
			}
		}

		public List<BaseOption<string>> DefaultCategoryOptions {
			get {
				if (_DefaultCategoryOptions == null) {
					_DefaultCategoryOptions = new List<BaseOption<string>>();
					// The first entry has an empty key, which matches the empty default of
					// TasksPrefs.DefaultCategory; the other entries use the category name as the
					// key.
					_DefaultCategoryOptions.Add(new BaseOption<string>(App.GetString("DefaultCategoryActiveCategoryFilter"), ""));

					// Rows with a higher specialCode come first, then the rest in alphabetical
					// order of name.
					using (var table = App.DB.Categories.GetRecords(null, null, "specialCode DESC, clxcategory ASC")) {
						if (table != null && table.Rows.Count > 0) {
							foreach (System.Data.DataRow row in table.Rows) {
								long lspecialCode = (long)row["specialCode"];
								// Rows with specialCode 90 are left out of the choices.
								if (lspecialCode == 90)
									continue;
								String sCategory = row["clxcategory"] as String;
								String sCategoryKey = sCategory;
								// The specialCode 100 row gets a localized label and the key "-",
								// the same value TasksPrefs uses for CATEGORY_FILTER_UNFILED.
								if (lspecialCode == 100) {
									sCategory = App.GetString("CategoryUnfiled");
									sCategoryKey = "-";
								}
								_DefaultCategoryOptions.Add(new BaseOption<string>(sCategory, sCategoryKey));
							}
						}
					}
				}
				return _DefaultCategoryOptions;
			}
		}

		public List<UIFormatOption> UIFormatOptions {
			get {
				if (_UIFormatOptions == null) {
					_UIFormatOptions = UIFormatOption.All;
				}
				return _UIFormatOptions;
			}
		}

		public String SearchText {
			get {
				return _SearchText;
			}
			set {
				_SearchText = value;
				OnPropertyChanged("SearchText");
			}
		}

		public virtual Boolean UseCenteredLayout {
			get {
				// True only when prefs are available and the display style is New.
				return (Prefs != null && Prefs.General.SettingDisplayStyle == GeneralPrefs.SettingDisplayStyleOption.New) ? true : false;
			}
		}

		public BaseSettingsPage() {
		}

		/// <summary>
		/// The matching removal in OnUnloaded keeps the prefs object from holding on to pages that
		/// are gone.
		/// </summary>
		protected override void OnLoaded() {
			base.OnLoaded();
			if (Prefs != null) {
				Prefs.General.OnPreferenceChanged += General_OnPreferenceChanged;
			}
		}

		protected override void OnUnloaded() {
			base.OnUnloaded();
			if (Prefs != null) {
				Prefs.General.OnPreferenceChanged -= General_OnPreferenceChanged;
			}
		}

		private void General_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e) {
		}

		/// <summary>
		/// Backs the database up into a new "Backup &lt;time&gt;.zip" of the folder while a
		/// cancellable progress box shows; completed runs on the UI thread afterwards.
		/// </summary>
		protected void CreateBackup(bool bIncludePicturesAndAttachments, EventHandler completed, string sFolder) {
			// Set by the cancel button and passed by ref so the backup can poll it while running;
			// it is read again afterwards so that a user cancel shows no failure prompt.
			bool bCancel = false;
			Dialogs.DialogDelayBox delayBox = new Dialogs.DialogDelayBox(App.GetString("CreatingBackup"), ParentWindow);
			delayBox.ShowCancelButton = true;
			delayBox.CancelClick += (o, e) => { bCancel = true; };
			// Progress is reported from the worker thread, so the message update is posted to the
			// UI dispatcher.
			Helpers.BackupHelper.BackupProgressHandler progress = (o, p) => {
				Dispatcher.BeginInvoke((Action)(() => {
					delayBox.Message = App.GetString("BackupProgress", p.OnFile.ToString(), p.FileCount.ToString(), p.DisplayName);
				}));
			};
			// Colons from the UTC timestamp are replaced because they are not allowed in Windows
			// file names.
			string sFile = System.IO.Path.Combine(sFolder, "Backup " + DateTimeFormatter.DateTimeCL(DateTime.UtcNow).Replace(":", "_") + ".zip");
			bool bResult = false;
			// bResult is written on the worker and read only in the continuation, which runs after
			// the task has finished.
			System.Threading.Tasks.Task.Run(() => {
				string sNewBackup;
				bResult = Helpers.BackupHelper.BackupDatabase(sFile, bIncludePicturesAndAttachments, out sNewBackup, ref bCancel, progress);
			}).ContinueWith(t => {
				delayBox.Close();
				if (t.IsFaulted)
					Log.e(TAG, "CreateBackup()", t.Exception);
				if (!bResult && !bCancel)
					Dialogs.DialogPrompt.Show(App.GetString("BackupFailed"), Dialogs.DialogPrompt.PromptType.OK);
				completed?.Invoke(this, EventArgs.Empty);
			}, TaskSchedulerUI);
			// ShowDialog blocks here until the continuation closes the box.
			delayBox.ShowDialog();
		}
	}
}
