/*
 * Displays one chat message as a WPF user control: sender name, sender id, message text, send time
 * and message id are each dependency properties, so they can be bound, styled or animated. The
 * constructor loads the markup and then makes the control its own data context, which lets the
 * markup's bindings reach these properties without naming a source.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Interaction logic for ChatMessageEntryControl.xaml
    /// </summary>
    public partial class ChatMessageEntryControl : UserControl
    {

        private const string TAG = "ChatMessageEntryControl";

        public static readonly DependencyProperty UserNameProperty = DependencyProperty.Register("UserName", typeof(string), typeof(ChatMessageEntryControl), new PropertyMetadata(null));
        public string UserName
        {
            get { return (string)GetValue(UserNameProperty); }
            set { SetValue(UserNameProperty, value); }
        }

        /// <summary>
        /// The default is written as (long)0 because WPF requires a default value of exactly the
        /// registered type, and a plain int 0 would make registration fail.
        /// </summary>
        public static readonly DependencyProperty UserIDProperty = DependencyProperty.Register("UserID", typeof(long), typeof(ChatMessageEntryControl), new PropertyMetadata((long)0));
        public long UserID
        {
            get { return (long)GetValue(UserIDProperty); }
            set { SetValue(UserIDProperty, value); }
        }

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(ChatMessageEntryControl), new PropertyMetadata(null));
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }




        /// <summary>
        /// DateTime.MinValue is the value before anything is set, so an unset time can be told
        /// apart from a real one.
        /// </summary>
        public static readonly DependencyProperty SentTimeProperty = DependencyProperty.Register("SentTime", typeof(DateTime), typeof(ChatMessageEntryControl), new PropertyMetadata(DateTime.MinValue));
        public DateTime SentTime
        {
            get { return (DateTime)GetValue(SentTimeProperty); }
            set { SetValue(SentTimeProperty, value); }
        }

        public static readonly DependencyProperty ChatMessageIDProperty = DependencyProperty.Register("ChatMessageID", typeof(long), typeof(ChatMessageEntryControl), new PropertyMetadata((long)0));
        public long ChatMessageID
        {
            get { return (long)GetValue(ChatMessageIDProperty); }
            set { SetValue(ChatMessageIDProperty, value); }
        }




        public ChatMessageEntryControl()
        {
            InitializeComponent();
            // This replaces any data context inherited from the parent, so a binding the host puts
            // on this control without an explicit source resolves against the control itself.
            DataContext = this;
        }
    }
}
