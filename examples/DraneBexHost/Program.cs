// Example host: does the mail program's part for the add-in (DraneBex) with the stand-ins of
// stubs/Office. It fills a small mailbox, creates the add-in through the factory, starts it as the
// mail program does (Initialize, InitializeDataBindings, FinishInitialization: Startup), loads its
// ribbon, lets it start QuaviRex's library, changes the selection and the folder, clicks the ribbon's
// pane toggle, and shuts the add-in down (OnShutdown: Shutdown).
// The add-in runs QuaviRex's WPF library in-process, so this runs on Windows (WPF does not run on Mono).
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace DraneBexHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main()
        {
            // The mailbox: inbox, sent items and contacts of one store, one account.
            var outlook = new Application();
            var store = new Store();
            var inbox = new Folder(OlItemType.olMailItem, store);
            var sentItems = new Folder(OlItemType.olMailItem, store);
            var contacts = new Folder(OlItemType.olContactItem, store);
            store.DefaultFolders[OlDefaultFolders.olFolderSentMail] = sentItems;
            outlook.Session.Folders.Add(inbox);
            outlook.Session.Folders.Add(sentItems);
            outlook.Session.Folders.Add(contacts);
            outlook.Session.Accounts.Add(new Account { SmtpAddress = "me@example.com", CurrentUser = new Recipient { Name = "Me", Address = "me@example.com" } });

            var mail = inbox.Add(new MailItem
            {
                SenderName = "Dana Reyes",
                SenderEmailAddress = "dana.reyes@example.com",
                Body = "Can we meet on Thursday about the renewal?",
                ReceivedTime = DateTime.Now.AddHours(-2)
            });
            var to = mail.Recipients.Add("Me");
            to.Address = "me@example.com";
            var contact = contacts.Add(new ContactItem { FullName = "Dana Reyes", Email1Address = "dana.reyes@example.com", BusinessAddress = "12 Harbor Road, Portland" });

            var explorer = outlook.ActiveExplorer();
            explorer.CurrentFolder = inbox;

            // The add-in, made and started the way the mail program does it.
            var factory = new Factory(outlook);
            var addIn = factory.CreateAddIn(Type.GetType("DraneBex.ThisAddIn, DraneBex", true));
            var entryPoint = (IEntryPoint)addIn;
            addIn.Startup += (s, e) => Console.WriteLine("Startup");
            addIn.Shutdown += (s, e) => Console.WriteLine("Shutdown");
            entryPoint.Initialize();
            entryPoint.InitializeDataBindings();
            entryPoint.FinishInitialization();
            RibbonBase[] ribbons = entryPoint.CreateRibbons();
            foreach (var ribbon in ribbons)
                ribbon.RaiseLoad();

            // The add-in starts QuaviRex's library a second after Startup, on this thread.
            Pump(TimeSpan.FromSeconds(5));
            PrintPanes(factory);

            Console.WriteLine("select the mail");
            explorer.AddToSelection(mail);
            Pump(TimeSpan.FromSeconds(2));

            Console.WriteLine("switch to the contacts and select the contact");
            explorer.CurrentFolder = contacts;
            explorer.ClearSelection();
            explorer.AddToSelection(contact);
            Pump(TimeSpan.FromSeconds(2));

            var toggle = ribbons.SelectMany(r => r.Tabs).SelectMany(t => t.Groups).SelectMany(g => g.Items).OfType<RibbonToggleButton>().FirstOrDefault();
            if (toggle != null)
            {
                Console.WriteLine("click '" + toggle.Label + "'");
                toggle.PerformClick();
                Pump(TimeSpan.FromSeconds(1));
            }
            PrintPanes(factory);

            entryPoint.OnShutdown();
            return 0;
        }

        /// <summary>
        /// Runs the UI thread's messages for a while, as the mail program's message loop does.
        /// </summary>
        private static void Pump(TimeSpan duration)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < duration)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        private static void PrintPanes(Factory factory)
        {
            foreach (CustomTaskPaneCollection panes in factory.TaskPaneCollections)
                foreach (CustomTaskPane pane in panes)
                    Console.WriteLine("pane '" + pane.Title + "': " + pane.DockPosition + ", visible " + pane.Visible + ", " + pane.Width + "x" + pane.Height);
        }
    }
}
