/*
 * Builds a grid of color swatch buttons from the shared category color table and reports which one
 * was clicked. The constructor calls LoadColors once. LoadColors lays out a fixed five-by-five
 * grid and fills it left to right, top to bottom, tagging each button with its index into the
 * table. A click reads that tag back and raises OnSelectedColorIndex with the index.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace QuaviRex.Controls
{
    /// <summary>
    /// Interaction logic for ColorPicker.xaml
    /// </summary>
    public partial class ColorPicker : UserControl
    {

        public int SelectedColorIndex { get; set; }

        public ColorPicker()
        {
            InitializeComponent();

            LoadColors();
        }


        private void LoadColors()
        {
            int i = 0;
            int count = Database.Categories.Colors.Length;
            int columnCount = 5;
            int rowCount = 5;

            int row = 0;
            int column = 0;

            // Removes any existing buttons before the new ones are added.
            LayoutRoot.Children.Clear();

            for (i = 0; i < columnCount; i++)
            {
                ColumnDefinition col = new ColumnDefinition();
                col.Width = new GridLength(1, GridUnitType.Star);
                LayoutRoot.ColumnDefinitions.Add(col);
            }

            for (i = 0; i < rowCount; i++)
            {
                RowDefinition row1 = new RowDefinition();
                row1.Height = new GridLength(1, GridUnitType.Star);
                LayoutRoot.RowDefinitions.Add(row1);
            }


            // Swatches wrap to the next row after every fifth one. Index 7, for example, lands at
            // row 1, column 2.
            for (i = 0; i < count; i++)
            {

                Button btn = new Button();
                btn.BorderBrush = new SolidColorBrush(QuaviRex.Database.Categories.BorderColor(QuaviRex.Database.Categories.Colors[i]));
                btn.Background = new SolidColorBrush(QuaviRex.Database.Categories.Colors[i]);
                btn.Margin = new Thickness(10);
                btn.Click += ButtonColor_Click;
                // ButtonColor_Click casts this boxed value back to int, so the tag must stay an
                // int.
                btn.Tag = i;
                Grid.SetColumn(btn, column);
                Grid.SetRow(btn, row);

                LayoutRoot.Children.Add(btn);
                column++;
                if (column >= columnCount)
                {
                    row++;
                    column = 0;
                }


            }


        }

        private void ButtonColor_Click(object sender, RoutedEventArgs e)
        {
            int index = (int)(sender as Button).Tag;

            SelectedColorIndexArgs args = null;

            // Arguments are built only when a handler is attached. With no handler, the click has
            // no effect.
            if (OnSelectedColorIndex != null)
            {
                args = new SelectedColorIndexArgs();
                args.SelectedColorIndex = index;
                OnSelectedColorIndex(this, args);
            }
        }


        public event SelectedColorIndexHandler OnSelectedColorIndex;
        public delegate void SelectedColorIndexHandler(object source, SelectedColorIndexArgs e);
        public class SelectedColorIndexArgs
        {
            /// <summary>
            /// Starts at -1, and a click always overwrites it with the clicked index.
            /// </summary>
            public int SelectedColorIndex = -1;
        }
    }
}
