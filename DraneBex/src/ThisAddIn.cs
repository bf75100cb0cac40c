using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using System.Windows.Forms;
using DraneBex.Helpers;
using QuaviRex;
using QuaviRex.Helpers;
using QuaviRex.Pages;
using Microsoft.Win32;
using OD = Microsoft.Office;
using OutlookInt = Microsoft.Office.Interop.Outlook;

namespace DraneBex
{
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObject(0)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        public ThemeInfo Theme = new ThemeInfo(ThemeOption.LightBackground);
        public bool UseLibraryDPC = true;

        public OutlookInt.OlItemType FolderItemType
        {
            get { return _FolderItemType; }
            set
            {
                _FolderItemType = value;
                OnFolderItemTypeChanged(value);
            }
        }
        private OutlookInt.OlItemType _FolderItemType = OutlookInt.OlItemType.olContactItem;
        public bool ShowPanel
        {
            get { return QuaviRex.App.Prefs == null ? true : QuaviRex.App.Prefs.General.OutlookAddinShowPane; }
            set
            {
                if (QuaviRex.App.Prefs != null && QuaviRex.App.Prefs.General.OutlookAddinShowPane != value)
                {
                    QuaviRex.App.Prefs.General.OutlookAddinShowPane = value;
                    if (value)
                        ShowPaneForType(FolderItemType);
                    else
                        HidePanes();
                }
            }
        }

        public object CurrentItem
        {
            get
            {
                object item = null;
                try
                {
                    var explorer = Application.ActiveExplorer();
                    if (explorer.Selection.Count > 0)
                        item = explorer.Selection[1];
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "CurrentItem failed", ex);
                }
                return item;
            }
        }

        public List<object> CurrentItems
        {
            get
            {
                List<object> items = new List<object>();
                try
                {
                    var explorer = Application.ActiveExplorer();
                    if (explorer.Selection.Count > 0)
                    {
                        for (int i = 1; i <= explorer.Selection.Count; i++)
                        {
                            var item = explorer.Selection[i];
                            if (item != null)
                                items.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "CurrentItems failed", ex);
                }
                return items;
            }
        }

        #region Outlook Event Handlers

        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            BeginStartup();
        }

        private void StartupTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                StartupTimer.Stop();

                var backgroundBitmap = Properties.Resources.background;
                var width = backgroundBitmap.Width;
                var height = backgroundBitmap.Height;

                InitializeAddin();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "StartupTimer_Elapsed()", ex);
            }
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            Log.d(TAG, "Shutdown() START");
            // Note: Outlook no longer raises this event. If you have code that 
            //    must run when Outlook shuts down, see https://go.microsoft.com/fwlink/?LinkId=506785
            if (QuaviRex.App.DB != null)
                QuaviRex.App.DB.CloseDatabase();
            if (QuaviRex.App.CurrentApp != null)
                QuaviRex.App.CurrentApp.StopPipeListener();
            DPCHelper.StopPipeListener();
            Log.d(TAG, "Shutdown() END");
        }

        #endregion

        #region Initialize Event Handlers

        public event EventHandler CurrentItemChanged;

        private void CurrentApp_StartupCompleted(object sender, EventArgs e)
        {
            App.AddResourceStringsToAppResources();
            Log.Enabled = QuaviRex.Log.Enabled;

            DPCHelper.OpenEmailCommand += DPCHelper_OpenEmailCommand;
            DPCHelper.WaitForPipeMessage();

            DPCSettings = DPCHelper.QuerySettingsInfo();
            if (DPCSettings == null)
                DPCSettings = new SettingsInfo();

            if (OutlookMessageHelper.OutlookAddinEnabled == false)
            {
                RegistryHelper.SetInt(Registry.CurrentUser, OutlookMessageHelper.OutlookAddinRegistryKey, "LoadBehavior", 3);
            }

            Log.d(TAG, "AppPath: " + QuaviRex.App.AppPath);
            Log.d(TAG, "AppExeFile: " + QuaviRex.App.AppExeFile);
            Log.d(TAG, "AppDataPath: " + QuaviRex.App.AppDataPath);
            Log.d(TAG, "OutlookAddinPath: " + OutlookMessageHelper.OutlookAddinPath);
            Log.d(TAG, "OutlookAddinPathAndFileName: " + OutlookMessageHelper.OutlookAddinPathAndFileName);

            Theme = new ThemeInfo(DPCSettings.Theme);
            LoadCustomPanes();
            ShowPaneForCurrentType();
            if (Product.IsBranded == true)
            {
                App.Rebrand();
                Globals.Ribbons.RibbonMain.UpdateLabels();
            }

            DPCHelper.UsePipes = QuaviRex.App.Prefs.General.OutlookAddinUseDPCAppForPopups;

            if (QuaviRex.App.DB == null && QuaviRex.App.IsEncryptedDB)
                QuaviRex.App.CurrentApp.ShowOpenEncryptedDatabasePrompt();
        }

        private void Inspectors_NewInspector(OutlookInt.Inspector Inspector)
        {
        }

        public void LaunchEmail(string sEmail)
        {
            try
            {
                OutlookInt.MailItem mailItem = (OutlookInt.MailItem)this.Application.CreateItem(OutlookInt.OlItemType.olMailItem);
                mailItem.To = sEmail;
                mailItem.Display(false);
            }
            catch (Exception ex)
            {
                Log.e(TAG, "LaunchEmail()", ex);
            }
        }

        #endregion Initialize Event Handlers

        #region Initialize

        private void InitializeDejaOfficeLibrary()
        {
            OutlookWindow topMostWindow = new OutlookWindow(Globals.ThisAddIn.Application.ActiveExplorer());
            QuaviRex.App.InitializeLibrary(topMostWindow.Handle, LibraryName);
        }

        private void InitializeLibraryAndWaitForStartup()
        {
            InitializeDejaOfficeLibrary();
            QuaviRex.App.CurrentApp.StartupCompleted += CurrentApp_StartupCompleted;
        }

        private object missing = Type.Missing;
        private void LoadCustomPanes()
        {
            if (WPFHostPaneContact != null || WPFHostPane != null)
                return;

            try
            {
                // General
                Size UserSizeHost = QuaviRex.App.Prefs.App.GetWindowSize("WPFHostControl");
                Size UserSizePositionHost = QuaviRex.App.Prefs.App.GetWindowSize("WPFHostControlPosition");
                Size UserSizeContact = QuaviRex.App.Prefs.App.GetWindowSize("WPFHostPaneContact");
                Size UserSizeCalendar = QuaviRex.App.Prefs.App.GetWindowSize("WPFHostControlCalendar");

                string productLocalString = QuaviRex.App.GetString("AppNameShort");
                if (Product.IsNordeRix == true)
                    productLocalString = QuaviRex.App.GetString("AppName");

                // Contact
                Log.d(TAG, "Loading WPFHostControl");
                WPFHostControlContact = new WPFHostControl();
                WPFHostControlContact.SettingsOpened += SettingsOpened;
                Log.d(TAG, "Loading WPFHostPaneContact");
                WPFHostPaneContact = CustomTaskPanes.Add(WPFHostControlContact, productLocalString);
                WPFHostPaneContact.DockPosition = OD.Core.MsoCTPDockPosition.msoCTPDockPositionRight;
                WPFHostPaneContact.DockPositionRestrict = OD.Core.MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                WPFHostPaneContact.Width = (int)(UserSizeContact.Width > 0 ? UserSizeContact.Width : 450);
                WPFHostControlContact.SizeChanged += WPFHostControlContact_SizeChanged;

                if (UseLibraryDPC)
                {
                    Log.d(TAG, "Loading WPFHostControl");
                    WPFHostControl = new WPFHostControl();
                    WPFHostControl.SettingsOpened += SettingsOpened;
                    Log.d(TAG, "Loading WPFHostPane");
                    WPFHostPane = CustomTaskPanes.Add(WPFHostControl, productLocalString);
                    WPFHostPane.DockPosition = OD.Core.MsoCTPDockPosition.msoCTPDockPositionFloating;
                    WPFHostPane.DockPositionRestrict = OD.Core.MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                    WPFHostControl.SizeChanged += WPFHostControl_SizeChanged;

                    if (UserSizeHost.Width > 0 && UserSizeHost.Height > 0)
                    {
                        WPFHostPane.Width = (int)UserSizeHost.Width;
                        WPFHostPane.Height = (int)UserSizeHost.Height;
                    }
                    else
                    {
                        OutlookWindow topMostWindow = new OutlookWindow(Globals.ThisAddIn.Application.ActiveExplorer());
                        Rect rect = topMostWindow.WindowRect;
                        WPFHostPane.Width = (int)(rect.Width * 0.6);
                        WPFHostPane.Height = (int)(rect.Height * 0.6);
                    }
                }

                // Calendar
                Log.d(TAG, "Loading WPFHostControlCalendar");
                WPFHostControlCalendar = new WPFHostControl();
                WPFHostControlCalendar.IncludeDragDropButtons = true;
                WPFHostControlCalendar.SettingsOpened += SettingsOpened;
                Log.d(TAG, "Loading WPFHostPaneCalendar");
                WPFHostPaneCalendar = CustomTaskPanes.Add(WPFHostControlCalendar, productLocalString);
                WPFHostPaneCalendar.DockPosition = OD.Core.MsoCTPDockPosition.msoCTPDockPositionRight;
                WPFHostPaneCalendar.DockPositionRestrict = OD.Core.MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                WPFHostPaneCalendar.Width = (int)(UserSizeCalendar.Width > 0 ? UserSizeCalendar.Width : 700);
                WPFHostControlCalendar.SizeChanged += WPFHostControlCalendar_SizeChanged;

                Log.d(TAG, "LoadOutlookThemeColors()");
                LoadOutlookThemeColors();
            }
            catch (Exception ex)
            {
                Log.d(TAG, "LoadCustomPanes()", ex);
            }
        }

        private void WPFHostControlCalendar_SizeChanged(object sender, EventArgs e)
        {
            QuaviRex.App.Prefs.App.SetWindowSize("WPFHostControlCalendar", new Size(WPFHostControlCalendar.Width, WPFHostControlCalendar.Height));
        }
        private void WPFHostControl_SizeChanged(object sender, EventArgs e)
        {
            QuaviRex.App.Prefs.App.SetWindowSize("WPFHostControl", new Size(WPFHostControl.Width, WPFHostControl.Height));
        }
        private void WPFHostControlContact_SizeChanged(object sender, EventArgs e)
        {
            QuaviRex.App.Prefs.App.SetWindowSize("WPFHostPaneContact", new Size(WPFHostPaneContact.Width, WPFHostPaneContact.Height));
        }

        private void InitializeProduct()
        {
            Product.Initialize();
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string sParentPath = Directory.GetParent(AppDomain.CurrentDomain?.BaseDirectory).FullName;
            Log.d(TAG, "App Folder: " + sParentPath);
            Log.d(TAG, "CurrentDomain_AssemblyResolve() [" + args.RequestingAssembly?.ToString() + "], [" + args.Name + "]");
            string sPath = null;
            int iComma = args.Name.IndexOf(",");
            if (iComma >= 0)
            {
                string sFileName = args.Name.Substring(0, iComma);
                if (File.Exists(System.IO.Path.Combine(sParentPath, sFileName + ".exe")))
                {
                    sFileName = sFileName + ".exe";
                }
                else if (File.Exists(System.IO.Path.Combine(sParentPath, sFileName + ".dll")))
                {
                    sFileName = sFileName + ".dll";
                }
                else if (!Environment.Is64BitOperatingSystem && File.Exists(System.IO.Path.Combine(sParentPath, "x86", sFileName + ".dll")))
                {
                    sParentPath = sParentPath + "\\x86";
                    sFileName = sFileName + ".dll";
                }
                else if (Environment.Is64BitOperatingSystem && File.Exists(System.IO.Path.Combine(sParentPath, "x64", sFileName + ".dll")))
                {
                    sParentPath = sParentPath + "\\x64";
                    sFileName = sFileName + ".dll";
                }
                else if (Environment.Is64BitOperatingSystem && File.Exists(System.IO.Path.Combine(sParentPath, "en-US", sFileName + ".dll")))
                {
                    sParentPath = sParentPath + "\\en-US";
                    sFileName = sFileName + ".dll";
                }

                sPath = System.IO.Path.Combine(sParentPath, sFileName);
            }
            Log.d(TAG, "File name in app folder: " + sPath);
            var assembly = (Assembly)null;

            if (sPath != null && sPath.Length > 0 && File.Exists(sPath))
            {
                Log.d(TAG, "Loading file");
                assembly = Assembly.LoadFile(sPath);
            }
            else
            {
                Log.d(TAG, "File does not exist");
            }

            return assembly;
        }

        private void OnFolderItemTypeChanged(OutlookInt.OlItemType itemType)
        {
            UIDispatcher.BeginInvoke(new Action(() =>
            {
                if (ShowPanel)
                    ShowPaneForType(itemType);
            }));
        }

        public void HidePanes()
        {
            if (WPFHostPaneContact == null && WPFHostPaneCalendar == null)
                return;

            if (WPFHostPaneContact != null)
                if (WPFHostPaneContact.Visible == true)
                    WPFHostPaneContact.Visible = false;
            if (WPFHostPaneCalendar != null)
                if (WPFHostPaneCalendar.Visible == true)
                    WPFHostPaneCalendar.Visible = false;
        }

        public void ShowPaneForCurrentType()
        {
            var explorer = Application.ActiveExplorer();
            if (explorer != null && explorer.CurrentFolder != null)
            {
                FolderItemType = explorer.CurrentFolder.DefaultItemType;
            }
        }

        private void ShowPaneForType(OutlookInt.OlItemType itemType)
        {
            if (WPFHostPaneContact == null && WPFHostPaneCalendar == null)
                return;

            var showContact = true;
            var showCalendar = false;

            if (WPFHostPaneContact != null)
            {
                WPFHostPaneContact.Visible = showContact;
                Globals.Ribbons.RibbonMain.toggleButtonShowPanel.Checked = showContact;

                if (showContact && WPFHostControlContact.IsLoaded == false)
                    WPFHostControlContact.OpenContactDetailControl();
            }

            if (WPFHostPaneCalendar != null)
            {
                WPFHostPaneCalendar.Visible = showCalendar;
            }
        }

        private void LoadOutlookThemeColors()
        {
            var outlookPaneColor = WPFHostPaneContact.Control.BackColor;
            System.Windows.Application.Current.Resources["NoBackgroundImageBackgroundColorBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(outlookPaneColor.A, outlookPaneColor.R, outlookPaneColor.G, outlookPaneColor.B));
        }

        #endregion Initialize

        public void ShowDPCPage(Uri uri, PageParameters parameters)
        {
            if (WPFHostControl == null)
            {
                return;
            }
            WPFHostControl.Navigate(uri, parameters);
            if (WPFHostPane.Visible == false)
                WPFHostPane.Visible = true;
        }

        public static string ToDPCData(DropData data, out ContactInfoControlWPF.DropDataRecordType recordType)
        {
            string dpcData = null;
            ContactInfoControlWPF.DropDataRecordType dropRecordType = ContactInfoControlWPF.DropDataRecordType.Unknown;
            try
            {
                CSVParser parser = new CSVParser();
                bool bParsed = false;

                int iColumnFrom = -1;
                int iColumnTo = -1;
                int iColumnCC = -1;
                int iColumnBCC = -1;
                int iColumnFromEmail = -1;
                int iColumnToEmail = -1;
                int iColumnCCEmail = -1;
                int iColumnBCCEmail = -1;
                int iColumnReceived = -1;
                int iColumnBody = -1;
                int iColumnSentItemFolder = -1;
                int iColumnSize = -1;
                int iColumnCategories = -1;
                int iColumnSent = -1;
                int iColumnSubject = -1;

                var mailItem = Globals.ThisAddIn.CurrentItem as OutlookInt.MailItem;
                if (parser.ParseData(data.Data, null, '\t'))
                {
                    bParsed = true;

                    parser.MakeFirstRowHeaders();
                    iColumnFrom = parser.IndexOfHeader("From");
                    iColumnTo = parser.IndexOfHeader("To");
                    iColumnCC = parser.IndexOfHeader("CC");
                    iColumnBCC = parser.IndexOfHeader("BCC");
                    iColumnFromEmail = parser.IndexOfHeader("FromEmail");
                    iColumnToEmail = parser.IndexOfHeader("ToEmail");
                    iColumnCCEmail = parser.IndexOfHeader("CCEmail");
                    iColumnBCCEmail = parser.IndexOfHeader("BCCEmail");
                    iColumnReceived = parser.IndexOfHeader("Received");
                    iColumnBody = parser.IndexOfHeader("Body");
                    iColumnSentItemFolder = parser.IndexOfHeader("IsSentItemFolder");
                    iColumnSize = parser.IndexOfHeader("Size");
                    iColumnCategories = parser.IndexOfHeader("Categories");
                    iColumnSent = parser.IndexOfHeader("Sent");
                    iColumnSubject = parser.IndexOfHeader("Subject");

                    if (iColumnSubject < 0)     // DEUTSCH
                    {
                        iColumnSubject = parser.IndexOfHeader("Betreff");
                        if (iColumnSubject < 0)     // ESPANOL
                            iColumnSubject = parser.IndexOfHeader("Asunto");
                        if (iColumnSubject < 0)     // FRANÇAIS
                            iColumnSubject = parser.IndexOfHeader("Objet");
                        if (iColumnSubject < 0)     // NEDERLANDS
                            iColumnSubject = parser.IndexOfHeader("Onderwerp");
                        if (iColumnSubject < 0)     // PORTUGUÉS
                            iColumnSubject = parser.IndexOfHeader("Assunto");
                        if (iColumnSubject >= 0)
                            parser.Headers[iColumnSubject] = "Subject";
                    }

                    if (iColumnFrom < 0)     // DEUTSCH
                    {
                        iColumnFrom = parser.IndexOfHeader("Von");
                        if (iColumnFrom < 0)     // ESPANOL
                            iColumnFrom = parser.IndexOfHeader("De");
                        if (iColumnFrom < 0)     // FRANÇAIS
                            iColumnFrom = parser.IndexOfHeader("De");
                        if (iColumnFrom < 0)     // NEDERLANDS
                            iColumnFrom = parser.IndexOfHeader("Van");
                        if (iColumnFrom >= 0)
                            parser.Headers[iColumnFrom] = "From";
                    }

                    // TO
                    if (iColumnTo < 0)     // DEUTSCH
                    {
                        iColumnTo = parser.IndexOfHeader("An");
                        if (iColumnTo < 0)     // ESPANOL
                            iColumnTo = parser.IndexOfHeader("Para");
                        if (iColumnTo < 0)     // FRANÇAIS
                            iColumnTo = parser.IndexOfHeader("À");
                        if (iColumnTo < 0)     // NEDERLANDS
                            iColumnTo = parser.IndexOfHeader("Aan");
                        if (iColumnTo >= 0)
                            parser.Headers[iColumnTo] = "To";
                    }

                    if (iColumnReceived < 0) // DEUTSCH
                    {
                        iColumnReceived = parser.IndexOfHeader("Erhalten");
                        if (iColumnReceived < 0) // ESPANOL
                            iColumnReceived = parser.IndexOfHeader("Recibido");
                        if (iColumnReceived < 0) // FRANÇAIS
                            iColumnReceived = parser.IndexOfHeader("Reçu");
                        if (iColumnReceived < 0) // NEDERLANDS
                            iColumnReceived = parser.IndexOfHeader("Ontvangen");
                        if (iColumnReceived < 0) // PORTUGUÉS
                            iColumnReceived = parser.IndexOfHeader("Recebido");
                        if (iColumnReceived >= 0)
                            parser.Headers[iColumnReceived] = "Received";
                    }

                    if (iColumnSize < 0) // DEUTSCH
                    {
                        iColumnSize = parser.IndexOfHeader("Größe");
                        if (iColumnSize < 0) // ESPANOL
                            iColumnSize = parser.IndexOfHeader("Tamaño");
                        if (iColumnSize < 0) // FRANÇAIS
                            iColumnSize = parser.IndexOfHeader("Taille");
                        if (iColumnSize < 0) // NEDERLANDS
                            iColumnSize = parser.IndexOfHeader("Grootte");
                        if (iColumnSize < 0) // PORTUGUÉS
                            iColumnSize = parser.IndexOfHeader("Tamanho");
                        if (iColumnSize >= 0)
                            parser.Headers[iColumnSize] = "Size";
                    }

                    if (iColumnCategories < 0) // DEUTSCH
                    {
                        iColumnCategories = parser.IndexOfHeader("Kategorien");
                        if (iColumnCategories < 0) // ESPANOL
                            iColumnCategories = parser.IndexOfHeader("Categorías");
                        if (iColumnCategories < 0) // FRANÇAIS
                            iColumnCategories = parser.IndexOfHeader("Catégories");
                        if (iColumnCategories < 0) // NEDERLANDS
                            iColumnCategories = parser.IndexOfHeader("Categorieën");
                        if (iColumnCategories < 0) // PORTUGUÉS
                            iColumnCategories = parser.IndexOfHeader("Categorias");
                        if (iColumnCategories >= 0)
                            parser.Headers[iColumnCategories] = "Categories";
                    }

                    if (iColumnSent < 0) // DEUTSCH
                    {
                        iColumnSent = parser.IndexOfHeader("Gesendet");
                        if (iColumnSent < 0) // ESPANOL
                            iColumnSent = parser.IndexOfHeader("Enviado el");
                        if (iColumnSent < 0) // FRANÇAIS
                            iColumnSent = parser.IndexOfHeader("Envoyé");
                        if (iColumnSent < 0) // NEDERLANDS
                            iColumnSent = parser.IndexOfHeader("Verzonden");
                        if (iColumnSent < 0) // PORTUGUÉS
                            iColumnSent = parser.IndexOfHeader("Enviado");
                        if (iColumnSent < 0) // PORTUGUÉS
                            iColumnSent = parser.IndexOfHeader("Enviado em");
                        if (iColumnSent >= 0)
                            parser.Headers[iColumnSent] = "Sent";
                    }
                    
                }
                else
                {
                    Log.d(TAG, "Parser failed to parse drop data");
                }

                // Make sure the drag belongs to an outlook drag/drop
                if (mailItem != null && data != null && data.EntryID != null && data.EntryIDs.Contains(mailItem.EntryID) == true)
                {
                    var explorerItems = Globals.ThisAddIn.CurrentItems;
                    var nItems = data.EntryIDs.Count;
                    if (parser.Count < nItems)
                        nItems = parser.Count;
                    for (int iRow = 0; iRow < nItems; iRow++)
                    {
                        var strThisEntry = data.EntryIDs[iRow];
                        if (mailItem == null || mailItem.EntryID.Equals(strThisEntry) == false)
                        {
                            mailItem = null;
                            foreach (var item in explorerItems)
                            {
                                var explorerMail = item as OutlookInt.MailItem;
                                if (explorerMail != null && explorerMail.EntryID.Equals(strThisEntry) == true)
                                {
                                    mailItem = explorerMail;
                                    break;
                                }
                            }
                            if (mailItem == null)
                                continue;
                        }
                        if (bParsed == true)
                        {
                            int nColumns = parser.Count;
                            int iColumn = 0;

                            List<string> values = parser.GetRow(iRow);

                            string mailItemSenderName = null;
                            string mailItemSenderEmail = null;
                            string sValue = null;

                            OutlookInt.Recipient recip = null;
                            OutlookInt.ExchangeUser exchUser = null;

                            List<string> nameTo = new List<string>();
                            List<string> nameCc = new List<string>();
                            List<string> nameBcc = new List<string>();
                            List<string> addrTo = new List<string>();
                            List<string> addrCc = new List<string>();
                            List<string> addrBcc = new List<string>();

                            var sentItemsFolder = IsSentItemsFolder(mailItem.Parent as OutlookInt.Folder);
                            for (iColumn = 1; iColumn <= mailItem.Recipients.Count; iColumn++)
                            {
                                recip = mailItem.Recipients[iColumn];

                                switch ((OutlookInt.OlMailRecipientType)recip.Type)
                                {
                                    case OutlookInt.OlMailRecipientType.olOriginator:
                                        mailItemSenderName = recip.Name;
                                        mailItemSenderEmail = recip.Address;
                                        break;

                                    case OutlookInt.OlMailRecipientType.olTo:
                                        nameTo.Add(recip.Name);
                                        sValue = recip.Address;
                                        if (recip.AddressEntry != null)
                                        {
                                            exchUser = recip.AddressEntry.GetExchangeUser();
                                            if (exchUser != null)
                                            {
                                                sValue = exchUser.PrimarySmtpAddress;

                                                if (string.IsNullOrWhiteSpace(sValue))
                                                    sValue = Globals.ThisAddIn.GetEmailFromRecipientID(recip.EntryID);
                                            }
                                        }
                                        addrTo.Add(sValue);
                                        break;

                                    case OutlookInt.OlMailRecipientType.olCC:
                                        nameCc.Add(recip.Name);
                                        sValue = recip.Address;
                                        if (recip.AddressEntry != null)
                                        {
                                            exchUser = recip.AddressEntry.GetExchangeUser();
                                            if (exchUser != null)
                                            {
                                                sValue = exchUser.PrimarySmtpAddress;

                                                if (string.IsNullOrWhiteSpace(sValue))
                                                    sValue = Globals.ThisAddIn.GetEmailFromRecipientID(recip.EntryID);
                                            }
                                        }
                                        addrCc.Add(sValue);
                                        break;

                                    case OutlookInt.OlMailRecipientType.olBCC:
                                        nameBcc.Add(recip.Name);
                                        sValue = recip.Address;
                                        if (recip.AddressEntry != null)
                                        {
                                            exchUser = recip.AddressEntry.GetExchangeUser();
                                            if (exchUser != null)
                                            {
                                                sValue = exchUser.PrimarySmtpAddress;

                                                if (string.IsNullOrWhiteSpace(sValue))
                                                    sValue = Globals.ThisAddIn.GetEmailFromRecipientID(recip.EntryID);
                                            }
                                        }
                                        addrBcc.Add(sValue);
                                        break;
                                }
                            }

                                if (string.IsNullOrEmpty(mailItemSenderName) || string.IsNullOrEmpty(mailItemSenderEmail))
                                {
                                    mailItemSenderName = mailItem.SenderName;
                                    mailItemSenderEmail = mailItem.SenderEmailAddress;
                                    exchUser = null;
                                    if (mailItem.Sender != null)
                                        exchUser = mailItem.Sender.GetExchangeUser();
                                    if (exchUser != null)
                                    {
                                        mailItemSenderEmail = exchUser.PrimarySmtpAddress;

                                        if (string.IsNullOrWhiteSpace(mailItemSenderEmail))
                                            mailItemSenderEmail = Globals.ThisAddIn.GetEmailFromRecipientID(exchUser.ID);
                                    }
                                }

                                if (iColumnFrom < 0 && (string.IsNullOrEmpty(mailItemSenderName) == false || string.IsNullOrEmpty(mailItemSenderEmail) == false))
                                {
                                    iColumnFrom = parser.AddHeader("From", "");
                                }
                                if (iColumnTo < 0 && nameTo.Count > 0)
                                {
                                    iColumnTo = parser.AddHeader("To", "");
                                }
                                if (iColumnCC < 0 && nameCc.Count > 0)
                                {
                                    iColumnCC = parser.AddHeader("CC", "");
                                }
                                if (iColumnBCC < 0 && nameBcc.Count > 0)
                                {
                                    iColumnBCC = parser.AddHeader("BCC", "");
                                }

                                if (iColumnFromEmail < 0 && iColumnFrom >= 0)
                                {
                                    iColumnFromEmail = parser.AddHeader("FromEmail", "");
                                }
                                if (iColumnToEmail < 0 && iColumnTo >= 0)
                                {
                                    iColumnToEmail = parser.AddHeader("ToEmail", "");
                                }
                                if (iColumnCCEmail < 0 && iColumnCC >= 0)
                                {
                                    iColumnCCEmail = parser.AddHeader("CCEmail", "");
                                }
                                if (iColumnBCCEmail < 0 && iColumnBCC >= 0)
                                {
                                    iColumnBCCEmail = parser.AddHeader("BCCEmail", "");
                                }

                                if (iColumnSentItemFolder < 0)
                                {
                                    iColumnSentItemFolder = parser.AddHeader("IsSentItemFolder", "");
                                }

                                if (iColumnFrom >= 0)
                                {
                                    values[iColumnFrom] = mailItemSenderName;
                                    values[iColumnFromEmail] = mailItemSenderEmail;
                                }
                                if (iColumnTo >= 0)
                                {
                                    values[iColumnTo] = Utility.ListToString(nameTo);
                                    values[iColumnToEmail] = Utility.ListToString(addrTo);
                                }
                                if (iColumnCC >= 0)
                                {
                                    values[iColumnCC] = Utility.ListToString(nameCc);
                                    values[iColumnCCEmail] = Utility.ListToString(addrCc);
                                }
                                if (iColumnBCC >= 0)
                                {
                                    values[iColumnBCC] = Utility.ListToString(nameBcc);
                                    values[iColumnBCCEmail] = Utility.ListToString(addrBcc);
                                }
                                if (iColumnReceived < 0)
                                {
                                    iColumnReceived = parser.AddHeader("Received", "");
                                }
                                values[iColumnReceived] = mailItem.ReceivedTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
                                if (iColumnBody < 0)
                                {
                                    iColumnBody = parser.AddHeader("Body", "");
                                }
                                values[iColumnBody] = mailItem.Body;
                                values[iColumnSentItemFolder] = sentItemsFolder ? "1" : "0";
                        }
                        else
                        {
                            Log.d(TAG, "Unable to add extra fields, since parser failed");
                        }
                    }

                    dpcData = parser.ToTableString('\t', "\r\n");
                    dropRecordType = ContactInfoControlWPF.DropDataRecordType.Email;
                }
                else
                {
                    if (bParsed)
                        dpcData = parser.ToTableString('\t', "\r\n");
                    else
                        dpcData = data.Data;
                    dropRecordType = ContactInfoControlWPF.DropDataRecordType.Unknown;
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "ToDPCData()", ex);
            }
            recordType = dropRecordType;
            return dpcData;
        }

        private void SettingsOpened(object sender, EventArgs e)
        {
            ShowDPCPage(QuaviRex.Pages.SettingPages.SettingsPage.NAVIGATE_URI, null);
        }

        private void DPCHelper_OpenEmailCommand(object soure, DPCHelper.OpenEmailArgs e)
        {
            try
            {
                Log.d(TAG, "DPCHelper_OpenEmailCommand() " + e.EmailID);
                if (string.IsNullOrWhiteSpace(e.EmailID) == false)
                {
                    var explorer = Application.ActiveExplorer();
                    var ns = explorer != null ? explorer.Application.GetNamespace("MAPI") : null;
                    var id = e.EmailID;
                    if (id.Length > 2 && id[1] == '-')
                        id = id.Substring(2);
                    var mailItem = ns != null ? ns.GetItemFromID(id, Type.Missing) as OutlookInt.MailItem : null;
                    if (mailItem != null)
                        mailItem.Display(false);
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "DPCHelper_OpenEmailCommand()", ex);
            }
        }

        public void Refresh()
        {
            if (WPFHostControlContact != null)
            {
                WPFHostControlContact.RefreshContact();
            }
            else
            {
                Log.d(TAG, "Refresh() Unable to refresh, no contact");
            }
        }

        private Dictionary<string, string> AccountRecipientIDToEmail
        {
            get
            {
                if (_AccountRecipientIDToEmail == null)
                {
                    try
                    {
                        var explorer = Application.ActiveExplorer();
                        var ns = explorer != null ? explorer.Application.GetNamespace("MAPI") : null;
                        if (ns != null)
                        {
                            _AccountRecipientIDToEmail = new Dictionary<string, string>();
                            for (int i = 1; i <= ns.Accounts.Count; i++)
                            {
                                var act = ns.Accounts[i];
                                if (act != null)
                                {
                                    var strSmtp = act.SmtpAddress;
                                    if (!string.IsNullOrWhiteSpace(strSmtp))
                                    {
                                        var recip = act.CurrentUser;
                                        _AccountRecipientIDToEmail[recip.EntryID] = strSmtp;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.e(TAG, "AccountRecipientIDToEmail [get]", ex);
                    }
                }
                return _AccountRecipientIDToEmail;
            }
        }

        public string GetEmailFromRecipientID(string sID)
        {
            string email = null;
            if (AccountRecipientIDToEmail != null && AccountRecipientIDToEmail.ContainsKey(sID) == true)
                email = AccountRecipientIDToEmail[sID];
            return email;
        }

        public static bool IsSentItemsFolder(OutlookInt.Folder folder)
        {
            bool isSentItems = false;
            if (folder != null)
            {
                var store = folder.Store;
                if (store != null && string.Equals((store.GetDefaultFolder(OutlookInt.OlDefaultFolders.olFolderSentMail) as OutlookInt.Folder).EntryID, folder.EntryID))
                    isSentItems = true;
            }
            return isSentItems;
        }

        #region VSTO generated code

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public ThisAddIn(Microsoft.Office.Tools.Outlook.Factory factory, IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            Globals.Factory = factory;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<OutlookInt.Application>(typeof(OutlookInt.Application), "Application");
            Globals.ThisAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void InitializeDataBindings()
        {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeCachedData()
        {
            if (this.DataHost == null)
                return;
            if (this.DataHost.IsCacheInitialized)
                this.DataHost.FillCachedData(this);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void BindToData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            ((Microsoft.Office.Tools.AddInBase)this).BeginInit();
            this.CustomTaskPanes.BeginInit();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.CustomTaskPanes.EndInit();
            ((Microsoft.Office.Tools.AddInBase)this).EndInit();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeControls()
        {
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            this.CustomTaskPanes.Dispose();
            base.OnShutdown();
        }

        #endregion
    }
}
