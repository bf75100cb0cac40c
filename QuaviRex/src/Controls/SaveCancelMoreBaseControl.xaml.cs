/*
 * Holds the More/Less toggle shared by save-cancel button bars. It has a two-way MoreMode
 * property, a click handler that flips it, and a change callback that writes the matching caption
 * into a text block that each derived control supplies. The flow runs from click to property
 * change to callback to caption update.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    public abstract class SaveCancelMoreBaseControl : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so a page bound to MoreMode sees the button's toggle without
        /// declaring Mode=TwoWay. The default More does not fire the callback, so no caption is
        /// written until the value first changes.
        /// </summary>
        public static readonly DependencyProperty MoreModeProperty = DependencyProperty.Register("MoreMode", typeof(MoreModeOption), typeof(SaveCancelMoreBaseControl), new FrameworkPropertyMetadata(MoreModeOption.More, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMoreModeChanged));
        /// <summary>
        /// Edit pages name the two states in several ways; the extra names are the same two
        /// values.
        /// </summary>
        public enum MoreModeOption
        {
            More,
            Less,
            Shown = More,
            More1 = More,
            Hidden = Less,
            Hide = Less,
            LessNone = Less,
        }
        public MoreModeOption MoreMode
        {
            get { return (MoreModeOption)GetValue(MoreModeProperty); }
            set { SetValue(MoreModeProperty, value); }
        }

        public static readonly DependencyProperty VisibilityMoreProperty = DependencyProperty.Register("VisibilityMore", typeof(Visibility), typeof(SaveCancelMoreBaseControl), new PropertyMetadata(Visibility.Visible));
        public Visibility VisibilityMore
        {
            get { return (Visibility)GetValue(VisibilityMoreProperty); }
            set { SetValue(VisibilityMoreProperty, value); }
        }

        /// <summary>
        /// Derived controls return their caption text block. The result may be null, and the
        /// caption update skips it in that case.
        /// </summary>
        public abstract TextBlock TextBlockMoreControl { get; }

        private static void OnMoreModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SaveCancelMoreBaseControl saveCancelMoreControl)
                saveCancelMoreControl.OnMoreModeChanged();
        }

        private void OnMoreModeChanged()
        {
            string sMore = null;

            // Aliases such as Hidden and Shown equal Less and More, so these two cases cover every
            // named value.
            switch (MoreMode)
            {
                case MoreModeOption.More:
                    // The caption names the mode a click switches to, so in More mode the button
                    // shows the "Less" string.
                    sMore = App.GetString("Less");
                    break;

                case MoreModeOption.Less:
                    sMore = App.GetString("More");
                    break;
            }

            if (TextBlockMoreControl != null)
                TextBlockMoreControl.Text = sMore;
        }

        public void ButtonMore_Click(object sender, RoutedEventArgs e)
        {
            switch (MoreMode)
            {
                case MoreModeOption.More:
                    MoreMode = MoreModeOption.Less;
                    break;

                case MoreModeOption.Less:
                    MoreMode = MoreModeOption.More;
                    break;
            }
        }
    }

}
