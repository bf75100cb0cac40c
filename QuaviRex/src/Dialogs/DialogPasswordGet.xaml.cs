using System.Windows;
using System.Windows.Input;

namespace QuaviRex.Dialogs
{
    /// <summary>
    /// Asks for a password, or for a user name and password at login. The login form can offer one
    /// extra button (e.g. to open another database) and a remember-me box.
    /// </summary>
    public partial class DialogPasswordGet : BaseDialog
    {
        /// <summary>
        /// Result is false when cancelled. ClickedCustomButton is set (with Result true) when the
        /// extra button closed the dialog.
        /// </summary>
        public class DialogPasswordGetResult
        {
            public bool Result;
            public string Username;
            public string Password;
            public bool RememberMe;
            public bool ClickedCustomButton;
        }

        public DialogPasswordGetResult Result { get; private set; } = new DialogPasswordGetResult();

        public DialogPasswordGet()
        {
            InitializeComponent();

            Title = App.GetString("AppName");
            TextBlockUsername.Text = App.GetString("Username");
            TextBlockPassword.Text = App.GetString("Password");
            CheckBoxRememberMe.Content = App.GetString("RememberMe");
            ButtonOK.Content = App.GetString("OK");
            ButtonCancel.Content = App.GetString("Cancel");
        }

        private void AcrylicWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Owner == null)
                WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // The name is usually known from the last login, so the password gets the focus.
            if (PanelUsername.Visibility == Visibility.Visible && string.IsNullOrEmpty(TextBoxUsername.Text))
                TextBoxUsername.Focus();
            else
                PasswordBoxPassword.Focus();
        }

        private void AcrylicWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Result.Result = true;
            Result.Username = TextBoxUsername.Text;
            Result.Password = PasswordBoxPassword.Password;
            Result.RememberMe = CheckBoxRememberMe.IsChecked == true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonCustom_Click(object sender, RoutedEventArgs e)
        {
            Result.Result = true;
            Result.ClickedCustomButton = true;
            Close();
        }

        private static DialogPasswordGetResult Show(DialogPasswordGet dialog, Window owner)
        {
            if (owner != null && owner.IsLoaded)
                dialog.Owner = owner;
            dialog.ShowDialog();
            return dialog.Result;
        }

        public static DialogPasswordGetResult ShowPrompt(Window owner)
        {
            return Show(new DialogPasswordGet(), owner);
        }

        /// <summary>
        /// The login form: user name (filled with sUsername), password and remember-me, plus a
        /// button labelled sCustomButtonText when it is not empty.
        /// </summary>
        public static DialogPasswordGetResult ShowPromptWithUsername(Window owner, string sUsername, string sCustomButtonText)
        {
            DialogPasswordGet dialog = new DialogPasswordGet();
            dialog.PanelUsername.Visibility = Visibility.Visible;
            dialog.TextBoxUsername.Text = sUsername ?? "";
            dialog.CheckBoxRememberMe.Visibility = Visibility.Visible;
            if (!string.IsNullOrEmpty(sCustomButtonText))
            {
                dialog.ButtonCustom.Content = sCustomButtonText;
                dialog.ButtonCustom.Visibility = Visibility.Visible;
            }
            return Show(dialog, owner);
        }
    }
}
