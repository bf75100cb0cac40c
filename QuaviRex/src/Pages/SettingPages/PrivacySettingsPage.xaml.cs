/*
 * Backs a privacy settings page whose XAML bindings read and write properties on the page itself,
 * because the constructor sets DataContext to this. Toggling IsDatabaseEncrypted runs a dialog
 * flow that collects or checks a password or unlock code. EncryptDecryptDatabase then copies the
 * database on a worker task behind a modal progress dialog, and a continuation on the UI context
 * either reopens App.DB from the new file or restores the old one. The private-item password,
 * mask, hide and remember-password switches write Prefs.Privacy after prompting. When a flow is
 * declined or fails, the backing value is reset and a change is raised so the bound control snaps
 * back.
 */
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Options;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace QuaviRex.Pages.SettingPages
{
    public partial class PrivacySettingsPage : BaseSettingsPage
    {
        /// <summary>
        /// Relative URI of this page's XAML, returned by SelfUri to the base page.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/PrivacySettingsPage.xaml", UriKind.Relative);
        /// <summary>
        /// Tag passed to every Log call in this page.
        /// </summary>
        private const string TAG = "PrivacySettingsPage";

        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        /// <summary>
        /// Returns null, so this page supplies no top bar control to the base class.
        /// </summary>
        protected override Controls.TopBarControl TopBarControl { get { return null; } }
        protected override string PageDisplayName { get { return App.GetString("SettingsPrivacy"); } }

        /// <summary>
        /// Built lazily on the first get and then cached, so bindings always receive the same list
        /// instance.
        /// </summary>
        private List<BaseOption<long>> _EncryptionTimeoutOptions;
        public List<BaseOption<long>> EncryptionTimeoutOptions
        {
            get
            {
                if (_EncryptionTimeoutOptions == null)
                {
                    _EncryptionTimeoutOptions = new List<BaseOption<long>>();
                    // Each value is 60000 times the number passed to DateTimeFormatter.Duration;
                    // for example, 240 gives 240 × 60000 = 14400000.
                    _EncryptionTimeoutOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(1), 60000));
                    _EncryptionTimeoutOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(15), 900000));
                    _EncryptionTimeoutOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(60), 3600000));
                    _EncryptionTimeoutOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(240), 14400000));
                    _EncryptionTimeoutOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(360), 21600000));
                    _EncryptionTimeoutOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(480), 28800000));
                    _EncryptionTimeoutOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(600), 36000000));
                    _EncryptionTimeoutOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(720), 43200000));
                    // The last choice pairs the TimeoutInfinite label with the value 0 rather than
                    // a multiple of 60000.
                    _EncryptionTimeoutOptions.Add(new BaseOption<long>(App.GetString("TimeoutInfinite"), 0));
                }
                return _EncryptionTimeoutOptions;
            }
        }

        /// <summary>
        /// Cached the same way as the encryption list; it offers five choices and has no zero
        /// entry. Each value is 60000 times the Duration argument, so 30 gives 1800000.
        /// </summary>
        private List<BaseOption<long>> _PrivacyTimeoutOptions;
        public List<BaseOption<long>> PrivacyTimeoutOptions
        {
            get
            {
                if (_PrivacyTimeoutOptions == null)
                {
                    _PrivacyTimeoutOptions = new List<BaseOption<long>>();
                    _PrivacyTimeoutOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(1), 60000));
                    _PrivacyTimeoutOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(5), 300000));
                    _PrivacyTimeoutOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(10), 600000));
                    _PrivacyTimeoutOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(15), 900000));
                    _PrivacyTimeoutOptions.Add(new BaseOption<long>(DateTimeFormatter.Duration(30), 1800000));
                }
                return _PrivacyTimeoutOptions;
            }
        }

        /// <summary>
        /// Three choices, in the order On, Off, Prompt, each labelled with an App string.
        /// </summary>
        private List<BaseOption<PrivacyPrefs.AutoPrivateMode>> _AutoPrivateOptions;
        public List<BaseOption<PrivacyPrefs.AutoPrivateMode>> AutoPrivateOptions
        {
            get
            {
                if (_AutoPrivateOptions == null)
                {
                    _AutoPrivateOptions = new List<BaseOption<PrivacyPrefs.AutoPrivateMode>>();
                    _AutoPrivateOptions.Add(new BaseOption<PrivacyPrefs.AutoPrivateMode>(App.GetString("On"), PrivacyPrefs.AutoPrivateMode.On));
                    _AutoPrivateOptions.Add(new BaseOption<PrivacyPrefs.AutoPrivateMode>(App.GetString("Off"), PrivacyPrefs.AutoPrivateMode.Off));
                    _AutoPrivateOptions.Add(new BaseOption<PrivacyPrefs.AutoPrivateMode>(App.GetString("Prompt"), PrivacyPrefs.AutoPrivateMode.Prompt));
                }
                return _AutoPrivateOptions;
            }
        }

        /// <summary>
        /// Trimmed encryption secret, kept after this page encrypts the database or after
        /// EncryptionRememberPassword verifies it, so that setter need not prompt again while the
        /// page lives. It stays null otherwise.
        /// </summary>
        private string EncryptionPassword = null;

        /// <summary>
        /// Set whenever MaskPrivate or HidePrivate is written; OnUnloaded checks it to copy the
        /// saved prefs into the app's active flags.
        /// </summary>
        private bool ResetPrivateActiveValues = false;

        public PrivacySettingsPage()
        {
            InitializeComponent();

            // App.DB may be null here, in which case the toggle starts as not encrypted.
            if (App.DB != null)
            {
                // Writes the backing field, not the property, so that OnEncryptDatabaseChanged and
                // its dialogs do not run during construction.
                _IsDatabaseEncrypted = App.DB.IsEncrypted;
            }

            DataContext = this;
        }

        private bool _IsDatabaseEncrypted = false;
        public bool IsDatabaseEncrypted
        {
            get { return _IsDatabaseEncrypted; }
            // Acts only on a real change. It notifies before running the flow, so the control
            // shows the requested state while the dialogs are up, and the flow may later revert
            // it.
            set
            {
                if (_IsDatabaseEncrypted != value)
                {
                    _IsDatabaseEncrypted = value;
                    OnPropertyChanged("IsDatabaseEncrypted");
                    OnEncryptDatabaseChanged();
                }
            }
        }

        /// <summary>
        /// Reads the new toggle value. The encrypt branch asks for confirmation, then for a secret
        /// type, then for the secret itself, and encrypts only with a non-empty trimmed secret. The
        /// decrypt branch asks for the secret in the stored type, checks it by opening the
        /// encrypted file, then decrypts. Any path that does not complete restores the backing
        /// field and notifies the binding.
        /// </summary>
        private void OnEncryptDatabaseChanged()
        {
            Log.d(TAG, "OnEncryptDatabaseChanged()");

            if (IsDatabaseEncrypted)
            {
                bool bChanged = false;
                bool bValidPassword = false;

                // Cancelling this warning leaves bChanged false, which reverts the toggle below.
                DialogPrompt.PromptResult RetVal = DialogPrompt.Show(App.GetString("EncryptDatabaseWarningLine1") + "\n\n" + App.GetString("EncryptDatabaseWarningLine2") + "\n\n" + App.GetString("EncryptDatabaseWarningLine3") + "\n\n", DialogPrompt.PromptType.OKCancel);
                if (RetVal == DialogPrompt.PromptResult.OK)
                {
                    // CustomButton1 selects the unlock code and CustomButton2 the password. Cancel
                    // or any other result leaves type None and sPassword null, so the flow falls
                    // through to the revert.
                    DialogPrompt.PromptResult ResultForType = DialogPrompt.Show(App.GetString("PasswordTypePrompt"), App.GetString("PasswordTypeUnlockCode"), App.GetString("PasswordTypePassword"), App.GetString("Cancel"));
                    PrivacyPrefs.PasswordMode type = PrivacyPrefs.PasswordMode.None;
                    string sPassword = null;

                    switch (ResultForType)
                    {
                        case DialogPrompt.PromptResult.CustomButton1:
                            {
                                type = PrivacyPrefs.PasswordMode.UnlockCode;
                                // An unlock code counts only when at least one point was entered;
                                // its PointsString becomes the secret.
                                DialogUnlockCode.UnlockCodeResultResult resp = DialogUnlockCode.ShowPrompt(ParentWindow, true);
                                if (resp != null && resp.Points != null && resp.Points.Count > 0)
                                {
                                    bValidPassword = true;
                                    sPassword = resp.PointsString;
                                }
                            }
                            break;
                        case DialogPrompt.PromptResult.CustomButton2:
                            {
                                type = PrivacyPrefs.PasswordMode.Password;
                                DialogPasswordSet.DialogPasswordSetResult resp = DialogPasswordSet.ShowPrompt(ParentWindow, false, false, true);
                                if (resp != null && resp.Result)
                                {
                                    bValidPassword = true;
                                    sPassword = resp.Password;
                                }
                            }
                            break;
                    }

                    // Trimming drops surrounding whitespace, so a password made only of spaces
                    // becomes empty and is rejected by the check below.
                    if (sPassword != null)
                    {
                        sPassword = sPassword.Trim();
                    }

                    if (bValidPassword && !string.IsNullOrEmpty(sPassword))
                    {
                        // EncryptDecryptDatabase does not return until its progress dialog has
                        // been closed by the task continuation.
                        EncryptDecryptDatabase(true, sPassword, type);
                        bChanged = true;
                        EncryptionPassword = sPassword;
                    }
                }

                // The revert writes the backing field directly so the dialog flow does not
                // re-enter, then notifies so the checkbox unchecks.
                if (bChanged == false)
                {
                    _IsDatabaseEncrypted = false;
                    OnPropertyChanged("IsDatabaseEncrypted");
                    return;
                }
            }
            else
            {
                bool bValidPassword = false;
                bool bChanged = false;
                string sPassword = null;
                // Decryption uses the secret type stored when the database was encrypted. If that
                // type is None, neither dialog shows, bValidPassword stays false, and the toggle
                // returns to on.
                PrivacyPrefs.PasswordMode type = App.CurrentApp.EncryptionPasswordType;
                if (type == PrivacyPrefs.PasswordMode.Password)
                {
                    DialogPasswordGet.DialogPasswordGetResult resp = DialogPasswordGet.ShowPrompt(ParentWindow);
                    if (resp != null && resp.Result)
                    {
                        bValidPassword = true;
                        // Trimmed to match the trimmed secret that was used when encrypting.
                        sPassword = resp.Password.Trim();
                    }
                }
                else if (type == PrivacyPrefs.PasswordMode.UnlockCode)
                {
                    DialogUnlockCode.UnlockCodeResultResult resp = DialogUnlockCode.ShowPrompt(ParentWindow, false);
                    if (resp != null && resp.Points != null && resp.Points.Count > 0)
                    {
                        bValidPassword = true;
                        sPassword = resp.PointsString;
                    }
                }

                if (bValidPassword)
                {
                    // The candidate secret is tried on a separate Database instance over the
                    // encrypted file, which is closed before any decryption, so a wrong entry
                    // never touches App.DB.
                    QuaviRex.Database.Database TmpDb = new QuaviRex.Database.Database(App.AppDataPath, App.DatabaseEncryptedFile, sPassword);

                    bool bAllOk = TmpDb.OpenDatabase();

                    TmpDb.CloseDatabase();

                    if (bAllOk)
                    {
                        EncryptDecryptDatabase(false, sPassword, QuaviRex.Prefs.PrivacyPrefs.PasswordMode.None);
                        // Success is judged from App.DB after the continuation has swapped it: it
                        // must be non-null and no longer encrypted.
                        bChanged = (App.DB != null && !App.DB.IsEncrypted);
                    }
                    else
                    {
                        DialogPrompt.Show(App.GetString("PasswordIncorrect"), DialogPrompt.PromptType.OK);
                    }
                }

                // On success the stored type becomes None. A wrong password, a cancelled dialog or
                // a failed decrypt sets the field back to true and notifies the binding.
                if (bChanged == true)
                {
                    App.CurrentApp.EncryptionPasswordType = PrivacyPrefs.PasswordMode.None;
                }
                else
                {
                    _IsDatabaseEncrypted = true;
                    OnPropertyChanged("IsDatabaseEncrypted");
                }
            }
        }

        /// <summary>
        /// Shared by EncryptDecryptDatabase, its continuation and DB_EncryptDecryptProgress; the
        /// progress handler checks it for null.
        /// </summary>
        DialogProgress ProgressDialogForEncryption = null;
        /// <summary>
        /// Subscribes to App.DB progress, opens a modal progress dialog and runs
        /// App.DB.EncryptDecrypt on the thread pool. When encrypting it writes the encrypted file
        /// with the password; when decrypting it writes the plain file with null. A continuation on
        /// the caller's UI context then closes the dialog, reopens the database from the new file,
        /// deletes the old file, updates sync and Outlook, and reports the result.
        /// </summary>
        private void EncryptDecryptDatabase(bool bEncrypt, string sPassword, PrivacyPrefs.PasswordMode encryptionType)
        {
            App.DB.EncryptDecryptProgress += new Database.Database.EncryptDecryptProgressHandler(DB_EncryptDecryptProgress);
            // Kept so the catch block can restore the secret type if reopening fails.
            PrivacyPrefs.PasswordMode oldType = App.CurrentApp.EncryptionPasswordType;

            ProgressDialogForEncryption = new DialogProgress();
            if (ParentWindow != null) { ProgressDialogForEncryption.Owner = ParentWindow; }
            ProgressDialogForEncryption.ProgressText = App.GetString(bEncrypt ? "EncryptingDatabase" : "DecryptingDatabase");

            // Running the copy off the UI thread lets the modal dialog's message loop keep
            // processing the progress updates.
            System.Threading.Tasks.Task.Run<bool>(() =>
                {
                    bool bSuccess = false;

                    if (App.DB.EncryptDecrypt(bEncrypt, (bEncrypt ? sPassword : null), (bEncrypt ? App.DatabaseEncryptedFile : App.DatabaseFile)))
                    {
                        bSuccess = true;
                        // The secret type is stored only when the copy succeeds: the chosen mode
                        // when encrypting, or None when decrypting.
                        App.CurrentApp.EncryptionPasswordType = encryptionType;
                    }
                    else
                    {
                        // The backing field is set directly on this worker thread so the encrypt
                        // or decrypt flow, which shows dialogs, does not run again.
                        _IsDatabaseEncrypted = App.DB.IsEncrypted;
                    }

                    return bSuccess;
                }).ContinueWith(new Action<System.Threading.Tasks.Task<bool>>((System.Threading.Tasks.Task<bool> T) =>
                    {
                        // This runs on the UI thread, because the scheduler is captured from the
                        // calling context. Closing the dialog lets ShowDialog return in the caller
                        // once this continuation finishes.
                        ProgressDialogForEncryption.Close();

                        // The antecedent task has already finished, so Result does not wait. If
                        // the worker lambda threw, Result rethrows the error as an
                        // AggregateException here.
                        bool bSuccess = T.Result;
                        if (!bSuccess)
                        {
                            // On failure the worker reset the backing field to the database's
                            // actual state; raising the change here on the UI thread makes the
                            // control show it.
                            OnPropertyChanged("IsDatabaseEncrypted");
                        }

                        // Delegates compare equal by target and method, so this new instance
                        // removes the handler added at the start.
                        App.DB.EncryptDecryptProgress -= new Database.Database.EncryptDecryptProgressHandler(DB_EncryptDecryptProgress);

                        Log.d(TAG, "Done cloning db (" + bSuccess + ")");

                        if (bSuccess)
                        {
                            // Captured before App.DB is set to null below.
                            string old_path = App.DB.DatabasePath;
                            // Built from the same file name that was passed to EncryptDecrypt,
                            // under AppDataPath.
                            string new_path = System.IO.Path.Combine(App.AppDataPath, (bEncrypt ? App.DatabaseEncryptedFile : App.DatabaseFile));

                            try
                            {
                                App.DB.CloseDatabase();
                                App.DB = null;

                                // The database is reopened with the password when encrypting, or
                                // with null when decrypting. The old file is deleted only after
                                // the new one opens.
                                if (App.CurrentApp.InitializeDB(bEncrypt ? sPassword : null))
                                {
                                    System.IO.File.Delete(old_path);
                                }
                                else
                                {
                                    // Sends a false result into the same catch recovery as an
                                    // exception.
                                    throw new InvalidOperationException("InitializeDB() returned false");
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.e(TAG, "EncryptDecryptDatabase() failed", ex);
                                if (App.DB != null) { App.DB.CloseDatabase(); }
                                App.DB = null;

                                bSuccess = false;
                                // On failure the new copy is deleted and the previous database is
                                // reopened, with no password when encrypting, so the app keeps a
                                // database.
                                System.IO.File.Delete(new_path);
                                if (bEncrypt)
                                {
                                    App.CurrentApp.InitializeDB(null);
                                }
                                else
                                {
                                    App.CurrentApp.InitializeDB(sPassword);
                                }
                                // Restores the secret type that matches the database just
                                // reopened.
                                App.CurrentApp.EncryptionPasswordType = oldType;
                            }
                        }

                        // After a decryption, the saved secret is cleared and the
                        // EncryptionRememberPassword setter runs with false, which writes the
                        // pref, clears the secret again and notifies the binding.
                        if (bSuccess && bEncrypt == false)
                        {
                            App.CurrentApp.SaveEncryptionPassword(null);
                            EncryptionRememberPassword = false;
                        }
                        if (bSuccess && bEncrypt == true)
                        {
                            // After an encryption, the secret is passed to
                            // SyncHelper.SendEncryptedPassword.
                            Helpers.SyncHelper.SendEncryptedPassword(sPassword);
                        }

                        // The Outlook add-in is told whether or not the operation succeeded, but
                        // only when Outlook is running and the add-in pref is on.
                        if (Helpers.OutlookMessageHelper.IsOutlookRunning && App.Prefs.General.OutlookAddinEnabled)
                        {
                            App.CurrentApp.SendMessageToOutlookAddin(App.DJOWMessage.DatabaseChanged, App.DatabaseFileAndPath);
                        }

                        if (bSuccess)
                        {
                            DialogPrompt.Show(App.GetString(bEncrypt ? "EncryptionComplete" : "DecryptionComplete"), DialogPrompt.PromptType.OK);
                        }
                        else
                        {
                            DialogPrompt.Show(App.GetString(bEncrypt ? "EncryptionFailed" : "DecryptionFailed"), DialogPrompt.PromptType.OK);
                        }
                    }), System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());

            // Blocks until the continuation closes the dialog. The field must be assigned before
            // the task starts, because the continuation and the progress handler both read it.
            ProgressDialogForEncryption.ShowDialog();
        }

        /// <summary>
        /// Handles progress events from App.DB and posts each update to TaskSchedulerUI, so the
        /// dialog is changed on the UI thread whichever thread raised the event.
        /// </summary>
        private void DB_EncryptDecryptProgress(object source, Database.Database.EncryptDecryptProgressArgs e)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (ProgressDialogForEncryption != null)
                {
                    // Multiplying before dividing keeps precision; for example, record 250 of 1000
                    // gives 25000 / 1000 = 25 percent, where dividing first could truncate to 0.
                    int iPercentComplete = (int)((e.OnRecord * 100) / e.MaxRecords);
                    ProgressDialogForEncryption.PercentComplete = iPercentComplete;
                }
            }, System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.None, TaskSchedulerUI);
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();

            // Called every time the page unloads, whatever was changed on it.
            App.CurrentApp.TouchEncryptionTimeout(true);

            // Only when mask or hide was written on this page are the app's active flags reset to
            // the saved prefs.
            if (ResetPrivateActiveValues)
            {
                App.CurrentApp.MaskPrivateActive = Prefs.Privacy.MaskPrivate;
                App.CurrentApp.HidePrivateActive = Prefs.Privacy.HidePrivate;
            }

            // this will activate the timer depending if prefs are set
            App.CurrentApp.TouchPrivacyTimeout();
        }

        /// <summary>
        /// Derived from the stored pref: an empty or whitespace-only password counts as not set.
        /// The setter never stores the bool; it runs the change flow, and the getter then reports
        /// the real state.
        /// </summary>
        public bool IsPrivatePasswordSet
        {
            get { return !String.IsNullOrWhiteSpace(Prefs.Privacy.PrivatePassword); }
            set
            {
                if (IsPrivatePasswordSet != value)
                {
                    OnPrivacyPasswordChanged(value);
                }
            }
        }

        /// <summary>
        /// With bSet true, the user picks a secret type and enters a secret, which is saved with
        /// its mode if the trimmed value is non-empty. With bSet false, the stored secret must be
        /// re-entered before it is cleared. Every path ends by notifying the binding.
        /// </summary>
        private void OnPrivacyPasswordChanged(bool bSet)
        {
            if (bSet)
            {
                // Uses the same unlock-code or password choice as the encryption flow; Cancel
                // leaves sPassword null.
                DialogPrompt.PromptResult result = DialogPrompt.Show(App.GetString("PasswordTypePrompt"), App.GetString("PasswordTypeUnlockCode"), App.GetString("PasswordTypePassword"), App.GetString("Cancel"));
                PrivacyPrefs.PasswordMode type = PrivacyPrefs.PasswordMode.None;
                string sPassword = null;

                switch (result)
                {
                    case DialogPrompt.PromptResult.CustomButton1:
                        {
                            type = PrivacyPrefs.PasswordMode.UnlockCode;
                            DialogUnlockCode.UnlockCodeResultResult resp = DialogUnlockCode.ShowPrompt(ParentWindow, true);
                            if (resp != null && resp.Points != null && resp.Points.Count > 0)
                            {
                                sPassword = resp.PointsString;
                            }
                        }
                        break;
                    case DialogPrompt.PromptResult.CustomButton2:
                        {
                            type = PrivacyPrefs.PasswordMode.Password;
                            DialogPasswordSet.DialogPasswordSetResult resp = DialogPasswordSet.ShowPrompt(ParentWindow);
                            if (resp != null && resp.Result)
                            {
                                sPassword = resp.Password;
                            }
                        }
                        break;
                }

                if (sPassword != null)
                {
                    sPassword = sPassword.Trim();
                }

                // An empty or cancelled entry stores nothing, and the notification at the end
                // turns the toggle back off.
                if (!string.IsNullOrEmpty(sPassword))
                {
                    Prefs.Privacy.PrivatePassword = sPassword;
                    Prefs.Privacy.PrivateUnlockMode = type;
                }
            }
            else
            {
                string sPassword = null;
                PrivacyPrefs.PasswordMode type = Prefs.Privacy.PrivateUnlockMode;
                // A stored mode of None is treated as Password, so the text prompt still appears.
                if (type == PrivacyPrefs.PasswordMode.None)
                {
                    type = PrivacyPrefs.PasswordMode.Password;
                }
                if (type == PrivacyPrefs.PasswordMode.Password)
                {
                    DialogPasswordGet.DialogPasswordGetResult resp = DialogPasswordGet.ShowPrompt(ParentWindow);
                    if (resp != null && resp.Result)
                    {
                        sPassword = resp.Password;
                    }
                }
                else if (type == PrivacyPrefs.PasswordMode.UnlockCode)
                {
                    DialogUnlockCode.UnlockCodeResultResult  resp = DialogUnlockCode.ShowPrompt(ParentWindow, false);
                    if(resp != null && resp.Points != null && resp.Points.Count > 0)
                    {
                        sPassword = resp.PointsString;
                    }
                }

                // The password is cleared only when the trimmed entry matches the stored one; a
                // cancelled dialog leaves sPassword null and shows the incorrect message.
                if (sPassword != null && String.Equals(sPassword.Trim(), Prefs.Privacy.PrivatePassword))
                {
                    // An empty string makes IsPrivatePasswordSet read false.
                    Prefs.Privacy.PrivatePassword = "";
                    Prefs.Privacy.PrivateUnlockMode = PrivacyPrefs.PasswordMode.None;
                }
                else
                {
                    DialogPrompt.Show(App.GetString("PasswordIncorrect"), DialogPrompt.PromptType.OK);
                }
            }

            // Raised on every path, so the bound toggle re-reads the pref: a cancelled set leaves
            // it off and a failed clear leaves it on.
            OnPropertyChanged("IsPrivatePasswordSet");
        }

        /// <summary>
        /// A write needs either a valid privacy password or a successful ShowPrivatePasswordPrompt;
        /// if the prompt is declined, nothing is written. Setting MaskPrivate to true clears
        /// HidePrivate and notifies its binding.
        /// </summary>
        public bool MaskPrivate
        {
            get { return Prefs.Privacy.MaskPrivate; }
            set
            {
                if (!App.CurrentApp.IsPrivacyPasswordValid)
                {
                    if (App.CurrentApp.ShowPrivatePasswordPrompt(ParentWindow))
                    {
                        ResetPrivateActiveValues = true;
                        Prefs.Privacy.MaskPrivate = value;
                        if (value)
                        {
                            Prefs.Privacy.HidePrivate = false;
                            OnPropertyChanged("HidePrivate");
                        }
                    }
                }
                else
                {
                    // Same write as the prompted branch. The flag makes OnUnloaded copy the prefs
                    // into the app's active values.
                    ResetPrivateActiveValues = true;
                    Prefs.Privacy.MaskPrivate = value;
                    if (value)
                    {
                        Prefs.Privacy.HidePrivate = false;
                        OnPropertyChanged("HidePrivate");
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors MaskPrivate: it needs the same password check, and setting HidePrivate to true
        /// clears MaskPrivate and notifies that binding.
        /// </summary>
        public bool HidePrivate
        {
            get { return Prefs.Privacy.HidePrivate; }
            set
            {
                if (!App.CurrentApp.IsPrivacyPasswordValid)
                {
                    if (App.CurrentApp.ShowPrivatePasswordPrompt(ParentWindow))
                    {
                        ResetPrivateActiveValues = true;
                        Prefs.Privacy.HidePrivate = value;
                        if (value)
                        {
                            Prefs.Privacy.MaskPrivate = false;
                            OnPropertyChanged("MaskPrivate");
                        }
                    }
                }
                else
                {
                    ResetPrivateActiveValues = true;
                    Prefs.Privacy.HidePrivate = value;
                    if (value)
                    {
                        Prefs.Privacy.MaskPrivate = false;
                        OnPropertyChanged("MaskPrivate");
                    }
                }
            }
        }

        /// <summary>
        /// Turning the option on requires a verified encryption secret, either one already held in
        /// EncryptionPassword or one entered now, which is then saved through
        /// SaveEncryptionPassword. Turning it off always succeeds and clears the saved secret.
        /// </summary>
        public bool EncryptionRememberPassword
        {
            get { return Prefs.Privacy.EncryptionRememberPassword; }
            set
            {
                if (value)
                {
                    // user changed it to want to remember, 
                    // need to get the current password for db encryption if it wasn't asked for already
                    if (EncryptionPassword == null)
                    {
                        string sPassword = null;
                        PrivacyPrefs.PasswordMode type = App.CurrentApp.EncryptionPasswordType;
                        if (type == PrivacyPrefs.PasswordMode.Password)
                        {
                            DialogPasswordGet.DialogPasswordGetResult resp = DialogPasswordGet.ShowPrompt(ParentWindow);
                            if (resp != null && resp.Result)
                            {
                                sPassword = resp.Password.Trim();
                            }
                        }
                        else if (type == PrivacyPrefs.PasswordMode.UnlockCode)
                        {
                            DialogUnlockCode.UnlockCodeResultResult resp = DialogUnlockCode.ShowPrompt(ParentWindow, false);
                            if (resp != null && resp.Points != null && resp.Points.Count > 0)
                            {
                                sPassword = resp.PointsString;
                            }
                        }

                        // The entry is checked by opening the encrypted file with a temporary
                        // Database; only if that open succeeds is the entry kept in
                        // EncryptionPassword.
                        if (!string.IsNullOrWhiteSpace(sPassword))
                        {
                            Log.d(TAG, "EncryptionRememberPassword()");
                            Database.Database TmpDb = new Database.Database(App.AppDataPath, App.DatabaseEncryptedFile, sPassword);
                            if (TmpDb.OpenDatabase())
                            {
                                EncryptionPassword = sPassword;
                            }

                            TmpDb.CloseDatabase();
                        }
                    }

                    // Without a verified secret (a cancelled dialog, a wrong entry or type None),
                    // the pref stays unchanged and the notification below unchecks the box.
                    if (!string.IsNullOrWhiteSpace(EncryptionPassword))
                    {
                        App.CurrentApp.SaveEncryptionPassword(EncryptionPassword);
                        Prefs.Privacy.EncryptionRememberPassword = value;
                    }
                }
                else
                {
                    Prefs.Privacy.EncryptionRememberPassword = value;
                    App.CurrentApp.SaveEncryptionPassword(null);
                }

                // Raised in every case, so the checkbox always reflects the stored pref.
                OnPropertyChanged("EncryptionRememberPassword");
            }
        }

        /// <summary>
        /// Acts only when one selection replaces another, with both lists non-empty, so the initial
        /// selection made when the binding loads is ignored. Switching to Prompt from any other
        /// mode clears the AutoPrivate do-not-prompt-again pref, so the prompt can appear again.
        /// </summary>
        private void ComboBoxAutoPrivate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 && e.RemovedItems.Count > 0)
            {
                var newItem = e.AddedItems[0] as BaseOption<PrivacyPrefs.AutoPrivateMode>;
                var oldItem = e.RemovedItems[0] as BaseOption<PrivacyPrefs.AutoPrivateMode>;
                if (newItem.Value == PrivacyPrefs.AutoPrivateMode.Prompt && oldItem.Value != PrivacyPrefs.AutoPrivateMode.Prompt)
                {
                    DialogPrompt.ClearDoNotPromptAgainPref("AutoPrivate");
                }
            }
        }
    }
}
