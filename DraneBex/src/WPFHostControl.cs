using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Navigation;
using DraneBex.WPF;
using QuaviRex.Database;
using QuaviRex.Helpers;
using QuaviRex.Pages;
using OutlookInt = Microsoft.Office.Interop.Outlook;

namespace DraneBex
{
    /// <summary>
    /// The WinForms control a task pane holds. It shows either the contact pane
    /// (ContactInfoControlWPF, or the WinForms ContactInfoControl when the add-in runs without the
    /// program's library) or the program's pages inside MainWindowPage; with IncludeDragDropButtons
    /// the drag-and-drop buttons sit below. The contact pane has a Settings button that raises
    /// SettingsOpened.
    /// </summary>
    public class WPFHostControl : System.Windows.Forms.UserControl
    {
        private const string TAG = "WPFHostControl";

        private readonly ElementHost Host;
        private readonly DockPanel Root;
        private readonly System.Windows.Forms.Button ButtonSettings;
        private UIElement Content = null;
        private DragDropAppButtons DragDropButtons = null;
        private ContactInfoControlWPF ContactControlWPF = null;
        private ContactInfoControl ContactControl = null;
        private MainWindowPage MainPage = null;
        private bool _IncludeDragDropButtons = false;

        public event EventHandler SettingsOpened;

        public WPFHostControl()
        {
            Root = new DockPanel { LastChildFill = true };
            Host = new ElementHost { Dock = System.Windows.Forms.DockStyle.Fill, Child = Root };
            ButtonSettings = new System.Windows.Forms.Button
            {
                Dock = System.Windows.Forms.DockStyle.Top,
                FlatStyle = System.Windows.Forms.FlatStyle.Flat,
                Text = App.GetString("Settings"),
                Visible = false
            };
            ButtonSettings.Click += (sender, e) => SettingsOpened?.Invoke(this, EventArgs.Empty);
            // The last control added docks first: the button takes the top, the host the rest.
            Controls.Add(Host);
            Controls.Add(ButtonSettings);
        }

        /// <summary>
        /// True once the control shows its contact pane or the program's pages.
        /// </summary>
        public bool IsLoaded { get; private set; } = false;

        public bool IncludeDragDropButtons
        {
            get { return _IncludeDragDropButtons; }
            set
            {
                _IncludeDragDropButtons = value;
                if (value && DragDropButtons == null)
                {
                    DragDropButtons = new DragDropAppButtons();
                    DockPanel.SetDock(DragDropButtons, System.Windows.Controls.Dock.Bottom);
                    Root.Children.Insert(0, DragDropButtons);
                }
                if (DragDropButtons != null)
                    DragDropButtons.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the contact of the selected item.
        /// </summary>
        public void OpenContactDetailControl()
        {
            if (ContactControlWPF != null || ContactControl != null)
                return;

            Log.d(TAG, "OpenContactDetailControl()");
            if (Globals.ThisAddIn.UseLibraryDPC)
            {
                ContactControlWPF = new ContactInfoControlWPF();
                SetContent(ContactControlWPF);
            }
            else
            {
                ContactControl = new ContactInfoControl { Dock = System.Windows.Forms.DockStyle.Fill };
                ContactControl.LoadResources();
                ContactControl.LoadSettings(Globals.ThisAddIn.DPCSettings);
                ContactControl.LoadFromMail(Globals.ThisAddIn.CurrentItem as OutlookInt.MailItem);
                Host.Visible = IncludeDragDropButtons;
                Controls.Add(ContactControl);
                // Put in front so it docks last and fills what the button leaves.
                ContactControl.BringToFront();
            }
            ButtonSettings.Visible = true;
            IsLoaded = true;
        }

        /// <summary>
        /// Opens the program's page at the URI in MainWindowPage; a null URI only shows the window.
        /// </summary>
        public void Navigate(Uri uri, PageParameters parameters)
        {
            if (MainPage == null)
            {
                Log.d(TAG, "Navigate() loading MainWindowPage");
                MainPage = new MainWindowPage();
                MainPage.DropDataConverter += MainPage_DropDataConverter;
                Frame frame = new Frame { NavigationUIVisibility = NavigationUIVisibility.Hidden };
                frame.Navigate(MainPage);
                SetContent(frame);
                IsLoaded = true;
            }
            MainPage.NavigateToUri(uri, parameters);
        }

        /// <summary>
        /// Mails pasted into a list page of the program become new records of the page's kind, as
        /// mails dropped on the drag-and-drop buttons do; false for other data and other pages.
        /// </summary>
        private bool MainPage_DropDataConverter(object source, DropData data)
        {
            ContactInfoControlWPF.DropDataRecordType recordType;
            string sData = ThisAddIn.ToDPCData(data, out recordType);
            DPCHelper.OutlookMessage message = DPCHelper.OutlookMessage.None;
            switch ((source as BasePage)?.PageRecordType)
            {
                case BaseTable.RecordType.Contact: message = DPCHelper.OutlookMessage.EmailToContact; break;
                case BaseTable.RecordType.Event: message = DPCHelper.OutlookMessage.EmailToEvent; break;
                case BaseTable.RecordType.Task: message = DPCHelper.OutlookMessage.EmailToTask; break;
                case BaseTable.RecordType.Memo: message = DPCHelper.OutlookMessage.EmailToMemo; break;
                case BaseTable.RecordType.History: message = DPCHelper.OutlookMessage.EmailToHistory; break;
                case BaseTable.RecordType.Deal: message = DPCHelper.OutlookMessage.EmailToDeal; break;
            }
            if (recordType != ContactInfoControlWPF.DropDataRecordType.Email || message == DPCHelper.OutlookMessage.None)
                return false;
            return DPCHelper.SendPipeMessage(message, sData);
        }

        /// <summary>
        /// Loads the contact of the selected item again, after the program changed its records.
        /// </summary>
        public void RefreshContact()
        {
            if (ContactControlWPF == null && ContactControl == null)
                return;
            if (ContactControl != null)
                ContactControl.LoadFromMail(Globals.ThisAddIn.CurrentItem as OutlookInt.MailItem);
            Globals.ThisAddIn.OnCurrentItemChanged();
        }

        private void SetContent(UIElement content)
        {
            if (Content != null)
                Root.Children.Remove(Content);
            Content = content;
            // The last child fills what the drag-and-drop buttons leave.
            Root.Children.Add(content);
        }
    }
}
