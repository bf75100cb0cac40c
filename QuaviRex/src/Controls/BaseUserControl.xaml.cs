/*
 * Base for user controls that need change notification: OnPropertyChanged raises PropertyChanged
 * for a name when handlers exist, and ParentWindow looks up the hosting Window, null when the
 * control is not in one.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    public class BaseUserControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string sProperty)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(sProperty));
        }

        protected Window ParentWindow
        {
            get
            {
                return Window.GetWindow(this);
            }
        }
    }
}
