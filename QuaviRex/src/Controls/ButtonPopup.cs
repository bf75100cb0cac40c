/*
 * Button that toggles the Popup in PopupDisplay on each click, opening it when closed and closing
 * it when open, and marks the click handled. With no popup set, the click passes through
 * untouched. The opening is wrapped in AdjustDropAlignment calls, so the drop alignment is forced
 * to false only while IsOpen is set and is then restored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace QuaviRex.Controls
{
    public class ButtonPopup : Button
    {
        // property: PopupDisplay (Popup)
        public static readonly DependencyProperty PopupDisplayProperty = DependencyProperty.Register
                                ("PopupDisplay", typeof(Popup), typeof(ButtonPopup), new PropertyMetadata(null));

        public Popup PopupDisplay
        {
            get { return (Popup)GetValue(PopupDisplayProperty); }
            set { SetValue(PopupDisplayProperty, value); }
        }

        public ButtonPopup()
        {
            this.Click += new RoutedEventHandler(this.ButtonPopup_Click);
        }

        void ButtonPopup_Click(object sender, RoutedEventArgs e)
        {
            if (PopupDisplay != null)
            {
                if (!PopupDisplay.IsOpen)
                {
                    bool bSetting = AdjustDropAlignment(false);
                    PopupDisplay.IsOpen = true;
                    AdjustDropAlignment(bSetting);
                }
                else
                {
                    PopupDisplay.IsOpen = false;
                }
                e.Handled = true;
            }
        }


        /// <summary>
        /// Writes bValue into the private static field behind SystemParameters.MenuDropAlignment
        /// through reflection and returns the value read before the write. The caller therefore
        /// passes the result back to restore the setting.
        /// </summary>
        bool AdjustDropAlignment(bool bValue)
        {
            // adjust the dropdown on the button1 to display upwards and then restore it back to original mode
            System.Reflection.FieldInfo field = typeof(SystemParameters).GetField("_menuDropAlignment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            bool bOrig = SystemParameters.MenuDropAlignment;
            field.SetValue(null, bValue);
            return bOrig;
        }
    }


}
