/*
 * Shows a labelled phone number and turns a click on it into a PhoneValueClicked event that
 * carries the number, its label and the chosen call route. The label, value, search text and flags
 * are dependency properties, so a host can bind them. The two hyperlink handlers differ only in
 * the call type they attach. Both mark the navigation as handled, so the hyperlink does not open
 * its URI by itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace QuaviRex.Controls
{
	/// <summary>
	/// Interaction logic for PhoneViewControl.xaml
	/// </summary>
	public partial class PhoneViewControl : UserControl
	{
        private const string TAG = "PhoneViewControl";

        public static readonly DependencyProperty PhoneLabelProperty = DependencyProperty.Register("PhoneLabel", typeof(string), typeof(PhoneViewControl), new PropertyMetadata(null));
        public string PhoneLabel
        {
            get { return (string)GetValue(PhoneLabelProperty); }
            set { SetValue(PhoneLabelProperty, value); }
        }

        public static readonly DependencyProperty PhoneValueProperty = DependencyProperty.Register("PhoneValue", typeof(string), typeof(PhoneViewControl), new PropertyMetadata(null));
        public string PhoneValue
        {
            get { return (string)GetValue(PhoneValueProperty); }
            set { SetValue(PhoneValueProperty, value); }
        }

        public static readonly DependencyProperty IsClickToCallEnabledProperty = DependencyProperty.Register("IsClickToCallEnabled", typeof(bool), typeof(PhoneViewControl), new PropertyMetadata(false));
        public bool IsClickToCallEnabled
        {
            get { return (bool)GetValue(IsClickToCallEnabledProperty); }
            set { SetValue(IsClickToCallEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsWindowsDialerSupportedProperty = DependencyProperty.Register("IsWindowsDialerSupported", typeof(bool), typeof(PhoneViewControl), new PropertyMetadata(false, OnIsWindowsDialerSupportedChanged));
        public bool IsWindowsDialerSupported
        {
            get { return (bool)GetValue(IsWindowsDialerSupportedProperty); }
            set { SetValue(IsWindowsDialerSupportedProperty, value); }
        }

        private static void OnIsWindowsDialerSupportedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register("SearchText", typeof(string), typeof(PhoneViewControl), new PropertyMetadata(null));
        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        /// <summary>
        /// Event payload whose values are copied from the control's properties at click time, so
        /// later property changes don't alter an event that has already been raised.
        /// </summary>
        public class PhoneValueClickedArgs
        {
            public string PhoneValue;
            public string PhoneLabel;
            public Options.PhoneCallType PhoneClickedType;

            public PhoneValueClickedArgs(string sPhoneValue, string sPhoneLabel, Options.PhoneCallType clickedType)
            {
                PhoneValue = sPhoneValue;
                PhoneLabel = sPhoneLabel;
                PhoneClickedType = clickedType;
            }
        }

        //Phone Clicked Event
        public delegate void PhoneValueClickedHandler(object sender, PhoneValueClickedArgs e);
        /// <summary>
        /// Both hyperlink handlers raise this event. PhoneClickedType tells subscribers which link
        /// was used: FCM for the plain value link and WindowsDialer for the dialer link.
        /// </summary>
        public event PhoneValueClickedHandler PhoneValueClicked;

        public PhoneViewControl()
		{
			this.InitializeComponent();
		}

        private void PhoneValue_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (this.PhoneValueClicked != null)
            {
                // Sends the PhoneValue and PhoneLabel dependency properties, not the hyperlink's
                // NavigateUri, so the payload follows the bound values.
                this.PhoneValueClicked(this, new PhoneValueClickedArgs(this.PhoneValue, this.PhoneLabel, Options.PhoneCallType.FCM));
            }

            // Set even when there is no subscriber, so the hyperlink never navigates to its URI by
            // itself.
            e.Handled = true;
        }

        private void PhoneValueDialer_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (this.PhoneValueClicked != null)
            {
                // Same as the plain link except for the call type, which lets subscribers send the
                // number to the Windows dialer.
                this.PhoneValueClicked(this, new PhoneValueClickedArgs(this.PhoneValue, this.PhoneLabel, Options.PhoneCallType.WindowsDialer));
            }

            e.Handled = true;
        }
    }

}
