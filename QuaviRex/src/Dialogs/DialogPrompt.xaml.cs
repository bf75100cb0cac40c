using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;

namespace QuaviRex.Dialogs
{
    /// <summary>
    /// The app's message box: a message with OK, OK/Cancel, Yes/No or up to three custom buttons,
    /// optionally with one or two drop-down choices, check options, a link and a "do not ask again"
    /// box whose answer is kept in the user preferences.
    /// </summary>
    public partial class DialogPrompt : BaseDialog
    {
        private const string TAG = "DialogPrompt";

        /// <summary>
        /// Prefix of the preference that keeps a remembered answer; GeneralPrefs.ResetPrompts
        /// clears every key with this prefix.
        /// </summary>
        public const string DO_NOT_PROMPT_AGAIN_PREFIX = "DoNotPromptAgain_";

        public enum PromptType
        {
            OK,
            OKCancel,
            YesNo,
            /// <summary>
            /// Buttons from CustomButtonText1-3, left to right; answers CustomButton1-3.
            /// </summary>
            Custom,
            /// <summary>
            /// OK and Cancel with the link of URLText and URLLink.
            /// </summary>
            OkCancelUrl,
            Ok = OK,
        }

        public enum PromptResult
        {
            /// <summary>
            /// Closed without choosing a button in a custom prompt.
            /// </summary>
            None,
            OK,
            Cancel,
            Yes,
            No,
            CustomButton1,
            CustomButton2,
            CustomButton3,
            Ok = OK,
        }

        /// <summary>
        /// A check box shown under the message; Value holds the user's choice after the prompt.
        /// </summary>
        public class CheckOption : INotifyPropertyChanged
        {
            private bool _Value;

            public event PropertyChangedEventHandler PropertyChanged;

            public int ID { get; set; }
            public string Text { get; set; }

            public bool Value
            {
                get { return _Value; }
                set
                {
                    _Value = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
                }
            }

            public CheckOption(int id, string sText, bool bValue)
            {
                ID = id;
                Text = sText;
                _Value = bValue;
            }
        }

        /// <summary>
        /// Everything a prompt can show. The combo selections are written back while the prompt is
        /// open, so callbacks and callers read the current choice from here.
        /// </summary>
        public class ShowParameters : INotifyPropertyChanged
        {
            private bool _ComboSideButtonEnabled = true;

            public event PropertyChangedEventHandler PropertyChanged;

            public string Message { get; set; }
            public string Submessage { get; set; }
            public string Title { get; set; }
            public PromptType Prompt { get; set; } = PromptType.OK;
            public Window ParentWindow { get; set; }
            /// <summary>
            /// 0 keeps the standard width, -1 shrinks the window to its content, any other value is
            /// the width.
            /// </summary>
            public double Width { get; set; }
            public bool CreateLinks { get; set; }

            public string CustomButtonText1 { get; set; }
            public string CustomButtonText2 { get; set; }
            public string CustomButtonText3 { get; set; }

            public string URLText { get; set; }
            public string URLLink { get; set; }

            public bool ShowDoNotPromptAgain { get; set; }
            public string DoNotPromptAgainPrefName { get; set; }

            public List<CheckOption> CheckOptions { get; set; }

            public object ComboOptions { get; set; }
            public object ComboOptionSelected { get; set; }
            public string ComboDescription { get; set; }
            public DataTemplate ComboItemTemplate { get; set; }
            public object ComboOptions2 { get; set; }
            public object ComboOptionSelected2 { get; set; }
            public string ComboDescription2 { get; set; }

            /// <summary>
            /// Text of the button beside the first combo; no button without it.
            /// </summary>
            public string ComboSideButton { get; set; }
            public RoutedEventHandler ComboSideButtonCallback { get; set; }
            public SelectionChangedEventHandler ComboOptionSelectedCallback { get; set; }

            public bool ComboSideButtonEnabled
            {
                get { return _ComboSideButtonEnabled; }
                set
                {
                    _ComboSideButtonEnabled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ComboSideButtonEnabled"));
                }
            }
        }

        private readonly ShowParameters Parameters;

        public PromptResult Result { get; private set; }

        public DialogPrompt(ShowParameters parameters)
        {
            InitializeComponent();

            Parameters = parameters ?? new ShowParameters();
            Result = GetCloseResult(Parameters.Prompt);

            Title = !string.IsNullOrEmpty(Parameters.Title) ? Parameters.Title : App.GetString("AppName");

            if (Parameters.Width < 0)
            {
                SizeToContent = SizeToContent.WidthAndHeight;
                TextBlockMessage.MaxWidth = 600;
            }
            else if (Parameters.Width > 0)
            {
                Width = Parameters.Width;
            }

            SetMessage(Parameters.Message ?? "", Parameters.CreateLinks);

            if (!string.IsNullOrEmpty(Parameters.Submessage))
            {
                TextBlockSubmessage.Text = Parameters.Submessage;
                TextBlockSubmessage.Visibility = Visibility.Visible;
            }

            if (!string.IsNullOrEmpty(Parameters.URLLink))
            {
                RunURL.Text = !string.IsNullOrEmpty(Parameters.URLText) ? Parameters.URLText : Parameters.URLLink;
                HyperlinkURL.NavigateUri = new Uri(Parameters.URLLink, UriKind.RelativeOrAbsolute);
                TextBlockURL.Visibility = Visibility.Visible;
            }

            if (Parameters.ComboOptions != null)
            {
                GridCombo.Visibility = Visibility.Visible;
                TextBlockComboDescription.Text = Parameters.ComboDescription;
                ComboBoxOptions.ItemTemplate = Parameters.ComboItemTemplate;
                ComboBoxOptions.ItemsSource = Parameters.ComboOptions as IEnumerable;
                ComboBoxOptions.SelectedItem = Parameters.ComboOptionSelected;

                if (!string.IsNullOrEmpty(Parameters.ComboSideButton))
                {
                    ButtonComboSide.Content = Parameters.ComboSideButton;
                    ButtonComboSide.Visibility = Visibility.Visible;
                    ButtonComboSide.IsEnabled = Parameters.ComboSideButtonEnabled;
                    Parameters.PropertyChanged += Parameters_PropertyChanged;
                }
            }

            if (Parameters.ComboOptions2 != null)
            {
                GridCombo2.Visibility = Visibility.Visible;
                TextBlockComboDescription2.Text = Parameters.ComboDescription2;
                ComboBoxOptions2.ItemTemplate = Parameters.ComboItemTemplate;
                ComboBoxOptions2.ItemsSource = Parameters.ComboOptions2 as IEnumerable;
                ComboBoxOptions2.SelectedItem = Parameters.ComboOptionSelected2;
            }

            if (Parameters.CheckOptions != null && Parameters.CheckOptions.Count > 0)
            {
                ItemsControlCheckOptions.ItemsSource = Parameters.CheckOptions;
                ItemsControlCheckOptions.Visibility = Visibility.Visible;
            }

            if (Parameters.ShowDoNotPromptAgain && !string.IsNullOrEmpty(Parameters.DoNotPromptAgainPrefName))
            {
                CheckBoxDoNotPromptAgain.Content = App.GetString("DoNotPromptAgain");
                CheckBoxDoNotPromptAgain.Visibility = Visibility.Visible;
            }

            SetupButtons();

            Closed += DialogPrompt_Closed;
        }

        /// <summary>
        /// The answer a prompt gives when it is closed or escaped without a button.
        /// </summary>
        private static PromptResult GetCloseResult(PromptType type)
        {
            switch (type)
            {
                case PromptType.OK:
                    return PromptResult.OK;
                case PromptType.OKCancel:
                case PromptType.OkCancelUrl:
                    return PromptResult.Cancel;
                case PromptType.YesNo:
                    return PromptResult.No;
                default:
                    return PromptResult.None;
            }
        }

        private void SetupButtons()
        {
            Button buttonDefault = null;
            switch (Parameters.Prompt)
            {
                case PromptType.OK:
                    ShowButton(ButtonOK, App.GetString("OK"));
                    buttonDefault = ButtonOK;
                    break;
                case PromptType.OKCancel:
                case PromptType.OkCancelUrl:
                    ShowButton(ButtonOK, App.GetString("OK"));
                    ShowButton(ButtonCancel, App.GetString("Cancel"));
                    buttonDefault = ButtonOK;
                    break;
                case PromptType.YesNo:
                    ShowButton(ButtonYes, App.GetString("Yes"));
                    ShowButton(ButtonNo, App.GetString("No"));
                    buttonDefault = ButtonYes;
                    break;
                case PromptType.Custom:
                    ShowButton(ButtonCustom1, Parameters.CustomButtonText1);
                    ShowButton(ButtonCustom2, Parameters.CustomButtonText2);
                    ShowButton(ButtonCustom3, Parameters.CustomButtonText3);
                    break;
            }

            if (buttonDefault != null)
            {
                buttonDefault.IsDefault = true;
                buttonDefault.Focus();
            }
        }

        private static void ShowButton(Button button, string sText)
        {
            if (string.IsNullOrEmpty(sText))
                return;
            button.Content = sText;
            button.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// With bCreateLinks each http or https address in the text becomes a clickable link.
        /// </summary>
        private void SetMessage(string sMessage, bool bCreateLinks)
        {
            if (!bCreateLinks)
            {
                TextBlockMessage.Text = sMessage;
                return;
            }

            TextBlockMessage.Inlines.Clear();
            int iPos = 0;
            foreach (Match match in Regex.Matches(sMessage, @"https?://[^\s]+"))
            {
                if (match.Index > iPos)
                    TextBlockMessage.Inlines.Add(new Run(sMessage.Substring(iPos, match.Index - iPos)));

                Hyperlink link = new Hyperlink(new Run(match.Value));
                link.NavigateUri = new Uri(match.Value.TrimEnd('.', ',', ')'), UriKind.RelativeOrAbsolute);
                link.RequestNavigate += HyperlinkURL_RequestNavigate;
                TextBlockMessage.Inlines.Add(link);
                iPos = match.Index + match.Length;
            }
            if (iPos < sMessage.Length)
                TextBlockMessage.Inlines.Add(new Run(sMessage.Substring(iPos)));
        }

        private void AcrylicWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Owner == null)
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void AcrylicWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }

        private void Parameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ComboSideButtonEnabled")
                ButtonComboSide.IsEnabled = Parameters.ComboSideButtonEnabled;
        }

        private void DialogPrompt_Closed(object sender, EventArgs e)
        {
            Parameters.PropertyChanged -= Parameters_PropertyChanged;

            // Only a real answer is remembered; a prompt closed without a choice asks again.
            if (CheckBoxDoNotPromptAgain.IsChecked == true && Result != PromptResult.None)
                SetDoNotPromptAgainPref(Parameters.DoNotPromptAgainPrefName, Result);
        }

        private void Choose(PromptResult result)
        {
            Result = result;
            Close();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e) { Choose(PromptResult.OK); }
        private void ButtonCancel_Click(object sender, RoutedEventArgs e) { Choose(PromptResult.Cancel); }
        private void ButtonYes_Click(object sender, RoutedEventArgs e) { Choose(PromptResult.Yes); }
        private void ButtonNo_Click(object sender, RoutedEventArgs e) { Choose(PromptResult.No); }
        private void ButtonCustom1_Click(object sender, RoutedEventArgs e) { Choose(PromptResult.CustomButton1); }
        private void ButtonCustom2_Click(object sender, RoutedEventArgs e) { Choose(PromptResult.CustomButton2); }
        private void ButtonCustom3_Click(object sender, RoutedEventArgs e) { Choose(PromptResult.CustomButton3); }

        private void ButtonComboSide_Click(object sender, RoutedEventArgs e)
        {
            Parameters.ComboSideButtonCallback?.Invoke(this, e);
        }

        private void ComboBoxOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Parameters.ComboOptionSelected = ComboBoxOptions.SelectedItem;
            Parameters.ComboOptionSelectedCallback?.Invoke(this, e);
        }

        private void ComboBoxOptions2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Parameters.ComboOptionSelected2 = ComboBoxOptions2.SelectedItem;
        }

        private void HyperlinkURL_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (e.Uri != null)
                Utility.LaunchBrowserURL(e.Uri.ToString());
            e.Handled = true;
        }

        #region Remembered answers

        private static PromptResult GetDoNotPromptAgainPref(string sPrefName)
        {
            if (App.Prefs == null || string.IsNullOrEmpty(sPrefName))
                return PromptResult.None;
            return (PromptResult)App.Prefs.General.GetUserPrefInt(DO_NOT_PROMPT_AGAIN_PREFIX + sPrefName, (long)PromptResult.None);
        }

        private static void SetDoNotPromptAgainPref(string sPrefName, PromptResult result)
        {
            if (App.Prefs == null || string.IsNullOrEmpty(sPrefName))
                return;
            App.Prefs.General.SetUserPref(DO_NOT_PROMPT_AGAIN_PREFIX + sPrefName, (long)result);
        }

        /// <summary>
        /// Forgets the remembered answer of one prompt, so it asks again.
        /// </summary>
        public static void ClearDoNotPromptAgainPref(string sPrefName)
        {
            if (App.Prefs == null || string.IsNullOrEmpty(sPrefName))
                return;
            App.Prefs.General.ClearUserPreference(DO_NOT_PROMPT_AGAIN_PREFIX + sPrefName);
        }

        #endregion

        #region Show

        /// <summary>
        /// The active window of the app, used as owner when the caller names none.
        /// </summary>
        private static Window FindOwner()
        {
            if (Application.Current == null)
                return null;
            Window owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            if (owner == null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
                owner = Application.Current.MainWindow;
            return owner;
        }

        public static PromptResult Show(ShowParameters parameters)
        {
            if (parameters == null)
                parameters = new ShowParameters();

            if (parameters.ShowDoNotPromptAgain)
            {
                PromptResult remembered = GetDoNotPromptAgainPref(parameters.DoNotPromptAgainPrefName);
                if (remembered != PromptResult.None)
                {
                    Log.d(TAG, "Show() remembered answer for " + parameters.DoNotPromptAgainPrefName + ": " + remembered);
                    return remembered;
                }
            }

            DialogPrompt dialog = new DialogPrompt(parameters);
            Window owner = parameters.ParentWindow ?? FindOwner();
            if (owner != null && owner != dialog && owner.IsLoaded)
                dialog.Owner = owner;

            dialog.ShowDialog();
            return dialog.Result;
        }

        public static PromptResult Show(string sMessage)
        {
            return Show(sMessage, PromptType.OK);
        }

        public static PromptResult Show(string sMessage, PromptType type)
        {
            return Show(new ShowParameters() { Message = sMessage, Prompt = type });
        }

        public static PromptResult Show(string sMessage, string sTitle, PromptType type)
        {
            return Show(new ShowParameters() { Message = sMessage, Title = sTitle, Prompt = type });
        }

        public static PromptResult Show(string sMessage, string sTitle, PromptType type, List<CheckOption> listCheckOptions)
        {
            return Show(new ShowParameters() { Message = sMessage, Title = sTitle, Prompt = type, CheckOptions = listCheckOptions });
        }

        public static PromptResult Show(Window parentWindow, string sMessage, string sTitle, PromptType type)
        {
            return Show(new ShowParameters() { ParentWindow = parentWindow, Message = sMessage, Title = sTitle, Prompt = type });
        }

        /// <summary>
        /// A prompt with three custom buttons; answers CustomButton1-3.
        /// </summary>
        public static PromptResult Show(string sMessage, string sButton1, string sButton2, string sButton3)
        {
            return Show(new ShowParameters()
            {
                Message = sMessage,
                Prompt = PromptType.Custom,
                CustomButtonText1 = sButton1,
                CustomButtonText2 = sButton2,
                CustomButtonText3 = sButton3,
            });
        }

        #endregion
    }
}
