/*
 * Shows the product's registration state and lets the user register it. On construction, values
 * from the static Registration are copied into bound properties. The Verify button runs a server
 * check on a worker task, then returns to the UI thread to show one of three results: success, an
 * offer of the free edition, or a failure prompt that leads to manual keycode entry. Each
 * completed verification ends in OnRegistrationChanged, which does several things: it refreshes
 * the bindings, may close the host dialog, registers the free edition if that was accepted, and
 * updates the app name resource. It also logs the user in or out, or restarts sync, when the
 * multiuser support or the current user ID changed. ShowAsDialog hosts the page in a themed
 * DialogWindow.
 */
using QuaviRex.Controls;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Options;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace QuaviRex.Pages.SettingPages
{
    public partial class RegistrationSettingsPage : BaseSettingsPage
    {
        /// <summary>
        /// Tag passed to Log.d so this page's log lines can be told apart.
        /// </summary>
        private const string TAG = "RegistrationSettingsPage";

        /// <summary>
        /// Order page opened in the browser by ButtonBuyOrUpgrade_Click.
        /// </summary>
        private const string URL_BUY_OR_UPGRADE = "https://auth.vendor.example/buynow/orderform.php?product=DPCS&utm_source=DPCS&utm_medium=software&utm_campaign=trials";

        /// <summary>
        /// Relative page URI, used both as SelfUri and by ShowAsDialog to make DialogWindow load
        /// this page.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/RegistrationSettingsPage.xaml", UriKind.Relative);

        protected override Uri SelfUri => NAVIGATE_URI;
        protected override TopBarControl TopBarControl => null;
        protected override string PageDisplayName => App.GetString("SettingsRegistration");

        #region Bindings

        /// <summary>
        /// Bindable values each raise OnPropertyChanged with their own name so the XAML bindings
        /// against this page refresh when UpdateRegistrationUIValues assigns them.
        /// </summary>
        private string _BuyOrUpgradeText;
        public string BuyOrUpgradeText
        {
            get { return _BuyOrUpgradeText; }
            set { _BuyOrUpgradeText = value; OnPropertyChanged(nameof(BuyOrUpgradeText)); }
        }

        private string _ComputerID;
        public string ComputerID { get { return _ComputerID; } set { _ComputerID = value; OnPropertyChanged(nameof(ComputerID)); } }
        private string _RegistrationStatus;
        public string RegistrationStatus { get { return _RegistrationStatus; } set { _RegistrationStatus = value; OnPropertyChanged(nameof(RegistrationStatus)); } }
        private string _PurchaseText;
        public string PurchaseText { get { return _PurchaseText; } set { _PurchaseText = value; OnPropertyChanged(nameof(PurchaseText)); } }

        private string _ProductCodeAndType;
        public string ProductCodeAndType { get { return _ProductCodeAndType; } set { _ProductCodeAndType = value; OnPropertyChanged(nameof(ProductCodeAndType)); } }
        private string _ProductName;
        public string ProductName { get { return _ProductName; } set { _ProductName = value; OnPropertyChanged(nameof(ProductName)); } }

        private string _EvalRemaining;
        public string EvalRemaining { get { return _EvalRemaining; } set { _EvalRemaining = value; OnPropertyChanged(nameof(EvalRemaining)); } }
        private string _UserCount;
        public string UserCount { get { return _UserCount; } set { _UserCount = value; OnPropertyChanged(nameof(UserCount)); } }

        /// <summary>
        /// These three have no backing field and read and write Registration's values directly, so
        /// typed text is stored at once; ButtonVerify_Click's emptiness check reads the same
        /// values.
        /// </summary>
        public string RegistrationName { get { return Registration.RegistrationName; } set { Registration.RegistrationName = value; OnPropertyChanged(nameof(RegistrationName)); } }
        public string RegistrationEmail { get { return Registration.RegistrationEmail; } set { Registration.RegistrationEmail = value; OnPropertyChanged(nameof(RegistrationEmail)); } }
        public string RegistrationPurchaseID { get { return Registration.RegistrationPurchaseID; } set { Registration.RegistrationPurchaseID = value; OnPropertyChanged(nameof(RegistrationPurchaseID)); } }

        /// <summary>
        /// Seeded from Registration.ProductCode at construction; this selection is what
        /// ServerVerify receives, and OnRegistrationChanged resets it to whatever Registration
        /// reports afterwards.
        /// </summary>
        private string _ProductCode = Registration.ProductCode;
        public string ProductCode { get { return _ProductCode; } set { _ProductCode = value; OnPropertyChanged(nameof(ProductCode)); } }

        private List<BaseOption<string>> _ProductOptions;
        public List<BaseOption<string>> ProductOptions
        {
            get
            {
                // The list is built on first read and then cached, so the Product flags are
                // checked only once per page instance. With IsLiveDeskCal there are two options;
                // otherwise there are five, or seven when IsFreeSupported adds the two FREE-
                // codes.
                if (_ProductOptions == null)
                {
                    _ProductOptions = new List<BaseOption<string>>();
                    if (Product.IsLiveDeskCal)
                    {
                        _ProductOptions.Add(new BaseOption<string>(App.GetString("AppNameExpress"), "LDCL"));
                        _ProductOptions.Add(new BaseOption<string>(App.GetString("AppNamePro"), "LDCP"));
                    }
                    else
                    {
                        _ProductOptions.Add(new BaseOption<string>(App.GetString("AppNameStandalone"), "DPCS"));
                        _ProductOptions.Add(new BaseOption<string>(App.GetString("AppNameExpress"), "DPCX"));
                        _ProductOptions.Add(new BaseOption<string>(App.GetString("AppNamePro"), "DPCP"));
                        _ProductOptions.Add(new BaseOption<string>(App.GetString("AppNameGoogle"), "DPCG"));
                        _ProductOptions.Add(new BaseOption<string>(App.GetString("AppNameOutlook"), "DPCO"));

                        if (Product.IsFreeSupported)
                        {
                            _ProductOptions.Add(new BaseOption<string>(App.GetString("AppNameFree"), "FREE-DPCS"));
                            _ProductOptions.Add(new BaseOption<string>(App.GetString("AppNameGoogleFree"), "FREE-DPCG"));
                        }
                    }
                }
                return _ProductOptions;
            }
        }
        #endregion Bindings

        public RegistrationSettingsPage()
        {
            InitializeComponent();

            // Bindings in the page's XAML resolve against the page's own properties.
            DataContext = this;
            UpdateRegistrationUIValues();
        }

        /// <summary>
        /// Recomputes every displayed string from Registration; called at construction and again
        /// after any registration attempt.
        /// </summary>
        private void UpdateRegistrationUIValues()
        {
            BuyOrUpgradeText = App.GetString("BuyNow");
            ComputerID = Registration.ComputerID;
            PurchaseText = App.GetString("PurchaseOrSubscribe");

            if (Registration.IsRegistered)
            {
                RegistrationStatus = App.GetString("StatusRegistered");
                ProductCodeAndType = App.GetString("ProductCodeRegistered", Registration.ProductCode, null, null);

                // A registered product shows no trial countdown.
                EvalRemaining = null;
            }
            else
            {
                RegistrationStatus = App.GetString("StatusUnregistered");
                ProductCodeAndType = App.GetString("ProductCodeTrial", Registration.ProductCode, null, null);

                // The singular text is used only for exactly 1; for example, 0 or 14 days both use
                // TrialExpiresInDaysX with the number filled in.
                int dayLeft = Registration.EvalDaysRemaining;
                if (dayLeft == 1)
                    EvalRemaining = App.GetString("TrialExpiresInDays1", dayLeft.ToString(), null, null);
                else
                    EvalRemaining = App.GetString("TrialExpiresInDaysX", dayLeft.ToString(), null, null);
            }
            ProductName = Registration.ProductName;

            // A user count is shown only for IsDPCPro with more than one user; a single-user
            // licence leaves UserCount null.
            if (Registration.IsDPCPro && Registration.UserCount > 1)
            {
                UserCount = App.GetString("UserCount", Registration.UserCount.ToString(), null, null);
            }
            else
            {
                UserCount = null;
            }
        }

        private void ButtonVerify_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens only when name, email and purchase ID are all empty; any one filled
            // in is enough to proceed.
            if (string.IsNullOrEmpty(Registration.RegistrationEmail) && string.IsNullOrEmpty(Registration.RegistrationPurchaseID) &&
                string.IsNullOrEmpty(Registration.RegistrationName))
            {
                return;
            }

            Task<Registration.ServerResponse> taskVerify = null;

            // The delay box is created before the task starts and shown modally at the end of this
            // handler. Its ShowDialog keeps pumping messages, so the UI-thread continuation below
            // can run and close it.
            var delay = new DialogDelayBox(App.GetString("Verifying"), ParentWindow);
            // The server call runs off the UI thread with the page's current ProductCode
            // selection.
            taskVerify = Task.Run(() => { return Registration.ServerVerify(ProductCode); });
            RunningTasks.Add(taskVerify);
            // Runs on the captured UI synchronization context because it opens dialogs and sets
            // bound properties.
            taskVerify.ContinueWith((t) =>
            {
                var reply = t.Result;
                bool bSuccess = false;
                bool bRegisterAsFree = false;
                // Login state and user ID are captured before anything changes, so
                // OnRegistrationChanged can detect a switch to or from multiuser mode or a
                // different user.
                bool bWasLoggedIn = (App.CurrentUserID != 0);
                long lPreviousUserID = App.CurrentUserID;

                // The failure prompt is prepared up front for both the null-reply and failed-reply
                // paths: button 1 offers keycode entry and button 2 dismisses.
                var prompt = new DialogPrompt.ShowParameters();
                prompt.Message = App.GetString("RegistrationFailed");
                prompt.Prompt = DialogPrompt.PromptType.Custom;
                prompt.CustomButtonText2 = App.GetString("OK");
                prompt.CustomButtonText1 = App.GetString("EnterKeycode");
                delay.Close();
                if (reply != null)
                {
                    if (reply.IsSuccess)
                    {
                        DialogPrompt.Show(App.GetString("RegistrationSuccessful") + "\r\n" + App.GetString("ProductInfo", Registration.ProductName, null, null), DialogPrompt.PromptType.OK);
                        bSuccess = true;
                    }
                    else
                    {
                        // When a FREE- code is selected and free is supported, a failed verify
                        // offers the free edition instead of the failure prompt; answering Yes
                        // sets bRegisterAsFree.
                        if (Product.IsFreeSupported && Registration.IsFreeProductCode(ProductCode))
                        {
                            bRegisterAsFree = ShowFreePrompt();
                        }
                        else
                        {
                            // The server's own message is shown under the generic failure text.
                            prompt.Message += "\r\n" + reply.Message;
                            if (DialogPrompt.Show(prompt) == DialogPrompt.PromptResult.CustomButton1)
                            {
                                // Manual keycode entry counts as success only when
                                // ShowManualKeycodePrompt reports the keycode was accepted.
                                if (ShowManualKeycodePrompt())
                                    bSuccess = true;
                            }
                        }
                    }
                }
                else
                {
                    if (DialogPrompt.Show(prompt) == DialogPrompt.PromptResult.CustomButton1)
                    {
                        if (ShowManualKeycodePrompt())
                            bSuccess = true;
                    }
                }

                OnRegistrationChanged(bSuccess, bRegisterAsFree, bWasLoggedIn, lPreviousUserID);
            }, TaskScheduler.FromCurrentSynchronizationContext());

            RunningTasks.Add(taskVerify);
            delay.ShowDialog();
        }
        /// <summary>
        /// Shared by the verify continuation and the keycode prompt. Values are refreshed first;
        /// then OnPropertyChanged(null) signals that all properties changed, which also refreshes
        /// the pass-through fields that do not raise on their own when Registration changes.
        /// </summary>
        private void OnRegistrationChanged(bool bRegisterSuccessful, bool bRegisterAsFree, bool bWasLoggedIn, long lPreviousUserID)
        {
            UpdateRegistrationUIValues();
            OnPropertyChanged(null);

            // In dialog mode a successful registration closes the host window; the remaining steps
            // below still run.
            if (IsDialog && bRegisterSuccessful) ParentWindow?.Close();

            // RegisterAsFree blocks behind its own delay box until the free registration attempt
            // finishes; otherwise the selection is simply resynced to Registration.
            if (bRegisterAsFree)
            {
                RegisterAsFree();
            }
            else
            {
                ProductCode = Registration.ProductCode;
            }

            if (Registration.IsRegistered)
            {
                EvalRemaining = "";
            }

            // The AppName application resource is replaced so anything bound to it shows the new
            // product name, and the main window is told when it is an AppDialog.
            App.CurrentApp.Resources["AppName"] = Registration.ProductName;
            if (App.CurrentApp.MainWindow != null && App.CurrentApp.MainWindow is AppDialog)
            {
                (App.CurrentApp.MainWindow as AppDialog).OnRegistrationChanged();
            }

            if (!bWasLoggedIn && Product.IsMultiUserSupported)
            {   // the user just upgraded to a multiuser, prompt for user login 
                App.ShowLoginPrompt();
            }
            else if (bWasLoggedIn && !Product.IsMultiUserSupported)
            {   // the user just switched to a non multiuser, force a logout
                App.Logout();
            }

            // Stopping and relaunching sync runs on a worker task so it does not hold up the UI
            // thread.
            if (lPreviousUserID != App.CurrentUserID && SyncHelper.IsRunning)
            {   // the user account changed, such as when switching to DPCP, restart sync for sure
                Log.d(TAG, "ButtonVerify_Click() CurrentUserID changed, relaunch sync for different user");
                Task.Run(() =>
                {
                    SyncHelper.ExitSync(5000);
                    App.CurrentApp?.LaunchSyncIfSetup();
                });
            }
        }

        public static void ShowAsDialog(Window owner, bool bModal)
        {
            // The page parameters carry PARAMETER_IS_DIALOG so the hosted page is opened in dialog
            // mode.
            var param = new PageParameters();
            param.Add(PARAMETER_IS_DIALOG, 1);

            // Height follows the content while the width starts at 700.
            var dlg = new DialogWindow(NAVIGATE_URI, App.GetString("SettingsRegistration"), param, SizeToContent.Height, new Size(700, 0), null);
            if (owner != null)
            {
                dlg.Owner = owner;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // The non-transparent variant of the user's theme is loaded into the dialog's own
            // resources; this has to come before FindResource below, which looks up the background
            // brush.
            App.CurrentApp.LoadTheme(QuaviRex.Prefs.GeneralPrefs.GetNonTransparentTheme(App.Prefs.General.Theme), App.Prefs.General.SideMenuColor, App.Prefs.General.DisplayStyle, dlg.Resources, false);

            dlg.HideTitleBarOnDeactivate = false;
            dlg.CenterWindowIfNearEdge = true;
            dlg.Background = (System.Windows.Media.SolidColorBrush)dlg.FindResource("ViewBackgroundColorBrush");
            dlg.MinWidth = 700;
            dlg.MinHeight = 400;
            // bModal chooses between a blocking ShowDialog and a modeless Show.
            if (bModal)
                dlg.ShowDialog();
            else
                dlg.Show();
        }

        /// <summary>
        /// Cancel only closes the window; edits to name, email and purchase ID were already written
        /// to Registration by the property setters.
        /// </summary>
        private void OKCancelControl_Cancel(object sender, RoutedEventArgs e)
        {
            ParentWindow.Close();
        }

        private void OKCancelControl_OK(object sender, RoutedEventArgs e)
        {
            ParentWindow.Close();
        }

        private void ButtonBuyOrUpgrade_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonBuyOrUpgrade_Click()");
            Utility.LaunchBrowserURL(URL_BUY_OR_UPGRADE);
        }

        /// <summary>
        /// Builds a multi-line description of the free edition and returns true only when the user
        /// answers Yes.
        /// </summary>
        private bool ShowFreePrompt()
        {
            var prompt = new DialogPrompt.ShowParameters() { Title = App.GetString("FreeMessageTitle"), Message = App.GetString("FreeMessagePersonalUseOnly") };
            prompt.Message += "\r\n" + App.GetString("FreeMessageTechSupportEmailAndForum");
            prompt.Message += "\r\n     " + App.GetString("FreeMessageEmailLabel") + " support@vendor.example";
            prompt.Message += "\r\n     " + App.GetString("FreeMessageForumLabel") + " https://www.product.example/forums/";
            prompt.Message += "\r\n" + App.GetString("FreeMessageSyncToDevice");
            prompt.Message += "\r\n\r\n" + App.GetString("FreeMessagePaidVersionAdds");
            prompt.Message += "\r\n" + App.GetString("FreeMessageBusinessUse");
            prompt.Message += "\r\n" + App.GetString("FreeMessagePhoneTechSupport");
            prompt.Message += "\r\n" + App.GetString("FreeMessagePCDataSource");
            prompt.Message += "\r\n\r\n" + App.GetString("FreeMessageRegisterPrompt");

            prompt.Prompt = DialogPrompt.PromptType.YesNo;
            prompt.Width = -1;      // automatically shrink width when editing text is short
            prompt.CreateLinks = true;

            return (DialogPrompt.Show(prompt) == DialogPrompt.PromptResult.Yes);
        }

        /// <summary>
        /// Creates a free registration for the free variant of the selected code, and verifies it
        /// only if creation succeeded. The final UI-thread step resyncs ProductCode and closes the
        /// delay box, which ends ShowDialog and returns control to OnRegistrationChanged.
        /// </summary>
        private void RegisterAsFree()
        {
            var dialogDelay = new DialogDelayBox(App.GetString("Registering"), ParentWindow);
            Log.d(TAG, "RegisterAsFree()");

            Task.Run(() => Registration.ServerCreateFree(Registration.GetFreeProductCode(ProductCode))).ContinueWith((t) =>
            {
                bool bFound = false;
                if (t.Result)
                {
                    var reply = Registration.ServerVerify(Registration.GetFreeProductCode(ProductCode));
                    if (reply != null && reply.IsSuccess)
                        bFound = true;
                }
                return bFound;
            }).ContinueWith((t) =>
            {
                ProductCode = Registration.ProductCode;
                dialogDelay.Close();
            }, TaskScheduler.FromCurrentSynchronizationContext());

            dialogDelay.ShowDialog();
        }

        /// <summary>
        /// Captures the same before-state as the verify path, with the free flag taken from the
        /// current selection. A cancelled or empty input skips registration but still runs
        /// OnRegistrationChanged with success false. Returns true only when RegisterWithKeycode
        /// accepts the entered text.
        /// </summary>
        private bool ShowManualKeycodePrompt()
        {
            bool bRegisterSuccessful = false;
            bool bRegisterAsFree = (Product.IsFreeSupported && Registration.IsFreeProductCode(ProductCode));
            bool bWasLoggedIn = (App.CurrentUserID != 0);
            long lPreviousUserID = App.CurrentUserID;
            // Logging is switched on here regardless of earlier settings.
            Log.Enabled = true; // we want to log activation problems

            var response = DialogTextInput.Show(new DialogTextInput.DialogTextInputParameters()
            { 
                Owner = ParentWindow, 
                Message = App.GetString("YourComputerIDIs", ComputerID, null, null) + "\r\n\r\n" + App.GetString("SpecifyKeycode"), 
                VerticalOrientation = true 
            });
            if (response != null && response.Result)
            {
                if (Registration.RegisterWithKeycode(response.Data))
                {
                    DialogPrompt.Show(App.GetString("RegistrationSuccessful") + "\r\n" + App.GetString("ProductInfo", Registration.ProductName, null, null), DialogPrompt.PromptType.OK);
                    bRegisterSuccessful = true;
                }
                else
                    DialogPrompt.Show(App.GetString("RegistrationFailed"), DialogPrompt.PromptType.OK);
            }
            OnRegistrationChanged(bRegisterSuccessful, bRegisterAsFree, bWasLoggedIn, lPreviousUserID);
            return bRegisterSuccessful;
        }
    }
}
