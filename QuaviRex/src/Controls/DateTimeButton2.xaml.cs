using QuaviRex.Dialogs;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Shows a start (and, with ShowEndTime, an end) date and time on a button. A click opens the
    /// date and time dialog; a confirmed choice updates the values (two-way bindable) and raises
    /// OnDateTimeSelected.
    /// </summary>
    public partial class DateTimeButton2 : UserControl
    {
        public static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register("StartTime", typeof(DateTime), typeof(DateTimeButton2), new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        public static readonly DependencyProperty EndTimeProperty = DependencyProperty.Register("EndTime", typeof(DateTime), typeof(DateTimeButton2), new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        public static readonly DependencyProperty IsAlldayProperty = DependencyProperty.Register("IsAllday", typeof(bool), typeof(DateTimeButton2), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        public bool IsAllday
        {
            get { return (bool)GetValue(IsAlldayProperty); }
            set { SetValue(IsAlldayProperty, value); }
        }

        public static readonly DependencyProperty ShowEndTimeProperty = DependencyProperty.Register("ShowEndTime", typeof(bool), typeof(DateTimeButton2), new PropertyMetadata(false, OnValueChanged));
        public bool ShowEndTime
        {
            get { return (bool)GetValue(ShowEndTimeProperty); }
            set { SetValue(ShowEndTimeProperty, value); }
        }

        /// <summary>
        /// False for a date without a time of day.
        /// </summary>
        public static readonly DependencyProperty ShowTimeProperty = DependencyProperty.Register("ShowTime", typeof(bool), typeof(DateTimeButton2), new PropertyMetadata(true, OnValueChanged));
        public bool ShowTime
        {
            get { return (bool)GetValue(ShowTimeProperty); }
            set { SetValue(ShowTimeProperty, value); }
        }

        public event DateTimeSelectedHandler OnDateTimeSelected;

        public DateTimeButton2()
        {
            InitializeComponent();
            UpdateText();
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DateTimeButton2)d).UpdateText();
        }

        private string Format(DateTime value)
        {
            if (value == DateTime.MinValue || value == DateTime.MaxValue)
                return App.GetString("None");
            return value.ToString(IsAllday || !ShowTime ? "d" : "g", CultureInfo.CurrentCulture);
        }

        private void UpdateText()
        {
            string sText = Format(StartTime);
            if (ShowEndTime)
                sText += " - " + Format(EndTime);
            TextBlockDateTime.Text = sText;
        }

        private void ButtonDateTime_Click(object sender, RoutedEventArgs e)
        {
            DialogDateTimePicker dialog = new DialogDateTimePicker();
            dialog.Owner = Window.GetWindow(this);
            if (StartTime != DateTime.MinValue && StartTime != DateTime.MaxValue)
            {
                dialog.StartTime = StartTime;
                dialog.EndTime = EndTime;
                dialog.ValueKind = StartTime.Kind == DateTimeKind.Unspecified ? DateTimeKind.Local : StartTime.Kind;
            }
            dialog.Allday = IsAllday || !ShowTime;
            dialog.ShowEndTime = ShowEndTime;
            dialog.ShowAllday = ShowTime;
            dialog.ShowDialog();

            if (dialog.Result)
            {
                IsAllday = dialog.Allday || !ShowTime;
                StartTime = dialog.StartTime;
                if (ShowEndTime)
                    EndTime = dialog.EndTime;
                OnDateTimeSelected?.Invoke(this, new DateTimeSelectedArgs(true, StartTime, EndTime, IsAllday));
            }
        }
    }
}
