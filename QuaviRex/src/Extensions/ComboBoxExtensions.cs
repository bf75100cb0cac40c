/*
 * Adds an attached bool property that, when set to true on a ComboBox, keeps its MinWidth wide
 * enough for its widest item. Turning it on subscribes to the box's Loaded event and to its item
 * generator's StatusChanged event, and turning it off removes both handlers. Either event leads to
 * a dispatcher-queued measurement. That measurement renders each item's ToString text in the box's
 * font and sets MinWidth to the widest result plus the scroll bar width and horizontal padding. It
 * needs the box's template to hold a Popup named PART_Popup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace QuaviRex.Extensions
{
    public static class ComboBoxExtensions
    {
        /// <summary>
        /// Defaults to false, so the change callback first fires when true is set. Elements that
        /// are not ComboBoxes accept the value but get no handlers.
        /// </summary>
        public static readonly DependencyProperty ComboBoxMinWidthFromItemsProperty =
            DependencyProperty.RegisterAttached("ComboBoxMinWidthFromItems", typeof(bool), typeof(ComboBoxExtensions), new UIPropertyMetadata(false, OnComboBoxMinWidthFromItemsChanged));

        public static bool GetComboBoxMinWidthFromItems(DependencyObject obj)
        {
            return (bool)obj.GetValue(ComboBoxMinWidthFromItemsProperty);
        }

        public static void SetComboBoxMinWidthFromItems(DependencyObject obj, bool value)
        {
            obj.SetValue(ComboBoxMinWidthFromItemsProperty, value);
        }

        private static void OnComboBoxMinWidthFromItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = d as ComboBox;
            if (comboBox != null)
            {
                if ((bool)e.NewValue)
                {
                    comboBox.Loaded += ComboBoxMinWidthFromItems_Loaded;
                    comboBox.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
                }
                else
                {
                    comboBox.Loaded -= ComboBoxMinWidthFromItems_Loaded;
                    comboBox.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                }
            }
        }

        private static void ComboBoxMinWidthFromItems_UpdateMinWidthFromEvent(ComboBox combo)
        {
            // Queues the measurement on the box's dispatcher instead of running it inside the
            // event handler. A null box, as from a generator with no matched container, does
            // nothing.
            combo?.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                SetMinWidthFromItems(combo);
            }));
        }

        private static void ItemContainerGenerator_StatusChanged(object sender, System.EventArgs e)
        {
            // The sender here is the ItemContainerGenerator, not the ComboBox, so the ComboBox is
            // found through one of the generated containers.
            var generator = sender as ItemContainerGenerator;
            ComboBox combo = null;
            if (generator != null)
            {
                foreach (object item in generator.Items)
                {
                    combo = ItemsControl.ItemsControlFromItemContainer(generator.ContainerFromItem(item)) as ComboBox;
                    if (combo != null) break;
                }
            }
            // If no item has a generated container yet, combo is still null here and no update is
            // queued.
            ComboBoxMinWidthFromItems_UpdateMinWidthFromEvent(combo);
        }

        private static void ComboBoxMinWidthFromItems_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBoxMinWidthFromItems_UpdateMinWidthFromEvent(sender as ComboBox);
        }

        private static void SetMinWidthFromItems(this ComboBox combo)
        {
            if (combo == null || combo.Template == null) return;
            // FindName looks up the part within the template as applied to this box. Without that
            // popup nothing is measured.
            var popup = combo.Template.FindName("PART_Popup", combo) as Popup;
            FrameworkElement popupElement = null;
            if (popup != null) popupElement = popup;

            // A detached TextBlock carrying the box's five font settings measures each item's text
            // as the box would draw it.
            TextBlock textBox = new TextBlock();
            textBox.FontSize = combo.FontSize;
            textBox.FontFamily = combo.FontFamily;
            textBox.FontStyle = combo.FontStyle;
            textBox.FontWeight = combo.FontWeight;
            textBox.FontStretch = combo.FontStretch;
            if (popup != null && popupElement != null)
            {
                double maxWidth = 0.0;
                foreach (object item in (combo as ComboBox).Items)
                {
                    if (item != null)
                    {
                        string str = item.ToString();
                        textBox.Text = str;
                        // Infinite space lets the text take its natural single-line width.
                        textBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                        if (textBox.DesiredSize.Width > maxWidth)
                        {
                            maxWidth = textBox.DesiredSize.Width;
                        }
                    }
                    // Example: a widest item of 80, a scroll bar of 17 and padding of 4 and 4 give
                    // a MinWidth of 105. It is assigned within the loop, so an empty Items
                    // collection leaves MinWidth as it was.
                    combo.MinWidth = SystemParameters.VerticalScrollBarWidth + combo.Padding.Left + combo.Padding.Right + maxWidth;                    
                }
            }
        }
    }
}
