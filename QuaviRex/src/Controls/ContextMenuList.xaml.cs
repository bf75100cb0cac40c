using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    /// <summary>
    /// A list of menu options shown in a popup. Picking one raises ItemSelected with the option;
    /// ClearSelection lets the same option be picked again the next time the menu opens.
    /// </summary>
    public partial class ContextMenuList : UserControl
    {
        public delegate void ItemSelectedHandler(object source, ItemSelectedArgs e);

        public class ItemSelectedArgs
        {
            public object Selected { get; private set; }

            public ItemSelectedArgs(object selected)
            {
                Selected = selected;
            }
        }

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ContextMenuList), new PropertyMetadata(null));
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public event ItemSelectedHandler ItemSelected;

        public ContextMenuList()
        {
            InitializeComponent();
        }

        public void ClearSelection()
        {
            ListBoxItems.SelectedItem = null;
        }

        private void ListBoxItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection raises this too; only a pick is reported.
            if (ListBoxItems.SelectedItem != null)
                ItemSelected?.Invoke(this, new ItemSelectedArgs(ListBoxItems.SelectedItem));
        }
    }
}
