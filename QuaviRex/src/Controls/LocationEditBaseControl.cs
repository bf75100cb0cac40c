using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    /// <summary>
    /// What the location editors share: the LocationInfo being edited and the LocationSelected
    /// event that ends the edit (Result false when cancelled).
    /// </summary>
    public class LocationEditBaseControl : UserControl
    {
        public delegate void LocationSelectedHandler(object source, LocationSelectedArgs e);

        public class LocationSelectedArgs
        {
            public bool Result { get; private set; }

            public LocationSelectedArgs(bool bResult)
            {
                Result = bResult;
            }
        }

        public static readonly DependencyProperty LocationProperty = DependencyProperty.Register("Location", typeof(LocationInfo), typeof(LocationEditBaseControl), new PropertyMetadata(null, OnLocationChanged));
        public LocationInfo Location
        {
            get { return (LocationInfo)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }

        public event LocationSelectedHandler LocationSelected;

        private static void OnLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LocationEditBaseControl)d).OnLocationChanged();
        }

        /// <summary>
        /// Fills the editor's fields from Location.
        /// </summary>
        protected virtual void OnLocationChanged()
        {
        }

        protected void RaiseLocationSelected(bool bResult)
        {
            LocationSelected?.Invoke(this, new LocationSelectedArgs(bResult));
        }
    }
}
