/*
 * Button bar for edit pages with Cancel, OK, a custom button and four follow-up buttons (event,
 * task, call and deal), plus the inherited More/Less toggle. Each click handler re-raises an event
 * of the same name, with this control as sender, so pages subscribe here. The visibility, enabled
 * state, custom caption and follow-up choices are dependency properties that a page can bind or
 * set.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Interaction logic for SaveCancelMoreFollowupControl.xaml
    /// </summary>
    public partial class SaveCancelMoreFollowupControl : SaveCancelMoreBaseControl
    {
        public static readonly DependencyProperty VisibilityCancelProperty = DependencyProperty.Register("VisibilityCancel", typeof(Visibility), typeof(SaveCancelMoreFollowupControl), new PropertyMetadata(Visibility.Visible));
        public Visibility VisibilityCancel
        {
            get { return (Visibility)GetValue(VisibilityCancelProperty); }
            set { SetValue(VisibilityCancelProperty, value); }
        }

        public static readonly DependencyProperty OKButtonEnabledProperty = DependencyProperty.Register("OKButtonEnabled", typeof(bool), typeof(SaveCancelMoreFollowupControl), new PropertyMetadata(true));
        public bool OKButtonEnabled
        {
            get { return (bool)GetValue(OKButtonEnabledProperty); }
            set { SetValue(OKButtonEnabledProperty, value); }
        }

        /// <summary>
        /// Defaults to false while OKButtonEnabled defaults to true, so a page that wants the
        /// custom button enabled must set this.
        /// </summary>
        public static readonly DependencyProperty CustomButtonEnabledProperty = DependencyProperty.Register("CustomButtonEnabled", typeof(bool), typeof(SaveCancelMoreFollowupControl), new PropertyMetadata(false));
        public bool CustomButtonEnabled
        {
            get { return (bool)GetValue(CustomButtonEnabledProperty); }
            set { SetValue(CustomButtonEnabledProperty, value); }
        }

        /// <summary>
        /// The default caption is looked up once, when the property is registered during type
        /// initialisation, and is shared by every instance. Setting CustomButtonText on a control
        /// overrides it for that control.
        /// </summary>
        public static readonly DependencyProperty CustomButtonTextProperty = DependencyProperty.Register("CustomButtonText", typeof(string), typeof(SaveCancelMoreFollowupControl), new PropertyMetadata(App.GetString("Custom")));
        public string CustomButtonText
        {
            get { return (string)GetValue(CustomButtonTextProperty); }
            set { SetValue(CustomButtonTextProperty, value); }
        }

        /// <summary>
        /// The four UseFollowupAdd flags and UseFollowupOptions are all true unless a page sets
        /// them to false.
        /// </summary>
        public static readonly DependencyProperty UseFollowupAddEventProperty = DependencyProperty.Register("UseFollowupAddEvent", typeof(bool), typeof(SaveCancelMoreFollowupControl), new PropertyMetadata(true));
        public bool UseFollowupAddEvent
        {
            get { return (bool)GetValue(UseFollowupAddEventProperty); }
            set { SetValue(UseFollowupAddEventProperty, value); }
        }

        public static readonly DependencyProperty UseFollowupAddTaskProperty = DependencyProperty.Register("UseFollowupAddTask", typeof(bool), typeof(SaveCancelMoreFollowupControl), new PropertyMetadata(true));
        public bool UseFollowupAddTask
        {
            get { return (bool)GetValue(UseFollowupAddTaskProperty); }
            set { SetValue(UseFollowupAddTaskProperty, value); }
        }

        public static readonly DependencyProperty UseFollowupAddCallProperty = DependencyProperty.Register("UseFollowupAddCall", typeof(bool), typeof(SaveCancelMoreFollowupControl), new PropertyMetadata(true));
        public bool UseFollowupAddCall
        {
            get { return (bool)GetValue(UseFollowupAddCallProperty); }
            set { SetValue(UseFollowupAddCallProperty, value); }
        }

        public static readonly DependencyProperty UseFollowupAddDealProperty = DependencyProperty.Register("UseFollowupAddDeal", typeof(bool), typeof(SaveCancelMoreFollowupControl), new PropertyMetadata(true));
        public bool UseFollowupAddDeal
        {
            get { return (bool)GetValue(UseFollowupAddDealProperty); }
            set { SetValue(UseFollowupAddDealProperty, value); }
        }

        public static readonly DependencyProperty UseFollowupOptionsProperty = DependencyProperty.Register("UseFollowupOptions", typeof(bool), typeof(SaveCancelMoreFollowupControl), new PropertyMetadata(true));
        public bool UseFollowupOptions
        {
            get { return (bool)GetValue(UseFollowupOptionsProperty); }
            set { SetValue(UseFollowupOptionsProperty, value); }
        }

        /// <summary>
        /// One event per button; each carries the original routed args with this control as sender.
        /// </summary>
        public event RoutedEventHandler Cancel;
        public event RoutedEventHandler OK;
        public event RoutedEventHandler Custom;
        public event RoutedEventHandler FollowupEvent;
        public event RoutedEventHandler FollowupTask;
        public event RoutedEventHandler FollowupCall;
        public event RoutedEventHandler FollowupDeal;

        /// <summary>
        /// Hands the caption block from this control's XAML to the base class so the More/Less
        /// toggle can update its text.
        /// </summary>
        public override TextBlock TextBlockMoreControl
        {
            get { return TextBlockMore; }
        }

        /// <summary>
        /// InitializeComponent creates TextBlockMore. Until it runs, the override returns null, and
        /// the base class caption update skips a null block.
        /// </summary>
        public SaveCancelMoreFollowupControl()
        {
            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click does nothing; the null check avoids invoking an empty
            // delegate.
            if (Cancel != null)
                Cancel(this, e);
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            if (OK != null)
                OK(this, e);
        }

        /// <summary>
        /// Custom is raised like the other events; its meaning is left to the page that sets
        /// CustomButtonText.
        /// </summary>
        private void ButtonCustom_Click(object sender, RoutedEventArgs e)
        {
            if (Custom != null)
                Custom(this, e);
        }

        /// <summary>
        /// The follow-up handlers raise their events whatever the UseFollowup flags are set to; the
        /// flags are not checked here.
        /// </summary>
        private void ButtonFollowupEvent_Click(object sender, RoutedEventArgs e)
        {
            if (FollowupEvent != null)
                FollowupEvent(this, e);
        }

        private void ButtonFollowupTask_Click(object sender, RoutedEventArgs e)
        {
            if (FollowupTask != null)
                FollowupTask(this, e);
        }

        private void ButtonFollowupCall_Click(object sender, RoutedEventArgs e)
        {
            if (FollowupCall != null)
                FollowupCall(this, e);
        }

        private void ButtonFollowupDeal_Click(object sender, RoutedEventArgs e)
        {
            if (FollowupDeal != null)
                FollowupDeal(this, e);
        }
    }

}
