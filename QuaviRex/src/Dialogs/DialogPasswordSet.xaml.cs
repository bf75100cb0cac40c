using System.Windows;
using System.Windows.Input;

namespace QuaviRex.Dialogs
{
    /// <summary>
    /// Asks for a new password twice, and optionally for the current one first. The dialog only
    /// collects the text; callers check the current password and store the new one.
    /// </summary>
    public partial class DialogPasswordSet : BaseDialog
    {
        /// <summary>
        /// Result is false when cancelled. PasswordForVerification is the current password, when
        /// it was asked for.
        /// </summary>
        public class DialogPasswordSetResult
        {
            public bool Result;
            public string Password;
            public string PasswordForVerification;
        }

        public DialogPasswordSetResult Result { get; private set; } = new DialogPasswordSetResult();

        /// <summary>
        /// When false, OK needs a password that is not blank.
        /// </summary>
        public bool AllowBlank { get; set; } = true;

        public DialogPasswordSet()
        {
            InitializeComponent();

            Title = App.GetString("AppName");
            TextBlockCurrentPassword.Text = App.GetString("CurrentPassword");
            TextBlockNewPassword.Text = App.GetString("NewPassword");
            TextBlockConfirmPassword.Text = App.GetString("ConfirmPassword");
            ButtonOK.Content = App.GetString("OK");
            ButtonCancel.Content = App.GetString("Cancel");
        }

        private void AcrylicWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Owner == null)
                WindowStartupLocation = WindowStartupLocation.CenterScreen;

            if (PanelCurrentPassword.Visibility == Visibility.Visible)
                PasswordBoxCurrent.Focus();
            else
                PasswordBoxNew.Focus();
        }

        private void AcrylicWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }

        private void ShowError(string sError)
        {
            TextBlockError.Text = sError;
            TextBlockError.Visibility = Visibility.Visible;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            string sPassword = PasswordBoxNew.Password;

            if (sPassword != PasswordBoxConfirm.Password)
            {
                ShowError(App.GetString("PasswordsDoNotMatch"));
                PasswordBoxConfirm.Focus();
                return;
            }

            if (!AllowBlank && string.IsNullOrWhiteSpace(sPassword))
            {
                ShowError(App.GetString("PasswordRequired"));
                PasswordBoxNew.Focus();
                return;
            }

            Result.Result = true;
            Result.Password = sPassword;
            if (PanelCurrentPassword.Visibility == Visibility.Visible)
                Result.PasswordForVerification = PasswordBoxCurrent.Password;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// bAskCurrentPassword adds a field for the current password; bAllowBlank lets OK accept
        /// an empty password (which callers take as "no password"); bShowWarning tells that a lost
        /// password cannot be recovered.
        /// </summary>
        public static DialogPasswordSetResult ShowPrompt(Window owner, bool bAskCurrentPassword = false, bool bAllowBlank = true, bool bShowWarning = false)
        {
            DialogPasswordSet dialog = new DialogPasswordSet();
            dialog.AllowBlank = bAllowBlank;
            if (bAskCurrentPassword)
                dialog.PanelCurrentPassword.Visibility = Visibility.Visible;
            if (bShowWarning)
            {
                dialog.TextBlockWarning.Text = App.GetString("PasswordNotRecoverableWarning");
                dialog.TextBlockWarning.Visibility = Visibility.Visible;
            }

            if (owner != null && owner.IsLoaded)
                dialog.Owner = owner;
            dialog.ShowDialog();
            return dialog.Result;
        }
    }
}
