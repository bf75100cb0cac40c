using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace QuaviRex.Controls
{
    /// <summary>
    /// The read-only list of contacts linked to a record on the view pages: each name is a link
    /// (LinkClicked), and a button asks to mail them all (EmailContacts).
    /// </summary>
    public partial class LinkContactViewControl : UserControl
    {
        public delegate void LinkClickedHandler(object source, LinkClickedArgs e);

        public class LinkClickedArgs
        {
            public long ID;
            public string Name;

            public LinkClickedArgs(long lID, string sName)
            {
                ID = lID;
                Name = sName;
            }
        }

        public static readonly DependencyProperty ContactsProperty = DependencyProperty.Register("Contacts", typeof(IList<LinkContactEditControl.LinkedContact>), typeof(LinkContactViewControl), new PropertyMetadata(null));
        public IList<LinkContactEditControl.LinkedContact> Contacts
        {
            get { return (IList<LinkContactEditControl.LinkedContact>)GetValue(ContactsProperty); }
            set { SetValue(ContactsProperty, value); }
        }

        public event LinkClickedHandler LinkClicked;
        public event EventHandler EmailContacts;

        public LinkContactViewControl()
        {
            InitializeComponent();
            ButtonEmail.Content = App.GetString("Email");
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            if (link == null)
                return;
            LinkContactEditControl.LinkedContact contact = link.DataContext as LinkContactEditControl.LinkedContact;
            if (contact != null)
                LinkClicked?.Invoke(this, new LinkClickedArgs(contact.ID, contact.Name));
        }

        private void ButtonEmail_Click(object sender, RoutedEventArgs e)
        {
            EmailContacts?.Invoke(this, EventArgs.Empty);
        }
    }
}
